/*
 * Shows a thumbnail of the file at fullpath once the control loads, but only when its extension
 * matches a readable ImageMagick format. A bitmap already held in MainWindow.ThumbColl under the
 * same path is shown at once. Otherwise a background task decodes and shrinks the file with
 * ImageMagick and turns it into a frozen WPF BitmapSource through a GDI bitmap. It then posts that
 * bitmap to the UI thread and stores it in the cache. A file that fails to decode hides the
 * control instead.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Interop;



using System.IO;
using ImageMagick;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace OneCommander
{

    public class cThumbnail : Image
    {
        public static readonly DependencyProperty fullpathProperty = DependencyProperty.Register(
            "fullpath", typeof(String), typeof(cThumbnail), new PropertyMetadata(fullpathChanged)
            );




        /// <summary>
        /// Releases the HBITMAP that GetHbitmap creates in loadBitmap, which the garbage collector
        /// does not free.
        /// </summary>
        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);


        public cThumbnail()
        {          
            Loaded += cThumbnail_Loaded;
            Unloaded += cThumbnail_Unloaded;            
        }

        /// <summary>
        /// Detaching both handlers means that if the control loads again later, it no longer looks
        /// up or decodes a thumbnail.
        /// </summary>
        void cThumbnail_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Loaded -= cThumbnail_Loaded;
            Unloaded -= cThumbnail_Unloaded;
    
        }


        /// <summary>
        /// This is a substring match on format names, so "jpg" is accepted if any readable format's
        /// name contains "jpg", ignoring case.
        /// </summary>
        private static bool IsSupportedFormat(String format)
        {
            format = format.ToLowerInvariant();
            return MagickNET.SupportedFormats.Any(x => x.Format.ToString().ToLowerInvariant().Contains(format) && x.SupportsReading);
        }


        private void cThumbnail_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {

            String extension = Alphaleonis.Win32.Filesystem.Path.GetExtension(fullpath);
            // GetExtension returns "" for no extension or "." for a bare dot, and both are skipped
            // before the dot is stripped.
            if (extension.Length < 2)
                return;
            extension = extension.Substring(1);

            if (!IsSupportedFormat(extension)) return;

            ImageSource imgSource = null;

 
            if (MainWindow.ThumbColl.ContainsKey(fullpath)) 
            {
                imgSource = MainWindow.ThumbColl[fullpath];
                this.Source = imgSource;
                return;

            }



            // Copying to a local lets the worker task use the path, since a dependency property
            // can only be read on the control's own thread.
            String mypath = fullpath;


            Task.Factory.StartNew(() =>
            {
                try
                {
                    using (var image = new MagickImage(mypath))
                    {
                        // Shrinks the image to fit the given bounds, then re-encodes it as BMP so
                        // System.Drawing can read it from a memory stream.
                        image.Thumbnail(800, 90);
                        imgSource = loadBitmap(new System.Drawing.Bitmap(new MemoryStream(image.ToByteArray(MagickFormat.Bmp))));
                    }

                }
                catch
                {

                    // On a decode failure the control is hidden; imgSource stays null, so nothing
                    // is shown or cached.
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        this.Visibility = Visibility.Hidden;
                    }), DispatcherPriority.Background);
                    
                }


                if (imgSource != null)
                {                 
                    // Source must be set on the UI thread; the bitmap can cross threads because
                    // loadBitmap froze it.
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        this.Source = imgSource;                           
                    }), DispatcherPriority.Background);

                MainWindow.ThumbColl[mypath] = imgSource;

                }

            }).ContinueWith((o) =>
            {
  });

        }



        private static void fullpathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }



        public static BitmapSource loadBitmap(System.Drawing.Bitmap source)
        {

            // Each call creates a new GDI bitmap, which the finally block deletes even if the
            // conversion throws.
            IntPtr ip = source.GetHbitmap();
            BitmapSource bs = null;
            try
            {
                bs = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ip, IntPtr.Zero, Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(ip);
            }

            // Freezing makes the BitmapSource read-only, so a worker thread can build it and the
            // UI thread can show it.
            if (bs.CanFreeze)
                bs.Freeze();

            return bs;
        
            
        }



        public String fullpath
        {
            get { return (String)GetValue(fullpathProperty); }
            set { SetValue(fullpathProperty, value); }
        }

    }
}
