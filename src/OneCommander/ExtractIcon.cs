using System.Drawing;
using Alphaleonis.Win32.Filesystem;
using ShellIcons;

namespace OneCommander
{
    public static class ExtractIcon
    {
        /// <summary>
        /// The shell's icon for the file itself, so an exe or ico file gives its own icon; small
        /// picks the small size, else the large one. Null when the shell has none.
        /// </summary>
        public static Icon GetIcon(string path, bool small)
        {
            return ShellIconHelper.GetFileTypeIconCopy(path, small ? Shell32.FileAttributes.SmallIcon : Shell32.FileAttributes.LargeIcon);
        }
    }
}
