/*
 * Draws a cMetadataDocument as one or two rows of text below a file list item. The first row has
 * the author on the left and the page count right-aligned; the second has details on the left and
 * the character count right-aligned. The constructor binds MetadataDocument one way to the
 * same-named property of the DataContext and sizes the element from the font settings. Because the
 * property is registered with AffectsRender, each new value redraws through OnRender. Height is
 * fixed from MetaDocumentRow2 at construction, while OnRender reads that setting again on every
 * draw.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using OneCommander;

namespace DocumentMetadataViews
{
  internal class DocumentMetadataView : FrameworkElement
  {
    //=====================================================================

    public static readonly DependencyProperty MetadataDocumentProperty =
               DependencyProperty.Register("MetadataDocument", typeof(cMetadataDocument), typeof(DocumentMetadataView),
               new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnMetadataDocumentChanged));

    //---------------------------------------------------------------------------------

    public DocumentMetadataView()
    {
      // The top margin of one ItemHeight pushes the text down from the element's top.
      Margin = new Thickness(0, OneCommander.Properties.Settings.Default.ItemHeight, 0, 0);

      // No Source is set, so the path resolves against the DataContext, and OneWay carries values
      // only into this view.
      Binding vLabelBinding = new Binding("MetadataDocument")
      {
        Mode = System.Windows.Data.BindingMode.OneWay,
        AsyncState = true
      };
      // Row height scales the font size by 96/72: a font size of 12 gives 16, so the two-row
      // layout is 32 high.
      double rowHeight = OneCommander.Properties.Settings.Default.ItemFontSize * 96 / 72;
      if (OneCommander.Properties.Settings.Default.MetaDocumentRow2)
      {
        Height = rowHeight * 2;
      }
      else
      {
        Height = rowHeight;
      }
      VerticalAlignment = VerticalAlignment.Top;

      BindingOperations.SetBinding(this, MetadataDocumentProperty, vLabelBinding);
    }

    private static void OnMetadataDocumentChanged(DependencyObject pDependencyObject, DependencyPropertyChangedEventArgs pArgs)
    {
    }

    public cMetadataDocument MetadataDocument
    {
      get { return (cMetadataDocument)GetValue(MetadataDocumentProperty); }
      set { SetValue(MetadataDocumentProperty, value); }
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
      base.OnRender(drawingContext);
      // A null value, as returned by a failed read, leaves the element blank.
      if (MetadataDocument == null)
      {
        return;
      }

      double wxPosition = 0;
      double wxWidth = ActualWidth;

      // The text brush is the application's GridText resource and is frozen before the
      // FormattedText objects use it.
      Brush vFontBrush = (Brush)Application.Current.TryFindResource("GridText");
      vFontBrush.Freeze();

      Typeface typeface = new Typeface("Microsoft Sans Serif");

      double fontSize = OneCommander.Properties.Settings.Default.ItemFontSize;

      // Author
      FormattedText formattedAuthor = new FormattedText(MetadataDocument.Author, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, typeface, fontSize, vFontBrush, null, TextFormattingMode.Display);
      drawingContext.DrawText(formattedAuthor, new Point(wxPosition, 0));

      // Pages
      FormattedText formattedPages = new FormattedText(MetadataDocument.Pages, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, typeface, fontSize, vFontBrush, null, TextFormattingMode.Display);
      // Right-aligned with a 4-unit gap: at ActualWidth 300 and a text width of 40, the text
      // starts at x 256.
      drawingContext.DrawText(formattedPages, new Point(wxWidth - formattedPages.Width - 4, 0));

      // With the second row off, only author and pages are drawn, which matches the single-row
      // Height set in the constructor.
      if (!OneCommander.Properties.Settings.Default.MetaDocumentRow2)
      {
        return;
      }

      double rowHeight = OneCommander.Properties.Settings.Default.ItemFontSize * 96 / 72;

      // Details
      FormattedText formattedDetails = new FormattedText(MetadataDocument.Details, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, typeface, fontSize, vFontBrush, null, TextFormattingMode.Display);
      // The second row starts one rowHeight down, the same value the constructor doubles for the
      // two-row Height.
      drawingContext.DrawText(formattedDetails, new Point(0, rowHeight));

      // Characters
      FormattedText formattedCharacters = new FormattedText(MetadataDocument.Characters, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, typeface, fontSize, vFontBrush, null, TextFormattingMode.Display);
      drawingContext.DrawText(formattedCharacters, new Point(wxWidth - formattedCharacters.Width - 4, rowHeight));
    }
  }
}
