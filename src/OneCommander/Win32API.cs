/*
 * Wraps the shell's FindExecutable call to look up the program a file opens with, returning that
 * program's path or a formatted error text.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Cryptography.Utilities;

namespace OneCommander
{
    public class Win32API
    {

        [DllImport("shell32.dll", EntryPoint = "FindExecutable")]
        public static extern IntPtr FindExecutableA(string lpFile, string lpDirectory, StringBuilder lpResult);

        public static string FindExecutable(string pv_strFilename)
        {
            StringBuilder lv_strResult = new StringBuilder(1024); // BUFFER FOR RESULTING EXE
            long lv_lngResult = 0;  // RESULT FROM API 

            lv_lngResult = FindExecutableA(pv_strFilename, string.Empty, lv_strResult).ToInt64();

            // Results of 32 or more count as success; a result of 2, say, instead yields the
            // looked-up format string filled with 2.
            if (lv_lngResult >= 32)
            {
                return lv_strResult.ToString();
            }
            else
            {
                return string.Format(CryptoHelper.LookupString( 40214), lv_lngResult);
            }
        }
    }
}
