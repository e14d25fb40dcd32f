using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Alphaleonis.Win32.Filesystem;
using OneCommander.Properties;

namespace Formatting
{
    /// <summary>
    /// Small shared rules: the ancestor lookup in the element tree, path parts and names, the
    /// relative age of a date and its colour, and the checks on names and files.
    /// </summary>
    public static class AncestorFinder
    {
        /// <summary>
        /// The nearest element of type T, starting at the element itself and walking up the visual
        /// tree (the logical tree for content elements such as a Run). Null when there is none or
        /// the start is null.
        /// </summary>
        public static T FindAncestor<T>(this DependencyObject current) where T : class
        {
            while (current != null && !(current is T))
                current = current is Visual || current is Visual3D ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current);
            return current as T;
        }

        /// <summary>
        /// The parts of a path, separators dropped: "C:\Users\x" gives C:, Users, x. A UNC path
        /// starts with a "\" part, so "\\SRV" (a computer) gives \, SRV, and "\\" (the network)
        /// gives \ alone. A blank path gives null.
        /// </summary>
        public static List<string> SplitPath(string path)
        {
            if (IsNullOrBlank(path)) return null;
            var parts = path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (path.StartsWith(@"\\")) parts.Insert(0, @"\");
            return parts;
        }

        /// <summary>
        /// True for a path of one part: a drive root ("C:\" or "C:") or the network root.
        /// </summary>
        public static bool IsRootFolder(string path)
        {
            return SplitPath(path)?.Count == 1;
        }

        /// <summary>
        /// The name shown for a folder: its last part, so a drive root gives "C:". A blank path is
        /// returned as it is.
        /// </summary>
        public static string GetFolderName(string path)
        {
            return SplitPath(path)?.Last() ?? path;
        }

        /// <summary>
        /// Short relative age: minutes ("m") or hours ("u") for today, "yesterday", then days, months
        /// or years. For example, a date 100 days back gives daydiff 101 and 100 / 30.5, so "3m".
        /// </summary>
        public static string RelativeDate(DateTime date)
        {
            TimeSpan span = DateTime.Now - date;
            // Counts inclusively: a date 5 days and some hours back gives span.Days 5, so "6d".
            int daydiff = span.Days + 1;
            var resultstring = "";
            if (DateTime.Today.Date == date.Date)
            {
                if (span.TotalMinutes < 60)
                {
                    // Applies only to today's dates within the last hour. A date in the future
                    // also lands here, with a negative span.
                    resultstring = span.ToString("m\\m");
                }
                else
                {
                    resultstring = span.ToString(@"h\u");
                }
            }
            else if ((DateTime.Today - date.Date) == TimeSpan.FromDays(1))
            {
                resultstring = "yesterday";
            }
            else if (daydiff > 62 && daydiff <= 365)
            {
                // The month count uses span.Days, not daydiff. For example, 63 days back gives 62
                // / 30.5 = 2.03, so "2m".
                resultstring = ((int)(span.Days / 30.5)) + "m";
            }
            else if (daydiff > 365)
            {
                // Integer division: 730 days back gives daydiff 731 and 731 / 365, so "2y".
                resultstring = (daydiff / 365) + "y";
            }
            else
            {
                resultstring = daydiff + "d";
            }

            return resultstring;
        }

        /// <summary>
        /// Returns a colour string chosen by how old the date is: orange for today, fading from green
        /// through cyan to blue over the year, grey past a year, magenta for future dates.
        /// </summary>
        public static string GetColor(DateTime modifyDate)
        {
            byte r = 1;
            byte g = 1;
            byte b = 1;

            var span = (DateTime.Now - modifyDate);
            // Counted like RelativeDate: anything under 24 hours back gives 1.
            var daydiff = span.Days + 1;

            if (daydiff <= 1 && daydiff > 0)
            {

                if (span.Hours <= 24)
                {
                    if (DateTime.Today.Date == modifyDate.Date)
                    {
                        r = 255;
                        var nowtime = DateTime.Now.Hour;
                        var olddate = modifyDate.Hour;
                        // Green falls from 128 toward 1 as the modified hour nears the current
                        // hour. For example, 6 at hour 12 gives 64. At hour 0 the division is 0/0
                        // (NaN), so the cast gives no defined green.
                        g = (byte)(128 - (127 * ((double)olddate / (double)nowtime)));

                        if (span.Hours < 0)
                        {
                            g = 0;
                            b = 255;
                        }

                    }
                    else
                    {
                        r = 255;
                        var nowtime = DateTime.Now.Hour;
                        var olddate = modifyDate.Hour;

                        // Within 24 hours but on the previous calendar day. For example, modified
                        // at 22 and now at 10 gives 127 + 127 * 12/24, so 190.
                        g = (byte)(127 + (127 * (((24 - olddate + DateTime.Now.Hour) / 24.0))));
                    }
                }
            }
            else if (daydiff >= 2 && daydiff <= 7)
            {
                g = 255;
                // Red fades from 255 at 2 days to 0 at 7. For example, 4 days gives 153.
                r = (byte)(255 - (255 * (((double)daydiff - 2.0) / 5.0)));
            }
            else if (daydiff > 7 && daydiff <= 31)
            {
                g = 255;
                // Blue grows from 0 at 8 days to 255 at 31 days.
                b = (byte)(255 * (((double)daydiff - 7.0) / 24.0));

            }
            else if (daydiff > 31 && daydiff <= 365)
            {
                b = 255;
                // Green falls from 255 to 115 across the rest of the year.
                g = (byte)(255 - (140 * (((double)daydiff - 31.0) / 334.0)));

            }
            else if (daydiff > 365)
            {
                r = 127; g = 127; b = 127;
            }
            else if (daydiff < 0)
            {
                r = 255;
                g = 0;
                b = 255;
            }
            // The text Color.FromRgb(r, g, b).ToString() gives: "#FF" and the three bytes in hex.
            return string.Format("#FF{0:X2}{1:X2}{2:X2}", r, g, b);
        }

        public static bool IsNullOrBlank(string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }

        /// <summary>
        /// True when a new folder name holds a character that is not allowed in a file name.
        /// </summary>
        public static bool IsInvalidFolderName(string name)
        {
            return name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0;
        }

        /// <summary>
        /// True when a folder above the path, below its drive root, is hidden. The drive root
        /// itself carries the hidden attribute and is not counted.
        /// </summary>
        public static bool IsHidden(string path)
        {
            for (string dir = Path.GetDirectoryName(path); Path.GetDirectoryName(dir) != null; dir = Path.GetDirectoryName(dir))
            {
                if (File.GetAttributes(dir).HasFlag(System.IO.FileAttributes.Hidden)) return true;
            }
            return false;
        }

        /// <summary>
        /// True when the settings keep the file out of lists: it is hidden and hidden files are not
        /// shown, or it is a system file and system files are not shown.
        /// </summary>
        public static bool IsHiddenFile(string path)
        {
            var attributes = File.GetAttributes(path);
            return (!Settings.Default.ShowHiddenFiles && attributes.HasFlag(System.IO.FileAttributes.Hidden)) ||
                   (!Settings.Default.ShowSystemFiles && attributes.HasFlag(System.IO.FileAttributes.System));
        }

        /// <summary>
        /// The extensions of media that plays in the view, from the comma-separated setting.
        /// </summary>
        public static List<string> GetPlayableExtensions()
        {
            return Settings.Default.PlayMediaExtensions.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(e => e.Trim()).ToList();
        }

        /// <summary>
        /// A device counts as active once the purchase is recorded on it (Settings.Premium).
        /// Nothing here records one, so the check stays in force.
        /// </summary>
        public static bool IsDeviceActive()
        {
            return Settings.Default.Premium;
        }
    }
}
