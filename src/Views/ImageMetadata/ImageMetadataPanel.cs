/*
 * Draws one or two lines of image details under a list item from a bound cMetadataImage. OnRender
 * draws resolution, colour space and DPI on the first line. When the MetaImageRow2 setting is on
 * and a camera value is present, it sets Height to two lines and draws focal length, aperture,
 * shutter and ISO below. Height is therefore decided during rendering, not in the constructor, so
 * the panel's size follows each image it is given.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Cryptography.Utilities;
using OneCommander;
using OneCommander.Properties;

namespace Views.ImageMetadata
{
    internal class ImageMetadataPanel : FrameworkElement
    {
        public static readonly DependencyProperty ImageMetadataProperty = DependencyProperty.Register(
            CryptoHelper.LookupString(8854),
            typeof(cMetadataImage),
            typeof(ImageMetadataPanel),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public ImageMetadataPanel()
        {
            // Offsetting by one item height keeps the panel below the item's row.
            Margin = new Thickness(0, Settings.Default.ItemHeight, 0, 0);
            Binding binding = new Binding(CryptoHelper.LookupString(8854));
            binding.Mode = BindingMode.OneWay;
            binding.AsyncState = true;
            // No Height is set here; until OnRender sets one, the panel takes its default size.
            BindingOperations.SetBinding(this, ImageMetadataProperty, binding);
            VerticalAlignment = VerticalAlignment.Top;
        }

        public cMetadataImage MetadataImage
        {
            get => (cMetadataImage)GetValue(ImageMetadataProperty);
            set => SetValue(ImageMetadataProperty, value);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (MetadataImage == null)
                return;
            // An image whose metadata is marked invalid draws nothing and leaves Height as it was.
            if (!MetadataImage.isValid)
                return;

            double x = 0;
            Brush brush = (Brush)Application.Current.TryFindResource(CryptoHelper.LookupString(9542));
            brush.Freeze();
            Typeface typeface = new Typeface(CryptoHelper.LookupString(8940));
            double fontSize = Settings.Default.ItemFontSize;
            double scale = fontSize / 10;

            FormattedText resolutionText = new FormattedText(MetadataImage.resolution, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, brush, null, TextFormattingMode.Display);
            drawingContext.DrawText(resolutionText, new Point(x, 0));
            // Resolution gets a double-width column: at font 12 (scale 1.2) colour space starts at
            // 120 and DPI at 180.
            x += 100 * scale;

            FormattedText colorSpaceText = new FormattedText(MetadataImage.colorSpace, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, brush, null, TextFormattingMode.Display);
            drawingContext.DrawText(colorSpaceText, new Point(x, 0));
            x += 50 * scale;

            FormattedText dpiText = new FormattedText(MetadataImage.DPI, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, brush, null, TextFormattingMode.Display);
            drawingContext.DrawText(dpiText, new Point(x, 0));

            // With the second row switched off or empty, Height is cleared back to default sizing,
            // so a reused panel drops the second line an earlier image gave it.
            if (!Settings.Default.MetaImageRow2)
            {
                ClearValue(HeightProperty);
                return;
            }

            double lineHeight = Settings.Default.ItemFontSize * 1.3333333333333333;
            // Only focal length, aperture or shutter open the second row; an image with just an
            // ISO value stays one line and its ISO is not shown. At font 12 the second row is
            // drawn at y 16 in a panel 32 high.
            if (!string.IsNullOrWhiteSpace(MetadataImage.FocalLength) || !string.IsNullOrWhiteSpace(MetadataImage.Aperture) || !string.IsNullOrWhiteSpace(MetadataImage.Shutter))
                Height = lineHeight * 2;
            else
            {
                ClearValue(HeightProperty);
                return;
            }

            // The second row restarts at the left edge with 50-unit columns, which at font 12
            // start at 0, 60, 120 and 180.
            x = 0;
            FormattedText focalLengthText = new FormattedText(MetadataImage.FocalLength, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, brush, null, TextFormattingMode.Display);
            drawingContext.DrawText(focalLengthText, new Point(x, lineHeight));
            x += 50 * scale;

            FormattedText apertureText = new FormattedText(MetadataImage.Aperture, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, brush, null, TextFormattingMode.Display);
            drawingContext.DrawText(apertureText, new Point(x, lineHeight));
            x += 50 * scale;

            FormattedText shutterText = new FormattedText(MetadataImage.Shutter, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, brush, null, TextFormattingMode.Display);
            drawingContext.DrawText(shutterText, new Point(x, lineHeight));
            x += 50 * scale;

            FormattedText isoText = new FormattedText(MetadataImage.ISO, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, brush, null, TextFormattingMode.Display);
            drawingContext.DrawText(isoText, new Point(x, lineHeight));
        }
    }
}
