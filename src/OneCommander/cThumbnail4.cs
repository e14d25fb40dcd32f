/*
 * Shows a cRichThumbnail's image as the background of a fixed 96 by 96 grid placed on a Canvas.
 * Setting RichThumbnail builds a frozen ImageBrush, using the same width-based stretch choice as
 * cThumbnail3, and hands it to ChangeImage. ChangeImage reuses the single RoundRect grid created
 * in the constructor.
 */
using OneCommander.Properties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.VisualBasic;

namespace OneCommander
{
    public class cThumbnail4 : Canvas
    {
        Grid RoundRect;

        /// <summary>
        /// Nothing changes when RichThumbnail or its Thumbnail is null, so the previous image
        /// stays. An image exactly 96 units wide is drawn unscaled and top-aligned, and other
        /// widths are scaled to fill and cropped.
        /// </summary>
        public static readonly DependencyProperty RichThumbnailProperty = DependencyProperty.Register("RichThumbnail", typeof(cRichThumbnail), typeof(cThumbnail4), new PropertyMetadata(async (obj, e) =>
        {
            var cT = obj as cThumbnail4;

            if (cT.RichThumbnail != null)
            {
                ImageBrush ib = new ImageBrush();
                var imgSource = cT.RichThumbnail.Thumbnail;

                if (imgSource != null)
                {
                    imgSource.Freeze();

                    if (imgSource.Width == 96)
                    {
                        ib.AlignmentY = AlignmentY.Top;
                        ib.Stretch = Stretch.None;
                        RenderOptions.SetBitmapScalingMode(cT, BitmapScalingMode.NearestNeighbor);
                        RenderOptions.SetEdgeMode(ib, EdgeMode.Aliased);
                        cT.SnapsToDevicePixels = true;
                    }
                    else
                    {
                        ib.Stretch = Stretch.UniformToFill;
                        RenderOptions.SetBitmapScalingMode(cT, BitmapScalingMode.LowQuality);
                        RenderOptions.SetEdgeMode(ib, EdgeMode.Aliased);
                        cT.SnapsToDevicePixels = true;
                    }

                    ib.ImageSource = imgSource;
                    // The brush is frozen only after it is fully set up, which makes it read-only;
                    // each change builds a new brush instead of editing the old one.
                    ib.Freeze();

                    cT.ChangeImage(ib);

                    cT.AddMouseOverTrigger();
                }
            }
        }));

        public cRichThumbnail RichThumbnail
        {
            get { return (cRichThumbnail)GetValue(RichThumbnailProperty); }
            set { SetValue(RichThumbnailProperty, value); }
        }

        public cThumbnail4()
        {
            RoundRect = new Grid();
        }

        public void AddMouseOverTrigger()
        {
        }

        /// <summary>
        /// RoundRect is added to Children on the first call only; later calls redraw it with the
        /// new image.
        /// </summary>
        public void ChangeImage(ImageBrush ib)
        {
            RoundRect.Background = ib;
            // The size stays fixed whatever the image is; the brush's stretch settings decide how
            // the image fits, and the 2-unit margin insets the grid within the Canvas.
            RoundRect.Width = 96;
            RoundRect.Height = 96;
            RoundRect.Margin = new Thickness(2);

            if (!this.Children.Contains(RoundRect))
                this.Children.Add(RoundRect);
        }
    }
}
