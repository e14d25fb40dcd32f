/*
 * Draws one line of audio details under a list item from a cMetadataAudio bound out of the item's
 * data context. The property is registered with AffectsRender, so each new value triggers
 * OnRender. OnRender lays four fields out in fixed-width columns scaled by the font size and puts
 * the length flush right. Sizes come from the Settings item height and font size.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Cryptography.Utilities;
using OneCommander;
using OneCommander.Properties;

namespace Views.AudioMetadata
{
    internal class AudioMetadataPanel : FrameworkElement
    {
        public static readonly DependencyProperty AudioMetadataProperty = DependencyProperty.Register(
            CryptoHelper.LookupString(8728),
            typeof(cMetadataAudio),
            typeof(AudioMetadataPanel),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public AudioMetadataPanel()
        {
            // A top margin of one item height places the panel below the item's own row.
            Margin = new Thickness(0, Settings.Default.ItemHeight, 0, 0);
            Binding binding = new Binding(CryptoHelper.LookupString(8728));
            binding.Mode = BindingMode.OneWay;
            binding.AsyncState = true;
            // One text line is the font size times 4/3: font 12 gives a height of 16.
            double lineHeight = Settings.Default.ItemFontSize * 1.3333333333333333;
            Height = lineHeight;
            VerticalAlignment = VerticalAlignment.Top;
            BindingOperations.SetBinding(this, AudioMetadataProperty, binding);
        }

        public cMetadataAudio MetadataAudio
        {
            get => (cMetadataAudio)GetValue(AudioMetadataProperty);
            set => SetValue(AudioMetadataProperty, value);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // With no metadata nothing is drawn, and Height keeps its one-line value.
            if (MetadataAudio == null)
                return;

            double x = 0;
            Brush brush = (Brush)Application.Current.TryFindResource(CryptoHelper.LookupString(9542));
            brush.Freeze();
            Typeface typeface = new Typeface(CryptoHelper.LookupString(8940));
            double fontSize = Settings.Default.ItemFontSize;
            // Each column is 50 units times font size over 10: at font 12 the scale is 1.2, so
            // sample rate, sample size, channels and bitrate start at 0, 60, 120 and 180.
            double scale = fontSize / 10;

            FormattedText sampleRateText = new FormattedText(MetadataAudio.SampleRate, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, brush, null, TextFormattingMode.Display);
            drawingContext.DrawText(sampleRateText, new Point(x, 0));
            x += 50 * scale;

            FormattedText sampleSizeText = new FormattedText(MetadataAudio.SampleSize, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, brush, null, TextFormattingMode.Display);
            drawingContext.DrawText(sampleSizeText, new Point(x, 0));
            x += 50 * scale;

            FormattedText channelsText = new FormattedText(MetadataAudio.Channels, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, brush, null, TextFormattingMode.Display);
            drawingContext.DrawText(channelsText, new Point(x, 0));
            x += 50 * scale;

            FormattedText bitrateText = new FormattedText(MetadataAudio.Bitrate, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, brush, null, TextFormattingMode.Display);
            drawingContext.DrawText(bitrateText, new Point(x, 0));

            double width = ActualWidth;
            FormattedText lengthText = new FormattedText(MetadataAudio.Length, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, brush, null, TextFormattingMode.Display);
            // Length is right-aligned with a 4-unit gap: a width of 300 and text 40 wide put it at
            // x 256.
            drawingContext.DrawText(lengthText, new Point(width - lengthText.Width - 4, 0));
        }
    }
}
