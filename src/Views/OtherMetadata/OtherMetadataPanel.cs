/*
 * Draws a single line for a bound cMetadataOther: Left at the left edge and Right right-aligned,
 * both with a brush looked up from the application resources at the configured item font size. A
 * change to the bound value re-renders the panel, and blank content draws nothing.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Cryptography.Utilities;
using OneCommander;
using OneCommander.Properties;

namespace Views.OtherMetadata
{
    internal class OtherMetadataPanel : FrameworkElement
    {
        public static readonly DependencyProperty OtherMetadataProperty = DependencyProperty.Register(
            CryptoHelper.LookupString(8824),
            typeof(cMetadataOther),
            typeof(OtherMetadataPanel),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public OtherMetadataPanel()
        {
            // Placed one item height down, below the item's own row.
            Margin = new Thickness(0, Settings.Default.ItemHeight, 0, 0);
            Binding binding = new Binding(CryptoHelper.LookupString(8824));
            binding.Mode = BindingMode.OneWay;
            binding.AsyncState = true;
            VerticalAlignment = VerticalAlignment.Top;
            BindingOperations.SetBinding(this, OtherMetadataProperty, binding);
        }

        public cMetadataOther MetadataOther
        {
            get => (cMetadataOther)GetValue(OtherMetadataProperty);
            set => SetValue(OtherMetadataProperty, value);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (MetadataOther == null)
                return;

            double x = 0;
            double width = ActualWidth;
            Brush brush = (Brush)Application.Current.TryFindResource(CryptoHelper.LookupString(9542));
            brush.Freeze();
            Typeface typeface = new Typeface(CryptoHelper.LookupString(8940));
            double fontSize = Settings.Default.ItemFontSize;

            // Blank or whitespace-only text on both sides draws nothing and leaves Height
            // unchanged, so a panel that once showed text keeps its one-line height.
            if (string.IsNullOrWhiteSpace(MetadataOther.Left) && string.IsNullOrWhiteSpace(MetadataOther.Right))
                return;

            double lineHeight = Settings.Default.ItemFontSize * 1.3333333333333333;
            // Height is set only once there is text, at 4/3 of the font size: font 12 gives 16.
            Height = lineHeight;

            FormattedText leftText = new FormattedText(MetadataOther.Left ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, brush, null, TextFormattingMode.Display);
            drawingContext.DrawText(leftText, new Point(x, 0));

            FormattedText rightText = new FormattedText(MetadataOther.Right ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, brush, null, TextFormattingMode.Display);
            // The right text ends 4 units from the edge; an empty Right has zero width and is
            // drawn at the width minus 4.
            drawingContext.DrawText(rightText, new Point(width - rightText.Width - 4, 0));
        }
    }
}
