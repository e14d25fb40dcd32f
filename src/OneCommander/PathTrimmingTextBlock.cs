/*
 * Shows a long file name shortened to fit the width of its parent, cutting characters from the
 * middle and drawing numbers in bold. Setting LongFileName first shows the full text and then
 * starts a trim. The parent's width is measured, a background task finds the longest middle-cut
 * form that CanStringFit accepts, and the result is posted to the dispatcher, where
 * ApplyTrimmedText rebuilds the inlines. bFirstRun gates retrimming: it is set when a trim
 * finishes or when the parent has no width yet, and the next render-size change clears it and
 * trims again.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Globalization;
using System.Windows.Threading;

namespace OneCommander {
    public partial class PathTrimmingTextBlock : TextBlock {
        private int trimAttempts;
        /// <summary>
        /// Parent captured by TrimToParentWidth so the background task can reread its width.
        /// </summary>
        private FrameworkElement parentElement;

        /// <summary>
        /// If you try accessing the parent during the resizechanged event, the xaml creation will produce an error and fail.
        /// These booleans ensure the shortening does not occur until after the xaml has been created.
        /// </summary>
        private bool bFirstRun;
        private bool bRanOnce;
        private double newWidth;



        /// <summary>
        /// Size changes retrim only while bFirstRun is set, so layout passes during a running trim
        /// do not start another; bFirstRun starts false and the first trim comes from the
        /// LongFileName change callback.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo) {
            base.OnRenderSizeChanged(sizeInfo);
            if (this.bFirstRun) {
                this.bFirstRun = false;
                this.bRanOnce = false;
                this.TrimToParentWidth();
            } else {
                this.bRanOnce = true;
            }
        }

        private void TrimToParentWidth() {
            // Names shorter than four characters keep the full Text set by UpdateLongPathProperty
            // and are never trimmed.
            if (this.LongFileName == null || this.LongFileName.Length < 4)
                return;

            this.parentElement = (FrameworkElement) this.Parent;

            string mytext = this.LongFileName;

            // With no parent yet (in a template or during load) this waits for the next size change,
            // as with a parent not yet measured.
            double width = this.parentElement?.ActualWidth ?? 0;
            if (width < 1) {
                this.bFirstRun = true;
                return;
            }

            newWidth = width;

            // TrimPath never returns null (its fallback is the first character plus "<"), so the
            // loop body runs once; the text is taken from mytext, so a later LongFileName change
            // does not alter this run. ContinueWith runs whether or not the task succeeded,
            // re-arming the next size change.
            Task.Factory.StartNew(() => { this.trimAttempts += 1; String trimmed = null; while (trimmed == null) { this.trimAttempts += 1; width = this.parentElement.ActualWidth; trimmed = this.TrimPath(width, mytext); }
                if (trimmed != null) {
                    if (trimmed.Length > 0) {
                        // Inlines belong to the UI thread, so the result is posted through the
                        // Dispatcher at Background priority instead of being applied from the
                        // task.
                        this.Dispatcher.BeginInvoke(((Action) (() => { this.ApplyTrimmedText(trimmed); })), DispatcherPriority.Background);
                    }
                }
            }).ContinueWith(t => { this.bFirstRun = true; });
        }

        /// <summary>
        /// The change callback runs for every new LongFileName, resetting Text and starting a fresh
        /// trim.
        /// </summary>
        public static readonly DependencyProperty LongFileNameProperty = DependencyProperty.Register("LongFileName", typeof(string), typeof(PathTrimmingTextBlock), new PropertyMetadata(UpdateLongPathProperty));

        public string LongFileName {
            get { return (string) this.GetValue(LongFileNameProperty); }
            set { this.SetValue(LongFileNameProperty, value); }
        }

        private static void UpdateLongPathProperty(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var mTB = d as PathTrimmingTextBlock;
            // Showing the full name first gives the block text until the background trim posts its
            // result.
            mTB.Text = mTB.LongFileName;
            mTB.TrimToParentWidth();
        }

        public bool CanStringFit(String str, Double w) {
            if (str == null) return true;
            // Each non-digit character reserves 4 units of width, so text with many letters must
            // fit a narrower box; for "ab12" at w = 100 the measured width must be at most 92.
            int nonDigitCount = Regex.Matches(str, @"[^\d]").Count;

            // Measured with Segoe UI at the ItemFontSize setting in an en-US culture, independent
            // of the block's own font.
            double fsize = OneCommander.Properties.Settings.Default.ItemFontSize;
            var formattedText = new FormattedText(
                                                     str,
                                                     CultureInfo.GetCultureInfo("en-us"),
                                                     FlowDirection.LeftToRight,
                                                     new Typeface("Segoe UI"),
                                                     fsize, Brushes.Black);
            if (formattedText.Width > (w - (nonDigitCount * 4)))
                return false;
            return true;
        }

        /// <summary>
        /// Cuts characters from the middle of the text, marking the cut with "<" (which
        /// ApplyTrimmedText draws small), until CanStringFit accepts it for the width.
        /// </summary>
        private string TrimPath(double width, string text) {
            // keep counts characters kept from the original; the first pass tries the whole text,
            // later passes keep keep - keep/2 from the front and keep/2 from the end. For
            // "abcdefgh" with keep 5 the candidate is "abc<gh". The first candidate that fits is
            // returned, so it is the longest that fits.
            for (int keep = text.Length; keep > 1; keep--) {
                string cut = keep == text.Length ? text : text.Substring(0, keep - keep / 2) + "<" + text.Substring(text.Length - keep / 2);
                if (CanStringFit(cut, width)) return cut;
            }
            // Reached only when even two kept characters do not fit; every result, this one
            // included, starts with the text's first character.
            return text.Substring(0, 1) + "<";
        }

        private void ApplyTrimmedText(string trimmedText)
        {
            // Because TrimPath keeps the first character, this test really checks whether
            // LongFileName begins with "<" or "("; such names are shown whole in italics,
            // untrimmed.
            if (trimmedText.Substring(0, 1) == @"<" || trimmedText.Substring(0, 1) == "(") {
                // Setting Text replaces the existing inlines, so each call starts from an empty
                // block.
                this.Text = String.Empty;
                Italic italic = new Italic();
                italic.Inlines.Add(this.LongFileName);
                this.Inlines.Add(italic);
                return;
            }
            double fontsize = OneCommander.Properties.Settings.Default.ItemFontSize;
            this.Text = String.Empty;
            if (trimmedText != null) {
                string displayText;
                if (OneCommander.Properties.Settings.Default.CleanFilenames) {
                    displayText = Regex.Replace(trimmedText, @"[\[\]_\.]", " "); //Shows brackets, underscores and dots as spaces.
                } else {
                    displayText = trimmedText;
                }
                // A number (with an optional minus and decimal part) or any other single character.
                var pattern = @"\-?\d+([.,]\d+)?|[^0-9]";

                foreach (Match match in Regex.Matches(displayText, pattern)) {
                    if (match.Length > 0) {

                        // Matches not starting with a digit take this branch, including a negative
                        // number such as "-12", whose first character '-' sorts below '0', so it
                        // is drawn as plain text rather than bold.
                        if ((match.Value[0] < '0') || (match.Value[0] > '9'))
                                                                            {
                            
                            // The cut marker is drawn at size 10; with CleanFilenames it appears
                            // as "_", a character the cleaning step above otherwise turns into
                            // spaces.
                            if (match.Value == "<") {
                                Run run;
                                if (OneCommander.Properties.Settings.Default.CleanFilenames) {
                                    run = new Run("_");
                                } else {
                                    run = new Run("<");
                                }
                                run.FontSize = 10;
                                this.Inlines.Add(run);
                            } else if (match.Value == "_") {
                                this.Inlines.Add(new Run(match.Value));
                            } else {
                                this.Inlines.Add(new Run(match.Value));
                            }
                        } else {
                            // Digit runs, with an optional part after "." or ",", e.g. "3,5", are
                            // drawn bold one point below ItemFontSize; with CleanFilenames "3.5"
                            // has become "3 5" and yields two bold runs.
                            Bold bold = new Bold();
                            bold.FontSize = fontsize-1; //Get lower scale for numbers
                            bold.Inlines.Add(match.Value);
                            this.Inlines.Add(bold);
                                        
                        }
                    }
                }
            }
        }

    }

}
