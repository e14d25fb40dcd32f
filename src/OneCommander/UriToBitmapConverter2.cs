/*
 * Holds the WPF value converters behind a file browser's item display: image thumbnails, date and
 * size text, column and popup widths, shortened folder labels, to-do text, visibility, folder
 * counts and a subfolder flag. Each converter is stateless and maps one bound value to one display
 * value, and most ConvertBack methods throw. Both ShortFolderConverter and TextToWidthConverter
 * measure text with FormattedText in Segoe UI. Several converters catch every exception and return
 * a fallback (null, "undone" or 200) instead of letting the binding fail.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Linq;
using System.Windows.Media.Animation;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Windows;
using OneCommander.Properties;
using System.Windows.Shell;
using Microsoft.Win32;
using System.Windows.Interop;
using TagLib;
using Alphaleonis.Win32.Filesystem;
using System.Management;

namespace OneCommander
{
    /// <summary>
    /// A synchronous counterpart to UriToBitmapConverter: the caller blocks while the file is
    /// opened and decoded.
    /// </summary>
    public class UriToBitmapConverter2 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            var ext = Alphaleonis.Win32.Filesystem.Path.GetExtension(value.ToString()).ToLower();
            if (ext != ".jpg" && ext != ".jpeg" && ext != ".png" && ext != ".bmp" && ext != ".gif")
                return null;

            System.IO.FileStream fs = null;
            try
            {
                fs = new System.IO.FileStream(value.ToString(), System.IO.FileMode.Open, System.IO.FileAccess.Read);
                // Reading the frame first lets a file that carries an embedded thumbnail return
                // that small image and skip the full decode.
                var thumb = BitmapFrame.Create(fs);
                if (thumb.Thumbnail != null)
                {
                    fs.Close();
                    return thumb.Thumbnail;
                }

                var image = new BitmapImage();

                try
                {
                    image.BeginInit();
                    // Only the height is fixed, so the decoder scales the width to keep the aspect
                    // ratio.
                    image.DecodePixelHeight = 90;
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = fs;
                    // BitmapFrame.Create has already read from the stream, so it must be rewound
                    // before the second decode.
                    image.StreamSource.Seek(0, System.IO.SeekOrigin.Begin);
                    image.EndInit();
                    image.Freeze();
                    return image;
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                        fs.Dispose();
                    }
                }
            }
            catch
            {
                // A file that cannot be decoded fails before the inner finally, so it is closed here.
                fs?.Dispose();
                // Any failure, from opening the file to decoding it, shows no image rather than
                // raising an exception into the binding.
                return null;
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }

    [ValueConversion(typeof(DateTime), typeof(String))]
    public class DateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime date = (DateTime)value;
            // Formatting uses the thread's current culture, not the culture argument, and a
            // non-DateTime value makes the cast throw.
            return date.ToLongDateString() + " " + date.ToShortTimeString();
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string strValue = value as string;
            DateTime resultDateTime;
            if (DateTime.TryParse(strValue, out resultDateTime))
            {
                return resultDateTime;
            }

            // UnsetValue tells the binding that there is no value to write back when the text does
            // not parse.
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }

    [ValueConversion(typeof(DateTime), typeof(String))]
    public class DateConverterAbstract : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Formatting.AncestorFinder.RelativeDate((DateTime)value);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }

    [ValueConversion(typeof(double), typeof(String))]
    public class FileSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double size = (double)value;
            // In the custom format " MB" is literal text, so 12.345 becomes "12.3 MB".
            return size.ToString("0.0 MB");
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }

    [ValueConversion(typeof(double), typeof(GridLength))]
    public class ViewWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double width = (double)value;
            // The 38 units taken off first are not shared among the columns.
            width -= 38; //subtract extra space

            var dif = width / 250;
            var dif2 = Math.Floor(dif);
            // The code counts how many 250-wide columns fit, floors that count, splits the width
            // evenly and leaves 5 for spacing. For example, 838 becomes 800, then 3.2, floored to
            // 3, which gives 800/3 - 5 ≈ 261.7. An input above 38 but below 288 floors the count
            // to 0, and the division then yields infinity.
            return (width / dif2) - 5;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }

    [ValueConversion(typeof(string), typeof(string))]
    public class PathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var directory = (string)value;

                var dirtext = "";
                // Removing empty entries drops the piece that follows a trailing separator, so
                // "C:\a\" splits into ["C:", "a"] and stays unchanged.
                var directoryParts = directory.Split(new char[] { System.IO.Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

                if (directoryParts.Length < 3)
                    return directory;

                dirtext = directoryParts[0];

                for (int i = 0; i < (directoryParts).Count() - 1; i++)
                {
                    // One "› " is written for every part but the last, and the middle names
                    // themselves are dropped: C:\Users\me\Docs becomes "C:› › › Docs".
                    dirtext += "› ";
                }

                dirtext += (directoryParts)[(directoryParts).Count() - 1];
                return dirtext;
            }
            catch
            {
                // A null value makes Split throw, so it ends here as null, as does a non-string
                // value that fails the cast.
                return null;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }

    [ValueConversion(typeof(string), typeof(string))]
    public class ShortFolderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The label width budget, in device-independent units, against which each
                // candidate is measured.
                var width = 188;
                var path = (string)value;

                // Each stage shortens more than the last, and the first candidate that fits is
                // returned.
                if (CanStringFit(path, width))
                    return path;

                var txt2 = ShortenName(path, 5);

                if (CanStringFit(txt2, width))
                    return txt2;

                // The first pattern keeps the first letter of each folder name that follows a
                // separator and ends in a backslash, replacing the rest. The second replaces a
                // leading name that has no separator before it. "C:\Users\me\file.txt" becomes
                // "C:\U›\m›\file.txt" and then "›\U›\m›\file.txt".
                var txt = Regex.Replace(path, @"(?<=[\\/][^,.\\/\s]+[.]?)[^.\\/]+[.]?(?=\\)", @"›");
                txt = Regex.Replace(txt, @"(?<![\\/])[^,.\\/\s]+[.]*(?=\\)", @"›");

                var txt3 = ShortenName(txt, 5);
                if (CanStringFit(txt3, width))
                    return txt3;

                txt3 = ShortenName(txt, 4);
                if (CanStringFit(txt3, width))
                    return txt3;

                // If nothing has fit so far, this last stage also shortens the first piece and is
                // returned without measuring.
                txt3 = ShortenName(txt, 4, true);

                return txt3;
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Splits the path after each separator and cuts any piece longer than maxchar to three
        /// characters plus "›", or four when it starts with a dot. "C:\Program Files\Data" with
        /// maxchar 5 gives "C:\", "Pro›" and "Data", which after the backslashes are stripped reads
        /// "C:Pro›Data".
        /// </summary>
        public string ShortenName(string mypath, int maxchar = 5, bool shortenFirstWord = false)
        {
            var str3 = "";
            // The lookbehind keeps each separator at the end of its piece, so every piece but the
            // last ends in "\".
            var pathArray = Regex.Split(mypath, @"(?<=[\\/])");

            int from;
            if (shortenFirstWord && pathArray.Length > 1)
            {
                from = 0;
                str3 = "";
            }
            else
            {
                from = 1;
                // By default the first piece, usually the drive, is copied unchanged.
                str3 = pathArray[0] ?? "";
            }

            for (int j = from; j < pathArray.Count(); j++)
            {
                // Because pieces keep their trailing backslash, only a final piece made entirely
                // of digits, or an empty one, is kept whole by this test.
                if (IsAllDigits(pathArray[j]))
                {
                    str3 += pathArray[j];
                    continue;
                }
                else if (pathArray[j].Length > maxchar && !IsAllDigits(pathArray[j]))
                {
                    if (pathArray[j].Substring(0, 1) == ".")
                    { str3 += pathArray[j].Substring(0, 4); }
                    else
                    { str3 += pathArray[j].Substring(0, 3); }

                    str3 += "›";
                }
                else
                {
                    str3 += pathArray[j];
                }
            }

            str3 = str3.Replace(@"\", "");
            return str3;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

        public bool CanStringFit(String str, double w)
        {
            var fontsize = OneCommander.Properties.Settings.Default.ItemFontSize;
            // Measures the text at the user's item font size in Segoe UI, so the result changes
            // when that setting changes.
            var formattedString = new FormattedText(str, CultureInfo.GetCultureInfo("en-us"), System.Windows.FlowDirection.LeftToRight, new Typeface("Segoe UI"), fontsize, System.Windows.Media.Brushes.Black);
            if (formattedString.Width > w)
                return false;

            return true;
        }

        private bool IsAllDigits(string text)
        {
            foreach (var c in text)
            {
                // This checks only ASCII digits, and an empty string counts as all digits.
                if (c < '0' || c > '9')
                    return false;
            }
            return true;
        }

    }

    [ValueConversion(typeof(DateTime), typeof(String))]
    public class dateColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Formatting.AncestorFinder.GetColor((DateTime)value);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }

    [ValueConversion(typeof(String), typeof(string))]
    public class ToDoReader : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {

                // When the path exists, its contents are shown, or its file name if the file is
                // empty.
                var path = (string)value;
                if (Alphaleonis.Win32.Filesystem.File.Exists(path))
                {
                    using (StreamReader reader = new StreamReader(path))
                    {
                        string text = reader.ReadToEnd();
                        if (text != "")
                        {
                            return text;
                        }
                        else
                        {
                            return Alphaleonis.Win32.Filesystem.Path.GetFileName(path);
                        }
                    }
                }
                else
                {
                    string ext = Alphaleonis.Win32.Filesystem.Path.GetExtension(path);
                    string state;
                    // If the file is missing, the converter looks for the other state's extension:
                    // "task.txt" or "task.txttt" looks for "task.txtt", while "task.txtt" looks
                    // for "task.txttt". The comparison is case-sensitive.
                    if (ext == ".txtt")
                    {
                        state = Alphaleonis.Win32.Filesystem.Path.ChangeExtension(path, ".txttt");
                    }
                    else
                    {
                        state = Alphaleonis.Win32.Filesystem.Path.ChangeExtension(path, ".txtt");
                    }

                    if (Alphaleonis.Win32.Filesystem.File.Exists(state))
                    {
                        using (StreamReader reader = new StreamReader(state))
                        {
                            string text = reader.ReadToEnd();
                            if (text != "")
                            {
                                return text;
                            }
                            else
                            {
                                return Alphaleonis.Win32.Filesystem.Path.GetFileName(state);
                            }
                        }
                    }
                    else
                    {
                        // Neither file exists, so the fixed marker string is returned, the same
                        // one a read error produces below.
                        return "undone";
                    }
                }
            }
            catch
            {
                return "undone";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }

    [ValueConversion(typeof(String), typeof(double))]
    public class TextToWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {

                var fontsize = 15.0;
                var formattedString = new FormattedText((string)value, CultureInfo.GetCultureInfo("en-us"), System.Windows.FlowDirection.LeftToRight, new Typeface("Segoe UI"), fontsize, System.Windows.Media.Brushes.Black);
                // The text is measured at a fixed 15-unit font, independent of the item font
                // setting.
                var result = formattedString.Width;

                // Short text gets its own width plus 10 (250 gives 260). Longer text takes a
                // quarter of its width, limited to 200 (500 gives 200) and 300 (1500 gives 300).
                // Between 800 and 1200 the third is returned instead, so 1000 gives about 333.3.
                if (result < 300)
                    return result + 10;

                if (result / 4 > 300)
                    return 300;

                if (result / 4 < 200)
                    return 200;

                return result / 3;
            }
            catch
            {
                return 200;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();

        }
    }

    [ValueConversion(typeof(Boolean), typeof(Visibility))]
    public class BoolToVisRev : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The inverse of the usual mapping: true hides the element without reserving layout
            // space.
            if ((bool)value)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Visibility.Visible;
        }
    }

    [ValueConversion(typeof(int), typeof(String))]
    public class FoldersTotal : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var folCount = (int)value;
            if (folCount <= 0)
            {
                return "";
            }
            // Zero or negative gives empty text, otherwise two is subtracted: 5 gives "3" and 1
            // gives "-1".
            return (folCount - 2).ToString();
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }

    [ValueConversion(typeof(string), typeof(string))]
    public class HasSubfoldersConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Drive types other than fixed or removable skip enumeration and keep this default of
            // true.
            var hassubfile = true;
            var val2 = value.ToString();

            if (val2 == "")
            {
                return false;
            }

            var uncpath = Alphaleonis.Win32.Filesystem.Path.GetPathRoot(val2);

            // A root starting with a backslash is reported as having subfolders without touching
            // the network.
            if (isUNCPath(uncpath))
            {
                return true;
            }

            var d = new Alphaleonis.Win32.Filesystem.DriveInfo(uncpath);
            if (d.DriveType == System.IO.DriveType.Fixed || d.DriveType == System.IO.DriveType.Removable)
            {
                hassubfile = HasSubfolders(val2);
            }

            if (hassubfile)
                return true;

            return false;
        }

        private static bool HasSubfolders(string path)
        {
            try
            {
                var subfolders = Alphaleonis.Win32.Filesystem.Directory.EnumerateDirectories(path);
                // Any() stops after the first entry, so only one directory is read, and an
                // enumeration error counts as having none.
                return (subfolders != null) && (subfolders.Any());
            }
            catch
            {
                return false;
            }
        }

        public bool isUNCPath(string mypath)
        {
            // A root starting with a backslash is treated as a UNC share, as in "\\server\share".
            if (mypath.Substring(0, 1) == @"\")
            {
                return true;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
