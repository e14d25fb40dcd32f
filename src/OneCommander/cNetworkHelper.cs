/*
 * Turns a path on a mapped drive into its network form. GetUNCPath asks the Win32
 * WNetGetConnection API for the remote name behind the drive letter and joins that name with the
 * rest of the path. For any other path, or on any error, it returns the input unchanged.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace OneCommander
{
    public static class cNetworkHelper
    {
        public static string GetUNCPath(string originalPath)
        {
            StringBuilder sb = new StringBuilder(512);
            int size = sb.Capacity;
            try
            {
                // look for the {LETTER}: combination ...
                if (originalPath.Length > 2 && originalPath[1] == ':')
                {
                    // don't use char.IsLetter here - as that can be misleading
                    // the only valid drive letters are a-z && A-Z.
                    char c = originalPath[0];
                    // Paths must be longer than two characters, so a bare drive such as Z: is
                    // returned unchanged.
                    if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'))
                    {
                        // Only the letter and colon are passed, and size starts at the buffer's
                        // capacity of 512 characters.
                        int error = cNetworkHelper.WNetGetConnection(originalPath.Substring(0, 2),
                            sb, ref size);
                        if (error == 0)
                        {
                            DirectoryInfo dir = new DirectoryInfo(originalPath);

                            // Strips the root from the full path. For example, if Z: maps to
                            // \\srv\share, Z:\docs\a.txt yields docs\a.txt, which combines to
                            // \\srv\share\docs\a.txt.
                            string path = Path.GetFullPath(originalPath).Substring(Path.GetPathRoot(originalPath).Length);
                            return Path.Combine(sb.ToString().TrimEnd(), path);
                        }
                    }
                }
            }
            catch
            {
            }
            // Reached for paths without a drive letter, for nonzero API results, and after any
            // exception swallowed above.
            return originalPath;
        }

        [DllImport("mpr.dll", EntryPoint = "WNetGetConnection", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int WNetGetConnection(
            [MarshalAs(UnmanagedType.LPTStr)] string localName,
            [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
            ref int length);
    }
}
