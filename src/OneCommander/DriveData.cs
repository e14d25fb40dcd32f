using System;
using System.IO;

namespace OneCommander
{
    /// <summary>
    /// A drive of the drive list, with its size and free space as display text.
    /// </summary>
    public class DriveData
    {
        public string DriveType { get; set; }

        /// <summary>
        /// The letter alone, e.g. "C".
        /// </summary>
        public string DriveLetter { get; set; }

        public string DriveName { get; set; }

        public string DriveSize { get; set; }

        public string DriveFree { get; set; }

        public string PercentFree { get; set; }

        /// <summary>
        /// Names the drive by the label of the autorun.inf at its root, when there is one.
        /// </summary>
        public bool TryGetAutorunName()
        {
            string label = ReadAutorunLabel(DriveLetter + @":\autorun.inf");
            if (string.IsNullOrWhiteSpace(label))
            {
                return false;
            }
            DriveName = label;
            return true;
        }

        /// <summary>
        /// The value of "label=" in the [autorun] section, section and key in any case, spaces
        /// around either side of "=" ignored; null when the file, the section or the key is
        /// missing or the file cannot be read.
        /// </summary>
        internal static string ReadAutorunLabel(string infPath)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(infPath);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return null;
            }
            bool inAutorun = false;
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.StartsWith("["))
                {
                    inAutorun = line.Equals("[autorun]", StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (inAutorun && eq > 0 && line.Substring(0, eq).Trim().Equals("label", StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(eq + 1).Trim();
                }
            }
            return null;
        }
    }
}
