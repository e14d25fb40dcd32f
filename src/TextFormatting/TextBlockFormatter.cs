/*
 * Formats text for display. An attached property tokenises its string into words, numbers and
 * quoted phrases and rebuilds a TextBlock's inlines from them, showing numbers in 16-point bold
 * and following each token with a small space. The instance helpers are separate: Convert compacts
 * a phrase into one unspaced string, and IsTextContainedHere checks whether text fits a width.
 */
namespace TextFormatting
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;

    internal class TextBlockFormatter
    {
        public static readonly DependencyProperty TextFormattingProperty =
    DependencyProperty.RegisterAttached("TextFormatting", typeof(string), typeof(TextBlockFormatter), new PropertyMetadata(null, OnTextFormattingChanged));

        /// <summary>
        /// Inlines are cleared first, so each change to the property replaces the text shown; a
        /// null value leaves the text block empty.
        /// </summary>
        private static void OnTextFormattingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = d as TextBlock;

            if (textBlock != null)
            {
                textBlock.Inlines.Clear();
                // Whitespace runs collapse to a single space before tokenising, and a null value
                // becomes an empty string, which yields no tokens.
                var collapsedText = Regex.Replace((string)e.NewValue ?? "", @"\s+", " ");
                // A token is a double-quoted phrase (with doubled quotes as escapes), a run of
                // characters other than digits, whitespace and commas, or a run of digits; commas
                // and spaces outside quotes match nothing and are dropped, so "Size 1,024 files"
                // gives Size, 1, 024 and files.
                var regex = @"""([^""]|"""")*""|[^\d\s,]+|\d+";

                foreach (Match match in Regex.Matches(collapsedText, regex))
                {
                    if (match.Length > 0)
                    {
                        // Tokens that don't start with a digit, including quoted phrases with
                        // their quotes, are written as plain runs followed by a 9-point space.
                        if (match.Value[0] < '0' || match.Value[0] > '9')
                        {
                            if (match.Value == " ")
                            {
                                var newRun = new Run(" ");
                                newRun.FontSize = 7;
                                textBlock.Inlines.Add(newRun);
                            }
                            else if (match.Value == " ")
                            {
                                textBlock.Inlines.Add(new Run(match.Value));
                            }
                            else
                            {
                                textBlock.Inlines.Add(new Run(match.Value));
                                var newRun = new Run(" ");
                                newRun.FontSize = 9;
                                textBlock.Inlines.Add(newRun);
                            }
                        }
                        else
                        {
                            // Digit runs become 16-point bold followed by a 9-point space, so the
                            // 1 and 024 in the example above appear as separate bold numbers.
                            var newBold = new Bold();
                            newBold.FontSize = 16;
                            newBold.Inlines.Add(match.Value);
                            textBlock.Inlines.Add(newBold);

                            var newRun = new Run(" ");
                            newRun.FontSize = 9;
                            textBlock.Inlines.Add(newRun);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true for an empty string, since no character fails the check.
        /// </summary>
        private bool HasOnlyDigits(string value)
        {
            foreach (char c in value)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }

            return true;
        }

        public static void SetTextFormatting(TextBlock textBlock, string value)
        {
            textBlock.SetValue(TextFormattingProperty, value);
        }

        public static string GetTextFormatting(TextBlock textBlock)
        {
            return (string)textBlock.GetValue(TextFormattingProperty);
        }

        /// <summary>
        /// Keeps the first word whole, then appends the rest with no separator: digit-only words
        /// stay whole, and words longer than five characters keep their first three characters, or
        /// four if they begin with A. For example, "Total 000 Apples 12" joins to Total000Appl12.
        /// </summary>
        public string Convert(string someText)
        {
            string formatedString = "";
            string[] words = Regex.Split(someText, @"\s+");
            formatedString = words[0] + "";
            for (int i = 1; i < (words.Count()); i++)
            {
                if (HasOnlyDigits(words[i]))
                {
                    formatedString = formatedString + words[i];
                }
                else if ((words[i].Length > 5) && (HasOnlyDigits(words[i]) == false))
                {
                    if (words[i].Substring(0, 1) == "A")
                    {
                        formatedString = formatedString + words[i].Substring(0, 4);
                    }
                    else
                    {
                        formatedString = formatedString + words[i].Substring(0, 3);
                    }
                    formatedString = formatedString + "";
                }
                else
                {
                    formatedString = formatedString + words[i];
                }
            }

            // Runs on the joined string, so Total000Appl12 becomes TotalAppl12, and zeros spanning
            // two words also go: 10 followed by 00 gives 1000, which becomes 1.
            formatedString = formatedString.Replace("000", "");

            return formatedString;
        }

        /// <summary>
        /// Measures the text in 15-point Tahoma with en-US culture and returns false only when its
        /// width exceeds widthAvailable, so an exact fit counts as contained.
        /// </summary>
        public bool IsTextContainedHere(string text, double widthAvailable)
        {
            System.Windows.Media.FormattedText formattedText = new System.Windows.Media.FormattedText(
                text,
                CultureInfo.GetCultureInfo("en-us"),
                FlowDirection.LeftToRight,
                new Typeface("Tahoma"),
                15,
                Brushes.Black);

            if (formattedText.Width > widthAvailable)
            {
                return false;
            }
            return true;
        }
    }
}
