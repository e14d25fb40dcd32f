using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace OneCommander
{
    /// <summary>
    /// A TextBlock that trims the text by shortening the subfolders, starting with the furthest down the tree
    /// </summary>
    public class PathTrimControl : UserControl
    {
        /// <summary>
        /// The only child; MeasureOverride writes the shortened text into it.
        /// </summary>
        readonly TextBlock _basePart;
        private bool _isTextPartCut;

        public static readonly DependencyProperty LongPathNameProperty = DependencyProperty.Register(
            "LongPathName",
            typeof(string),
            typeof(PathTrimControl),
            new UIPropertyMetadata("", OnTextChanged));

        public PathTrimControl()
        {
            _isTextPartCut = true;

            _basePart = new TextBlock();

            _basePart.SetResourceReference(TextBlock.ForegroundProperty, "WindowForegroundBrush");
            TextOptions.SetTextFormattingMode(_basePart, TextFormattingMode.Display);
            // Must stay Tahoma, as in GetTextSize and CanStringFit, or the measured widths won't
            // match what is drawn.
            _basePart.FontFamily = new FontFamily("Tahoma");

            this.AddChild(_basePart);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The base result is not used; the size returned is the measured size of the shortened
            // text.
            var size = base.MeasureOverride(constraint);

            //if no fancy trimming, skip all that
            if (!Properties.Settings.Default.UsePathTrimmingNew)
            {
                // With the setting off, the path gets a fixed shortening and WPF clips any
                // overflow with an ellipsis.
                string txt = TrimPath(LongPathName);
                _basePart.Text = txt;
                _basePart.TextTrimming = TextTrimming.CharacterEllipsis;
                return GetTextSize(txt);
            }

            var retVal = TrimPath(LongPathName, constraint);
            // Only an empty path gives an empty result here, and it takes no space.
            if (retVal.Item1.Length == 0)
                return new Size(0,0);

            _basePart.Text = retVal.Item1;
            return retVal.Item2;
        }

        //one quick trimming algo: keep the first and last item, with ... for each item between
        private static string TrimPath(string path)
        {
            string txt = "";
            if (path == null)
                path = "";
            // RemoveEmptyEntries drops empty segments from leading or doubled separators. Paths
            // with fewer than three segments come back unchanged.
            var parts = path.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

            if(parts.Length < 3)
                return path;

            // Example: "C:\a\b\c.txt" splits into 4 parts and becomes "C:" + "..." three times +
            // "c.txt".
            txt = parts[0];
            for (int i = 0; i < parts.Count() - 1; i++)
                txt += @"...";
            txt += parts[parts.Count() - 1];

            return txt;
        }

        //the second trimming algo: measure the text and remove letters around the middle
        // of the folder part until it fits, then shorten the filename if it still doesn't.
        private Tuple<string, Size> TrimPath(string path, Size constraint)
        {
            if (path == null)
                path = "";

            //just measure the full size first
            var pathSize = GetTextSize(path);
            // If the full path fits, it is shown whole and no tooltip is needed; an empty path
            // always fits, even in a zero width.
            if (pathSize.Width <= constraint.Width)
            {
                RemoveToolTip();
                return new Tuple<string, Size>(path, pathSize);
            }
                
            //get the filename (so we don't modify it)
            AddToolTip();
            string fileName = Path.GetFileName(path);
            // A drive root has no folder part (null) and a bare file name an empty one; both leave
            // the root empty or as short as the folder part.
            string sectionToTrim = Path.GetDirectoryName(path) ?? "";

            //start with the drive by default
            string rootPath = "";

            //deal with UNC (2 char root) and other native paths (3 char root)
            if (sectionToTrim.Length > 1 && sectionToTrim.Substring(1, 1).Equals(@":"))
                rootPath = sectionToTrim.Substring(0, Math.Min(3, sectionToTrim.Length));
            else
                rootPath = sectionToTrim.Substring(0, Math.Min(2, sectionToTrim.Length));

            //only process folder if it has more than a root
            if (sectionToTrim.Length > 3)
            {
                //from the remaining path (split into 2 parts in the middle)
                var partA = sectionToTrim.Substring(rootPath.Length, (sectionToTrim.Length - rootPath.Length) / 2);
                // Example: "C:\Users\me\Docs" has root "C:\" and 13 remaining characters, so partA
                // is "Users\" (6) and partB is "me\Docs".
                var partB = sectionToTrim.Substring(partA.Length+rootPath.Length);
                partA = partA.Substring(0, partA.Length);

                int i = 0;
                do
                {
                    // Each candidate is rebuilt from the root, what is left of both halves and the
                    // unchanged file name, then measured.
                    path = $"{rootPath}{partA}\\...{partB}\\{fileName}";
                    pathSize = GetTextSize(path);

                    if (pathSize.Width <= constraint.Width)
                        return new Tuple<string, Size>(path, pathSize);

                    //reduce the path by removing the last letter of the first part and the 
                    //first letter of the last part, alternating.
                    if (string.IsNullOrWhiteSpace(sectionToTrim))
                        break;
                    i++;
                    // Odd passes drop the first character of partB and even passes drop the last
                    // character of partA, so partB shrinks first.
                    if (i % 2 == 0)
                    {
                        if (partA.Length > 0)
                            partA = partA.Substring(0, partA.Length - 1);
                    }
                    else
                    {
                        if (partB.Length > 0)
                            partB = partB.Substring(1);
                    }
                } while (partA.Length > 0 || partB.Length > 0);

                if (!string.IsNullOrWhiteSpace(sectionToTrim))
                    rootPath += @"\...\";
            }

            //start reducing the size of the filename, replacing the end with ...
            for (int i = fileName.Length-2; i>0; i--)
            {
                path = rootPath + fileName.Substring(0, i) + @"...";
                pathSize = GetTextSize(path);

                if (pathSize.Width <= constraint.Width)
                    break;
            }
            
            //now we have all the precalcs, return the values
            return new Tuple<string, Size>(path, pathSize);
        }

        private Size GetTextSize(string text)
        {
            var size = Properties.Settings.Default.ItemFontSize;
            // Typeface and size must match the displayed text block; the brush does not affect the
            // measurement.
            var typeFormat = new FormattedText(
                                     text,
                                     System.Globalization.CultureInfo.CurrentCulture,
                                     FlowDirection.LeftToRight,
                                     new Typeface("Tahoma"),
                                     size,
                                     Brushes.Red, null, TextFormattingMode.Display);

            return new Size(typeFormat.Width, typeFormat.Height);
        }

        public string LongPathName
        {
            get { return (string)this.GetValue(LongPathNameProperty); }
            set { this.SetValue(LongPathNameProperty, value); }
        }

        /// <summary>
        /// Each LongPathName change re-measures the control, which redoes the trimming and the
        /// tooltip.
        /// </summary>
        private static void OnTextChanged(DependencyObject d,
          DependencyPropertyChangedEventArgs e)
        {
            var control = (PathTrimControl)d;

            // This causes the UIElement to re-measure itself.
            control.InvalidateMeasure();
        }

        private void AddToolTip()
        {
            ToolTipService.SetToolTip(this,LongPathName);
        }

        private void RemoveToolTip()
        {
            ToolTipService.SetToolTip(this, null);
        }

        public bool CanStringFit(string str, double w)
        {
            if (str == null)
                return true;

            var size = Properties.Settings.Default.ItemFontSize;

            FormattedText formattedText = new FormattedText(
                                     str,
                                     System.Globalization.CultureInfo.CurrentCulture,
                                     FlowDirection.LeftToRight,
                                     new Typeface("Tahoma"),
                                     size,
                                     Brushes.Black, null, TextFormattingMode.Display);

            return !(formattedText.Width > w);
        }
    }
}
