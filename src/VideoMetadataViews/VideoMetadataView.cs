/*
 * Draws one row of cMetadataVideo values below a file list item. The resolution comes first,
 * followed directly by " @ " and the frame rate, then FourCC and bitrate at fixed offsets that
 * grow with the font size, and the length right-aligned. MetadataVideo is bound one way to the
 * DataContext and registered with AffectsRender, so each new value redraws through OnRender.
 * Unlike the document and MP3 views, Height is always a single row, and no setting adds a second
 * one.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using OneCommander;

namespace VideoMetadataViews
{
  internal class VideoMetadataView : FrameworkElement
  {
    //=====================================================================

    public static readonly DependencyProperty MetadataVideoProperty =
               DependencyProperty.Register("MetadataVideo", typeof(cMetadataVideo), typeof(VideoMetadataView),
               new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnMetadataVideoChanged));

    //---------------------------------------------------------------------------------

    public VideoMetadataView()
    {
      // Shifts the text down by one ItemHeight from the element's top.
      Margin = new Thickness(0, OneCommander.Properties.Settings.Default.ItemHeight, 0, 0);

      Binding vLabelBinding = new Binding("MetadataVideo")
      {
        Mode = System.Windows.Data.BindingMode.OneWay,
        AsyncState = true
      };
      // A font size of 12 gives a row height of 16.
      double rowHeight = OneCommander.Properties.Settings.Default.ItemFontSize * 96 / 72;
      Height = rowHeight;
      VerticalAlignment = VerticalAlignment.Top;

      BindingOperations.SetBinding(this, MetadataVideoProperty, vLabelBinding);
    }

    private static void OnMetadataVideoChanged(DependencyObject pDependencyObject, DependencyPropertyChangedEventArgs pArgs)
    {
    }

    public cMetadataVideo MetadataVideo
    {
      get { return (cMetadataVideo)GetValue(MetadataVideoProperty); }
      set { SetValue(MetadataVideoProperty, value); }
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
      base.OnRender(drawingContext);
      // Nothing is drawn until a non-null value is bound.
      if (MetadataVideo == null)
      {
        return;
      }

      double wxPosition = 0;
      double wxWidth = ActualWidth;

      Brush vFontBrush = (Brush)Application.Current.TryFindResource("GridText");
      vFontBrush.Freeze();

      Typeface typeface = new Typeface("Microsoft Sans Serif");

      double fontSize = OneCommander.Properties.Settings.Default.ItemFontSize;
      // The offsets below scale by fontSize/10. At font size 12 the factor is 1.2, so FourCC
      // starts at x 120 and bitrate at x 180, whatever the widths of the texts before them.
      double parameter = fontSize / 10.0;

      // Resolution
      FormattedText formattedResolution = new FormattedText(MetadataVideo.Resolution, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, typeface, fontSize, vFontBrush, null, TextFormattingMode.Display);
      drawingContext.DrawText(formattedResolution, new Point(wxPosition, 0));

      // Framerate
      FormattedText formattedFramerate = new FormattedText(" @ " + MetadataVideo.Framerate, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, typeface, fontSize, vFontBrush, null, TextFormattingMode.Display);
      // The frame rate starts at the resolution's measured width, so the two read as one run of
      // text.
      drawingContext.DrawText(formattedFramerate, new Point(formattedResolution.Width, 0));

      wxPosition += 100 * parameter;

      // FourCC
      FormattedText formattedFourCC = new FormattedText(MetadataVideo.FourCC, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, typeface, fontSize, vFontBrush, null, TextFormattingMode.Display);
      drawingContext.DrawText(formattedFourCC, new Point(wxPosition, 0));

      wxPosition += 50 * parameter;

      // Bitrate
      FormattedText formattedBitrate = new FormattedText(MetadataVideo.Bitrate, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, typeface, fontSize, vFontBrush, null, TextFormattingMode.Display);
      drawingContext.DrawText(formattedBitrate, new Point(wxPosition, 0));

      // Length
      FormattedText formattedLength = new FormattedText(MetadataVideo.Length, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, typeface, fontSize, vFontBrush, null, TextFormattingMode.Display);
      // Right-aligned 4 units from the edge: at width 400 and a text width of 50, it starts at x
      // 346.
      drawingContext.DrawText(formattedLength, new Point(wxWidth - formattedLength.Width - 4, 0));
    }
  }
}
