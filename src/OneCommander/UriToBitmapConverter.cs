/*
 * Turns a bound Image control and a file path into that same Image, filling its Source with a
 * downscaled bitmap some time later. The extension filter and the existence check run
 * synchronously. The file is then opened on the calling thread and handed to a thread-pool item,
 * which only posts the decoding back onto the Image's dispatcher at Render priority. There the
 * bitmap is built from the stream, frozen and assigned, and the stream is closed in a finally
 * block.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using OneCommander.Properties;
using System.Reactive.Linq;
using Microsoft.VisualBasic.Devices;
using Alphaleonis.Win32.Filesystem;

namespace OneCommander
{
    public class UriToBitmapConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Index 1 carries the path and index 0 the Image control, so the binding must supply
            // them in that order.
            if (values[1] == null)
                return null;

            // Lowercasing lets ".JPG" or ".Png" pass, while every other extension yields null.
            var ext = Alphaleonis.Win32.Filesystem.Path.GetExtension(values[1].ToString()).ToLower();
            if (ext != ".jpg" && ext != ".jpeg" && ext != ".png" && ext != ".bmp" && ext != ".gif")
                return null;

            BitmapImage src = null;
            var image = values[0] as Image;
            var fpath = values[1] as string;

            if (!Alphaleonis.Win32.Filesystem.File.Exists(fpath))
                return null;

            // The stream outlives this call, and only the finally block of the dispatched delegate
            // closes it.
            var fileStream = new FileStream(fpath, FileMode.Open, FileAccess.Read);
            ThreadPool.QueueUserWorkItem(delegate
            {
                // Image.Source may only be set on the control's own thread, so the pool thread
                // just queues this delegate onto the Image's dispatcher.
                image.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(delegate
                {
                    try
                    {
                        src = new BitmapImage();
                        src.BeginInit();
                        src.DecodePixelHeight = 90;
                        // OnLoad reads the whole stream during EndInit, which is why closing the
                        // stream in the finally does not blank the bitmap.
                        src.CacheOption = BitmapCacheOption.OnLoad;
                        src.StreamSource = fileStream;
                        src.StreamSource.Seek(0, SeekOrigin.Begin);
                        src.EndInit();
                        src.Freeze();
                        image.Source = src;
                    }
                    catch
                    {
                        image.Source = null;
                    }
                    finally
                    {
                        if (fileStream != null)
                        {
                            fileStream.Close();
                            fileStream.Dispose();
                        }
                    }
                }));
            });


            // The binding receives the control at once, before its Source is set, so the picture
            // appears only after the queued delegate runs.
            return image;
        }

        public object[] ConvertBack(object value, System.Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
