using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ImageMagick;

namespace Thumbnails
{
    /// <summary>
    /// Renders a file's picture at a given width, the height following its aspect ratio.
    /// </summary>
    public class ThumbnailRenderer
    {
        /// <summary>
        /// WPF's decoders (the Windows imaging codecs) are tried first; formats they do not read
        /// go to Magick.NET. The image is size wide in device-independent units whatever DPI the
        /// file gives, and frozen. Null when neither reads the file.
        /// </summary>
        public ImageSource GetThumbnail(string path, int size)
        {
            try
            {
                var image = new BitmapImage();
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.DecodePixelWidth = size;
                    image.StreamSource = stream;
                    image.EndInit();
                }
                return At96Dpi(image);
            }
            catch (Exception e) when (e is NotSupportedException || e is FileFormatException)
            {
                return RenderWithMagick(path, size);
            }
        }

        private static ImageSource RenderWithMagick(string path, int size)
        {
            IMagickFormatInfo format = MagickFormatInfo.Create(path);
            if (format == null || !format.SupportsReading)
            {
                return null;
            }
            try
            {
                using (var image = new MagickImage(path))
                {
                    image.Thumbnail((uint)size, 0);
                    byte[] pixels = image.GetPixels().ToByteArray(PixelMapping.BGRA);
                    int width = (int)image.Width;
                    var bitmap = BitmapSource.Create(width, (int)image.Height, 96, 96, PixelFormats.Bgra32, null, pixels, width * 4);
                    bitmap.Freeze();
                    return bitmap;
                }
            }
            catch (MagickException)
            {
                return null;
            }
        }

        private static BitmapSource At96Dpi(BitmapSource image)
        {
            BitmapSource result = image;
            if (image.DpiX != 96 || image.DpiY != 96)
            {
                int stride = (image.PixelWidth * image.Format.BitsPerPixel + 7) / 8;
                var pixels = new byte[stride * image.PixelHeight];
                image.CopyPixels(pixels, stride, 0);
                result = BitmapSource.Create(image.PixelWidth, image.PixelHeight, 96, 96, image.Format, image.Palette, pixels, stride);
            }
            result.Freeze();
            return result;
        }
    }
}
