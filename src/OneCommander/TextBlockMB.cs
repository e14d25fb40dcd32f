/*
 * Shows a size in MB as a text block of coloured runs: the whole part split into a thousands group
 * and the rest, each run fainter than the last, then the fraction below 99 and the unit. Each
 * change of Size rebuilds the runs through OnSizeChanged, which calls UpdateText.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace OneCommander
{
    public class TextBlockMB : TextBlock
    {
        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register(nameof(Size), typeof(double), typeof(TextBlockMB), new PropertyMetadata(new PropertyChangedCallback(OnSizeChanged)));
        private static void OnSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBlockMB txt = d as TextBlockMB;
            txt.UpdateText();
        }

        public double Size
        {
            get { return (double)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        public void UpdateText()
        {
            // Setting Text to empty clears the inlines of the last update, so the runs do not pile
            // up on each new Size.
            this.Text = "";
            var baseun = new Run(" ");
            baseun.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 200, 200, 200));
            this.Inlines.Add(baseun);

            // For 12345.6, num1 is 12 and num2 is 345; the fraction is left to the run below.
            int num1 = (int)Math.Truncate(Size / 1000);
            int num2 = (int)Math.Truncate(Size - num1 * 1000);
            var pr95 = (System.Windows.Media.Brush)FindResource("Accent95");
            // The clones take the lower opacities, so the shared Accent95 brush keeps its own.
            var pr80 = pr95.Clone();
            var pr60 = pr95.Clone();
            pr80.Opacity = 0.8;
            pr60.Opacity = 0.6;
            string last;
            if (num1 > 0)
            {

                var r1 = new Run(num1.ToString());
                r1.Foreground = pr95;
                this.Inlines.Add(r1);

                var rssp = new Run(" ");
                // The small font makes a narrow gap between the thousands group and the rest.
                rssp.FontSize = 5;
                this.Inlines.Add(rssp);

                // Padded to three digits, so 1005 reads "1 005", not "1 5".
                last = num2.ToString("000");
            }
            else
            {
                last = num2.ToString();
            }
            var r2 = new Run(last);
            r2.Foreground = pr80;
            this.Inlines.Add(r2);

            // Fractions appear only below 99 MB. For example, 5.25 adds ".25", and ".##" prints
            // nothing for a whole number. The fraction stops at .99, since the whole part is
            // truncated: 5.997 shows as "5.99", not as "5" and a rounded "1".
            if (Size < 99)
            {
                double rem = Math.Min(Size - Math.Truncate(Size), 0.99);
                var r3 = new Run(rem.ToString(".##"));
                r3.Foreground = pr60;
                this.Inlines.Add(r3);
            }


            var r4 = new Run(" MB");
            r4.Foreground = pr60;
            this.Inlines.Add(r4);
        }
    }
}
