/*
 * Displays tImageSource as the grid's background brush and animates the grid's height to suit the
 * image's proportions at a fixed width of 96. All of the work happens in the property-changed
 * callback each time tImageSource is set, and a null source leaves the grid as it was. Images
 * exactly 96 wide are drawn at their own size; all others fill the grid, with any overflow
 * cropped.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;



using ImageMagick;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace OneCommander
{
    public class cThumbnail2 : Grid
    {
        public static readonly DependencyProperty tImageSourceProperty = DependencyProperty.Register(
            "tImageSource", typeof(ImageSource), typeof(cThumbnail2), new PropertyMetadata(tImageSourceChanged)
            );




        public cThumbnail2()
        {
        
        }

        void cThumbnail2_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }




        public ImageSource tImageSource
        {
            get { return (ImageSource)GetValue(tImageSourceProperty); }
            set { SetValue(tImageSourceProperty, value); }
        }




        private static void tImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            cThumbnail2 cE = d as cThumbnail2;
            ImageBrush image1 = new ImageBrush();

            ImageSource imageSource = cE.tImageSource;

            if (imageSource == null) return;
            imageSource.Freeze();

            // Stretch.None draws the image unscaled, while UniformToFill scales it to cover the
            // grid. Both branches use nearest-neighbour scaling and aliased edges.
            if (imageSource.Width == 96d)
            {
                image1.Stretch = Stretch.None;

                RenderOptions.SetBitmapScalingMode(cE, BitmapScalingMode.NearestNeighbor);
                RenderOptions.SetEdgeMode(cE, EdgeMode.Aliased);
                cE.SnapsToDevicePixels = true;              
            }
            else
            {
                image1.Stretch = Stretch.UniformToFill;

                RenderOptions.SetBitmapScalingMode(cE, BitmapScalingMode.NearestNeighbor);
                RenderOptions.SetEdgeMode(cE, EdgeMode.Aliased);
                cE.SnapsToDevicePixels = true;

            }

            image1.ImageSource = imageSource;

            if (cE.tImageSource != null)
            {
                double imageWidth = cE.tImageSource.Width;
                double imageHeight = cE.tImageSource.Height;

                cE.Background = image1;
                cE.Width = 96;

                // Keeps the aspect ratio at a width of 96: a 200 by 300 image gives 300*96/200 =
                // 144.
                double destinyheight = (imageHeight * 96) / (imageWidth);

                // Taller results are capped: a 100 by 400 image gives 384, which becomes 260.
                if (destinyheight > 260)
                    destinyheight = 260d;

                double smallHeight = 15;

                // Each new source restarts the height animation from 15, reaching the target
                // height in 100 ms.
                DoubleAnimation anim1 = new DoubleAnimation(smallHeight, destinyheight, TimeSpan.FromMilliseconds(100));

                cE.BeginAnimation(HeightProperty, anim1);
                       
            }

        }

    }
}
