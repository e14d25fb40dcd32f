/*
 * Turns WPF visuals into image sources and draws a small icon. RenderVisualToImage paints the
 * visual through a VisualBrush into a DrawingImage that scales without pixelation. It can instead
 * lay that drawing out in an Image control and rasterize it to a 96-DPI bitmap. CreateWarningIcon
 * draws a 10x10 folder-tab outline filled with an application resource brush and wraps the bitmap
 * in an Image.
 */
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Globalization;

namespace ImageRendering
{
	internal class ImageHelper
	{
		public static ImageSource RenderVisualToImage(Visual visual, double width, double height, bool output2BitmapSource = false)
		{
			// One brush both fills the rectangle and strokes it with a zero-width pen, so the
			// result is the visual stretched over width by height.
			var vb = new VisualBrush(visual);

			var imageSource = new DrawingImage
			{
				Drawing = new GeometryDrawing(
					vb,
					new Pen(vb, 0),
					new RectangleGeometry(new Rect(0, 0, width, height)))
			};

			if (!output2BitmapSource)
				return imageSource;

			// An Image that has never been measured and arranged has no size to render, so layout
			// is forced here before the bitmap is drawn.
			var image = new Image();
			image.Source = imageSource;
			image.Measure(new Size(width, height));
			image.Arrange(new Rect(0, 0, width, height));

			// The sizes are cut to whole pixels, so a width of 100.7 gives a 100-pixel-wide
			// bitmap.
			var imgsrc = new RenderTargetBitmap((int)width, (int)height, 96, 96, PixelFormats.Pbgra32);
			imgsrc.Render(image);
			return imgsrc;
		}
		public static ImageSource RenderElementToImage(FrameworkElement element, bool outputToBitmapSource)
		{
			// ActualWidth and ActualHeight come from the last layout pass, so the element should
			// already have been laid out.
			return RenderVisualToImage(element, element.ActualWidth, element.ActualHeight, outputToBitmapSource);
		}


		public static Image CreateWarningIcon()
		{
			var DrawingBoxImage = new Image();

			var text = new FormattedText(
				"D",
				new CultureInfo("en-us"),
				FlowDirection.LeftToRight,
				new Typeface(new FontFamily(), FontStyles.Normal, FontWeights.Normal, default(FontStretch)),
				5.0,
				new SolidColorBrush(Colors.Red));

			DrawingVisual drawingVisual = new DrawingVisual();
			DrawingContext drawingContext = drawingVisual.RenderOpen();

			StreamGeometry geometry = new StreamGeometry();
			using (StreamGeometryContext context = geometry.Open())
			{
				// The figure starts at the origin and is filled and closed; the points trace a tab
				// along the top edge to x 5, drop to y 2 by x 6, then run round the body of the
				// shape.
				context.BeginFigure(new Point(0, 0), true, true);
				var pl = new PointCollection
				{
					new Point(5, 0),
					new Point(6, 2),
					new Point(10, 2),
					new Point(10, 10),
					new Point(0, 10),
					new Point(0, 0)
				};

				context.PolyLineTo(pl, true, true);
			}

			// FindResource throws if the key is not found in the application's resources.
			var bg = (Brush)System.Windows.Application.Current.FindResource("OCFirejbirdBody");
			drawingContext.DrawGeometry(bg, new Pen(Brushes.White, 2), geometry);

			// The context must be closed before Render, or the visual has no committed content to
			// draw.
			drawingContext.Close();

			var image = new RenderTargetBitmap(10, 10, 96, 96, PixelFormats.Pbgra32);
			image.Render(drawingVisual);
			DrawingBoxImage.Source = image;

			return DrawingBoxImage;
		}
	}
}
