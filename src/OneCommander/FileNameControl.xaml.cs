using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

using Alphaleonis.Win32.Filesystem;
using Directory = System.IO.Directory;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace OneCommander {
    public partial class FileNameControl : UserControl {


        /// <summary>
        /// The only child; its inlines are cleared and rebuilt on each non-to-do measure pass.
        /// </summary>
        private readonly TextBlock _textBlock;
        /// <summary>
        /// Set back to true by OnTruncateFinished when a background truncation task completes.
        /// </summary>
        private bool _shouldRecomputeText = true;


        public FileNameControl() {
            _textBlock = new TextBlock();
            // A resource reference rather than a fixed brush, so the foreground follows later
            // changes to the "ForeD" resource.
            _textBlock.SetResourceReference(TextBlock.ForegroundProperty, "ForeD");
            // Display mode and this font match what GetStringSize and CanStringFit measure with,
            // so measured widths agree with what is drawn.
            TextOptions.SetTextFormattingMode(_textBlock, TextFormattingMode.Display);
            _textBlock.FontFamily = new FontFamily("Microsoft Sans Serif");
            AddChild(_textBlock);

        }
        /// <summary>
        /// An empty or null FileName measures as zero size. In to-do mode the TextBlock's desired
        /// size is returned, or zero while its height is under 1. Otherwise the inlines are rebuilt
        /// and the size of the fitted string is returned, not the TextBlock's size.
        /// </summary>
        protected override Size MeasureOverride(Size constraint) {
            // Measuring the child fills _textBlock.DesiredSize, which the to-do branch reads.
            base.MeasureOverride(constraint);
            var fnc = DetermineFileName(FileName, constraint);
            if (fnc.Item1.Length == 0) return new Size(0, 0);

            if (isToDo) {
                if (_textBlock.DesiredSize.Height < 1) return new Size(0, 0);
                return new Size(_textBlock.DesiredSize.Width, _textBlock.DesiredSize.Height);
            }
            else {
                UpdateTextOnControl(fnc.Item1);
                return fnc.Item2;
            }


        }
        /// <summary>
        /// Returns the name unchanged with its size when it is narrower than the constraint,
        /// otherwise a middle-truncated name with its new size. An unconstrained (infinite) width
        /// always keeps the full name.
        /// </summary>
        private Tuple<string, Size> DetermineFileName(string curFileName, Size constr) {
            if (curFileName == null) curFileName = "";
            var strSize = GetStringSize(curFileName);

            // Strict comparison: a name exactly as wide as the constraint is still truncated.
            if (strSize.Width < constr.Width) {
                return new Tuple<string, Size>(curFileName, strSize);
            }

            // string is too long.
            curFileName = TruncateLongString(constr.Width, FileName);
            strSize = GetStringSize(curFileName);
            return new Tuple<string, Size>(curFileName, strSize);
        }

        /// <summary>
        /// Cuts characters from the middle of the name, marking the cut with "…", until what is left
        /// fits the width; a name that fits no cut comes back as its first character and the mark.
        /// </summary>
        private string TruncateLongString(double width, string name) {
            // keep counts the characters kept, with the head taking the larger half. For
            // "abcdefgh", keep 7 gives "abcd…fgh", keep 6 gives "abc…fgh", down to "a…h" at keep
            // 2.
            for (int keep = name.Length - 1; keep > 1; keep--) {
                string cut = name.Substring(0, keep - keep / 2) + "…" + name.Substring(name.Length - keep / 2);
                if (GetStringSize(cut).Width < width) return cut;
            }
            // Math.Min lets an empty name come back as "…" alone.
            return name.Substring(0, Math.Min(1, name.Length)) + "…";
        }

        /// <summary>
        /// The brush passed here has no effect on the measured size.
        /// </summary>
        private Size GetStringSize(string curFileName) {
            var fontSize = Properties.Settings.Default.ItemFontSize;
            var formatted = new FormattedText(curFileName,
                                              System.Globalization.CultureInfo.CurrentCulture,
                                              FlowDirection.LeftToRight,
                                              new Typeface("Microsoft Sans Serif"),
                                              fontSize,
                                              Brushes.Red, null,
                                              TextFormattingMode.Display);
            return new Size(formatted.Width, formatted.Height);
        }

        public static readonly DependencyProperty LongFolderNameProperty =
            DependencyProperty.Register("LongFolderName", typeof(string),
            typeof(FileNameControl), new UIPropertyMetadata("",
            new PropertyChangedCallback(OnLongFolderNameChanged)));

        /// <summary>
        /// LongFolderName represents the full path of the folder
        /// </summary>
        public string LongFolderName {
            get { return (string)GetValue(LongFolderNameProperty); }
            set { SetValue(LongFolderNameProperty, value); }
        }

        /// <summary>
        /// A blank path is ignored, so FileName keeps its earlier value. When the file-name part of
        /// the path is blank, as for a path ending in a separator, the whole path is shown instead.
        /// </summary>
        private static void OnLongFolderNameChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            FileNameControl ctlLongFolderName = (FileNameControl)obj;
            string strLongFileName = ctlLongFolderName.LongFolderName;
            if (String.IsNullOrWhiteSpace(strLongFileName)) return;
            ctlLongFolderName.FileName = Path.GetFileName(strLongFileName);
            if (String.IsNullOrWhiteSpace(ctlLongFolderName.FileName))
                ctlLongFolderName.FileName = ctlLongFolderName.LongFolderName;
            // FileName has no change notification, so this invalidation is what gets the new name
            // measured and drawn.
            ctlLongFolderName.InvalidateMeasure();
        }

        public static readonly DependencyProperty LongFileNameProperty =
            DependencyProperty.Register("LongFileName", typeof(string),
            typeof(FileNameControl), new UIPropertyMetadata("",
            new PropertyChangedCallback(OnLongFileNameChanged)));


        /// <summary>
        /// Set by OpenAsToDo once the file text and border are applied. It switches MeasureOverride
        /// to the TextBlock's own size and stops it rebuilding inlines.
        /// </summary>
        public bool isToDo;


        /// <summary>
        /// LongFileName represents the long string of the file name with extension
        /// </summary>
        public string LongFileName {
            get { return (string)GetValue(LongFileNameProperty); }
            set { SetValue(LongFileNameProperty, value); }
        }

        /// <summary>
        /// Plain field with no notification. Whether the extension is kept depends on the
        /// ShowFileExtension setting in OnLongFileNameChanged.
        /// </summary>
        private string _FileName;
        /// <summary>
        /// FileName represents the trimmed (without extension) version of LongFileName
        /// </summary>
        public string FileName {
            get {
                return _FileName;
            }
            set {
                _FileName = value;
            }
        }

        /// <summary>
        /// Holds the full text read by OpenAsToDo.
        /// </summary>
        private string _ToDoContent;
        public string ToDoContent {
            get {
                return _ToDoContent;
            }
            set {
                _ToDoContent = value;
            }
        }

        /// <summary>
        /// With extensions hidden, ".gitignore" has an empty name without extension, so the
        /// extension ".gitignore" is shown. The whole LongFileName is used only when both parts are
        /// blank.
        /// </summary>
        private static void OnLongFileNameChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            FileNameControl ctlLongFileName = (FileNameControl)obj;
            string strLongFileName = ctlLongFileName.LongFileName;
            if (String.IsNullOrWhiteSpace(strLongFileName)) return;


            string fileExtension = Path.GetExtension(strLongFileName);

            string firstitem;

            if (Properties.Settings.Default.ShowFileExtension) {
                firstitem = Path.GetFileName(strLongFileName);
            } else {
                firstitem = Path.GetFileNameWithoutExtension(strLongFileName);
            }

            if (!String.IsNullOrWhiteSpace(firstitem)) {
                ctlLongFileName.FileName = firstitem;
            }
            else if (!String.IsNullOrWhiteSpace(fileExtension)) {
                ctlLongFileName.FileName = fileExtension;
            }
            else {
                ctlLongFileName.FileName = ctlLongFileName.LongFileName;
            }


            bool isTask = false;
            if (fileExtension != null) {
                if (fileExtension == ".oc" || fileExtension == ".todo") {
                    isTask = true;
                }
            }
            
            if (isTask) {
                ctlLongFileName.OpenAsToDo(fileExtension == ".todo");
            }
            else
                ctlLongFileName.InvalidateMeasure();
        }



        /// <summary>
        /// The await resumes on the captured context, so the UI changes after the read run on the
        /// caller's thread when called from the UI. Everything sits in a catch-all, so a failed
        /// read stops at that step, with wrapping already on and isToDo left false.
        /// </summary>
        public async void OpenAsToDo(Boolean ToDoX) {
            try {
                _textBlock.TextWrapping = TextWrapping.Wrap;
                using (StreamReader reader = new StreamReader(this.LongFileName)) {
                    this.ToDoContent = await reader.ReadToEndAsync();
                    _textBlock.Text = this.ToDoContent;
                }
                
                // Border and foreground are applied to the enclosing list item, not to this
                // control.
                var lbi = Formatting.AncestorFinder.FindAncestor<ListBoxItem>(this);

                if (ToDoX) {
                    lbi.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF149F20");
                } else {
                    lbi.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF7B93DB");
                }

                // Set only after the text and border are in place, so measure switches mode last.
                this.isToDo = true;
                lbi.Foreground = new SolidColorBrush(Colors.Black);

                _textBlock.Foreground = new SolidColorBrush(Colors.Black);
            } catch { }
        }


        /// <summary>
        /// Truncation runs on a thread-pool task and the result is posted back through the
        /// Dispatcher at Background priority, because the TextBlock belongs to the UI thread.
        /// OnTruncateFinished runs when the task ends, which can be before the posted update has
        /// run.
        /// </summary>
        private void TruncateInBackground(double width, string mytext) {
            Task.Factory.StartNew(() => {
                string res = null;
                while (res == null) {
                    res = TruncateLongString(width, mytext);
                }

                this.Dispatcher.BeginInvoke(new Action(() => {
                    _textBlock.Text = res;
                    UpdateTextOnControl(res);
                }), DispatcherPriority.Background);
            }).ContinueWith(OnTruncateFinished);
        }


        private void ShowToolTip() {
            // The tooltip shows the full FileName even when the displayed text is truncated.
            ToolTipService.SetToolTip(this, FileName);
        }

        private void HideToolTip() {
            ToolTipService.SetToolTip(this, null);
        }

        /// <summary>
        /// Check only for the given width, not for Settings.Default.ItemWidth
        /// </summary>
        public bool CanStringFit(string str, double w) {
            if (str == null) return true;
            double fontSize = Properties.Settings.Default.ItemFontSize;
            var formatted = new FormattedText(str,
                                              System.Globalization.CultureInfo.CurrentCulture,
                                              FlowDirection.LeftToRight,
                                              new Typeface("Microsoft Sans Serif"),
                                              fontSize,
                                              Brushes.Black, null,
                                              TextFormattingMode.Display);

            if (formatted.Width > w) {
                return false;
            }

            return true;


        }
        /// <summary>
        /// Checks ASCII digits only; an empty string returns true.
        /// </summary>
        private bool IsDigitsOnly(string str) {
            foreach (char c in str) {
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }

        private void UpdateTextOnControl(string curFileName) {



            // A name starting with "+" is shown whole, in italics, from FileName rather than from
            // the fitted string.
            if (curFileName.Substring(0, 1) == ".." || curFileName.Substring(0, 1) == "+") {
                _textBlock.Text = "";
                var it = new Italic();
                it.Inlines.Add(FileName);
                _textBlock.Inlines.Add(it);
                return;
            }

            double fontSize = Properties.Settings.Default.ItemFontSize;
            // Assigning an empty Text also drops the inlines from the previous pass before they
            // are rebuilt.
            _textBlock.Text = "";

            if (curFileName != null) {

                // Remove useless characters
                string str;
                // "my_file[1].txt" becomes "my file 1  txt"; the "…" truncation mark is left as it
                // is.
                if (Properties.Settings.Default.CleanFilenames) {
                    str = Regex.Replace(curFileName, @"[\[\]_\.]", " ");
                } else {
                    str = curFileName;
                }

                // Splits the text into alternating digit and non-digit runs, so "track12b" gives
                // "track", "12", "b".
                string strRegex = @"\d+|[^0-9]+|..";

                foreach (Match m in Regex.Matches(str, strRegex)) {
                    if (m.Length > 0) {
                        if ((m.Value[0] < '0' || m.Value[0] > '9')) {
                            // A non-digit run made of "+" alone, as in "1+2", is drawn at size 10,
                            // as "..." when CleanFilenames is on.
                            if (m.Value == "+") {
                                Run ru;
                                if (Properties.Settings.Default.CleanFilenames) {
                                    ru = new Run("...") {
                                        FontSize = 10
                                    };
                                } else {
                                    ru = new Run("+") {
                                        FontSize = 10
                                    };
                                }
                                _textBlock.Inlines.Add(ru);
                            } else if (m.Value == "...") {
                                _textBlock.Inlines.Add(new Run(m.Value));
                            } else {
                                _textBlock.Inlines.Add(new Run(m.Value));
                            }
                        } else {
                            // Digit runs are bold at one point below the item font size.
                            var bo = new Bold {
                                FontSize = fontSize - 1
                            };
                            bo.Inlines.Add(m.Value);
                            _textBlock.Inlines.Add(bo);
                        }
                    }
                }
            }
        }



        private void OnTruncateFinished(Task t) {
            _shouldRecomputeText = true;
        }
    }
}
