/*
 * Turns a path string into its shell icon for one-way WPF binding, returning null for blank paths,
 * UNC paths or when no icon loads; converting back always throws.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;
using Cryptography.Utilities;
using ShellIcons;

namespace OneCommander
{
    public class DriveToIconConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value passes this cast and is caught by the blank check below, but a
            // non-string value throws an invalid cast.
            String p = (String)value;
            if (string.IsNullOrWhiteSpace(p))
            {
                return null;
            }
            if (Alphaleonis.Win32.Filesystem.Path.IsUncPath(p))
            {
                return null;
            }
            ImageSource img = ShellIconHelper.LoadFileIcon(p);
            if (img != null)
            {
                return img;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.Exception(CryptoHelper.LookupString( 7818));
        }
    }
}
