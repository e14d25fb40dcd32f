/*
 * Turns a file path into an icon image for WPF binding, reusing icons cached per extension in
 * MainWindow.IconColl. Executables, libraries, icons and cursors are extracted each time and never
 * cached, because each such file has its own icon. If extraction fails, the exception is swallowed
 * and null is returned. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace OneCommander
{
    public class PathToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string extension = Path.GetExtension(value.ToString());
            ImageSource icon = null;

            if (MainWindow.IconColl.ContainsKey(extension))
            {
                icon = MainWindow.IconColl[extension];
            }
            else
            {
                try
                {
                    System.Drawing.Icon externalIcon = ExtractIcon.GetIcon(value.ToString(), true);
                    icon = externalIcon.ToImageSource();

                    // Caching these by extension would give every file of the type the first
                    // file's icon.
                    if (extension != ".dll" && extension != ".exe" && extension != ".ico" && extension != ".cur")
                        MainWindow.IconColl[extension] = icon;
                }
                catch (Exception) { }
            }

            return icon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
