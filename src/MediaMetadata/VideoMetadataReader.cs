/*
 * Reads a video file's properties through shell property columns and turns them into display
 * strings. ReadMetadata opens a ShellBrowser on the path, reads six columns, disposes the browser,
 * then reformats each value. A failed shell read gives null instead of a partial result.
 * IsVideoExtension checks a fixed table built once by the static constructor.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Cryptography.Utilities;

namespace MediaMetadata
{
    internal static class VideoMetadataReader
    {
        private static string[] videoextensions;

        /// <summary>
        /// Runs once before the class is first used, so the table is always filled before any
        /// IsVideoExtension call.
        /// </summary>
        static VideoMetadataReader()
        {
            // Video extensions that may contain metadata
            videoextensions = new string[] { CryptoHelper.LookupString(11208), CryptoHelper.LookupString(11218), CryptoHelper.LookupString(11228), CryptoHelper.LookupString(11238), CryptoHelper.LookupString(11248), CryptoHelper.LookupString(11258), CryptoHelper.LookupString(11270), CryptoHelper.LookupString(11280) };
        }


        public static bool IsVideoExtension(string extension)
        {
            // Array.IndexOf uses default string equality, so the match is exact and
            // case-sensitive; callers must pass the extension in the same form as the table
            // entries.
            if (Array.IndexOf(videoextensions, extension) > -1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static OneCommander.cMetadataVideo ReadMetadata(string path)
        {
            OneCommander.cMetadataVideo result = new OneCommander.cMetadataVideo();
            // Fields start empty; Resolution keeps this value when no width is reported.
            result.Resolution = "";
            result.Framerate = "";
            result.FourCC = "";
            result.Bitrate = "";
            result.Length = "";

            try
            {
                using (Jam.Shell.ShellBrowser browser = new Jam.Shell.ShellBrowser(path))
                {
                    // Width and height are property IDs 3 and 4 of one property set; bitrate,
                    // codec and frame rate below use IDs 43, 44 and 6 of the same set.
                    string width = browser.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid(CryptoHelper.LookupString(9810)), 3), false);
                    string height = browser.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid(CryptoHelper.LookupString(9810)), 4), false);

                    // Only width is tested, so a blank height still yields a resolution ending in
                    // the separator.
                    if (!string.IsNullOrWhiteSpace(width))
                    {
                        result.Resolution = width + CryptoHelper.LookupString(9982) + height;
                    }
                    result.Bitrate = browser.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid(CryptoHelper.LookupString(9810)), 43), false);
                    result.FourCC = browser.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid(CryptoHelper.LookupString(9810)), 44), false);
                    result.Framerate = browser.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid(CryptoHelper.LookupString(9810)), 6), false);
                    result.Length = browser.GetColumnText(Jam.Shell.SHCOLUMNID.ShellColumnAudioLength, false);
                }

            }
            catch
            {
                // Any failure while opening the file or reading columns returns null, so callers
                // must check for it.
                return null;
            }

            // Process Length
            TimeSpan val;
            if (TimeSpan.TryParse(result.Length, out val))
            {
                // Lengths under an hour get a shorter format; longer or unparsable lengths keep
                // the shell's text.
                if (val.Hours == 0)
                {
                    result.Length = val.ToString(CryptoHelper.LookupString(11118));
                }
            }

            // Process framerate
            if (result.Framerate.Length > 0)
            {
                // Keeps only the first space-separated token of the shell text, then appends a
                // fixed suffix.
                result.Framerate = result.Framerate.Split(' ').First() + CryptoHelper.LookupString(11142);
            }

            // Process fourCC
            if (!string.IsNullOrWhiteSpace(result.FourCC))
            {
                if (result.FourCC == CryptoHelper.LookupString(11154))
                {
                    result.FourCC = CryptoHelper.LookupString(11162);
                }
                else
                {
                    // The column holds the codec code as decimal text, parsed as an unsigned
                    // 32-bit number.
                    result.FourCC = FourCCToString(Convert.ToUInt32(result.FourCC));
                }
            }

            // Process Bitrate
            if (!string.IsNullOrWhiteSpace(result.Bitrate))
            {
                string bitrate = Regex.Replace(result.Bitrate, CryptoHelper.LookupString(11172), "");
                int intval = 0;
                // If parsing fails, intval stays 0, so the check below leaves the original text.
                int.TryParse(bitrate, out intval);
                if (intval > 1000)
                {
                    // Example: 4500 becomes 4.5 before formatting and the suffix; values up to
                    // 1000 stay as read.
                    result.Bitrate = (intval / 1000.0).ToString(CryptoHelper.LookupString(11186)) + CryptoHelper.LookupString(11196);
                }
            }
            return result;
        }

        /// <summary>
        /// Takes the low byte first, so 0x44434241 gives "ABCD".
        /// </summary>
        public static string FourCCToString(uint code)
        {
            return new string(new char[] {
                  (char) (code         & 0xFF),
                  (char) ((code >>  8) & 0xFF),
                  (char) ((code >> 16) & 0xFF),
                  (char) ((code >> 24) & 0xFF)
            });
        }
    }
}
