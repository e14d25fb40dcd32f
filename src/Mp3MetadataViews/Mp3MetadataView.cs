/*
 * Draws a cMetadataMP3 below a file list item. The first row has the artist on the left and the
 * length right-aligned; when MetaMP3Row2 is on, a second row has the album on the left and the
 * year. MetadataMP3 is bound one way to the DataContext's MetadataMP3 and registered with
 * AffectsRender, so a new value triggers OnRender. Height is chosen once in the constructor from
 * MetaMP3Row2 and the font size, while OnRender reads both settings again on every draw.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using OneCommander;

namespace Mp3MetadataViews
{
  internal class Mp3MetadataView : FrameworkElement
  {
    //=====================================================================

    public static readonly DependencyProperty MetadataMp3Property =
               DependencyProperty.Register("MetadataMP3", typeof(cMetadataMP3), typeof(Mp3MetadataView),
               new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnMetadataMP3Changed));

    //---------------------------------------------------------------------------------

    public Mp3MetadataView()
    {
      // Shifts the text down by one ItemHeight from the element's top.
      Margin = new Thickness(0, OneCommander.Properties.Settings.Default.ItemHeight, 0, 0);

      Binding vLabelBinding = new Binding("MetadataMP3")
      {
        Mode = System.Windows.Data.BindingMode.OneWay,
        AsyncState = true
      };
      // At a font size of 9 a row is 12 units high, so the two-row layout is 24.
      double rowHeight = OneCommander.Properties.Settings.Default.ItemFontSize * 96 / 72;
      if (OneCommander.Properties.Settings.Default.MetaMP3Row2)
      {
        Height = rowHeight * 2;
      }
      else
      {
        Height = rowHeight;
      }
      VerticalAlignment = VerticalAlignment.Top;

      BindingOperations.SetBinding(this, MetadataMp3Property, vLabelBinding);
    }

    private static void OnMetadataMP3Changed(DependencyObject pDependencyObject, DependencyPropertyChangedEventArgs pArgs)
    {
    }

    public cMetadataMP3 MetadataMP3
    {
      get { return (cMetadataMP3)GetValue(MetadataMp3Property); }
      set { SetValue(MetadataMp3Property, value); }
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
      base.OnRender(drawingContext);
      // A null value, as returned by a failed read, draws nothing.
      if (MetadataMP3 == null)
      {
        return;
      }

      double wxPosition = 0;

      Brush vFontBrush = (Brush)Application.Current.TryFindResource("GridText");
      vFontBrush.Freeze();

      Typeface typeface = new Typeface("Microsoft Sans Serif");

      double fontSize = OneCommander.Properties.Settings.Default.ItemFontSize;

      // Artist
      FormattedText formattedArtist = new FormattedText(MetadataMP3.Artist, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, typeface, fontSize, vFontBrush, null, TextFormattingMode.Display);
      drawingContext.DrawText(formattedArtist, new Point(wxPosition, 0));

      wxPosition += formattedArtist.Width + 10;

      double wxWidth = ActualWidth;

      // Length
      FormattedText formattedLength = new FormattedText(MetadataMP3.Length, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, typeface, fontSize, vFontBrush, null, TextFormattingMode.Display);
      // Length ends 4 units before the right edge: at width 250 and a text width of 30, it starts
      // at x 216.
      drawingContext.DrawText(formattedLength, new Point(wxWidth - formattedLength.Width - 4, 0));

      // With the second row off, only artist and length are drawn, matching the single-row Height.
      if (!OneCommander.Properties.Settings.Default.MetaMP3Row2)
      {
        return;
      }

      double rowHeight = OneCommander.Properties.Settings.Default.ItemFontSize * 96 / 72;

      wxPosition = 0;

      // Album
      FormattedText formattedAlbum = new FormattedText(MetadataMP3.Album, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, typeface, fontSize, vFontBrush, null, TextFormattingMode.Display);
      drawingContext.DrawText(formattedAlbum, new Point(wxPosition, rowHeight));

      // Year
      FormattedText formattedYear = new FormattedText(MetadataMP3.Year, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, typeface, fontSize, vFontBrush, null, TextFormattingMode.Display);
      // Year's x is the first row's Length start minus 50: at width 250 and a Length width of 30,
      // it starts at x 166.
      drawingContext.DrawText(formattedYear, new Point(wxWidth - formattedLength.Width - 4 - 50, rowHeight));
    }
  }
}
