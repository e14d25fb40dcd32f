/*
 * Fills a two-slot cMetadataOther for items chosen by a kind string, "folder" or "file", rather
 * than by extension, reading the shell property columns for that kind. After setup only Left is
 * written, and OtherMetadataPanel shows it.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Reactive.Linq;
using ImageMagick;
using Jam.Shell;
using Cryptography.Utilities;
using OneCommander;

namespace Readers.OtherMetadata
{
    internal static class OtherMetadataReader
    {
        private static string[] exts = { "folder", "file"}; //Types, not file extensions



        /// <summary>
        /// Exact, case-sensitive match, so "Folder" is rejected.
        /// </summary>
        public static bool IsSupportedOtherKind(string ext)
        {

            if (Array.IndexOf(exts, ext) > -1)
                return true;
            else
                return false;
        }


        public static cMetadataOther ReadOtherMetadata(string path, string type) //Side metadata
        {
            cMetadataOther metadataOther = new cMetadataOther();
            // Both slots start as empty strings, so an unknown type returns an object the panel
            // treats as blank rather than one with null text.
            metadataOther.Left = "";
            metadataOther.Right = "";


            #region Folder
            try
            {
                using (Jam.Shell.ShellBrowser SB = new Jam.Shell.ShellBrowser(path))
                {
                    if (type == "folder")
                    {
                        Guid folderFilesGuid = new Guid("{34636E29-7311-45FE-8690-F33DA8BFB1E1}");
                        var metata1 = SB.GetColumnText(new SHCOLUMNID(folderFilesGuid, 7), false);
                        var metata2 = SB.GetColumnText(new SHCOLUMNID(folderFilesGuid, 4), false);

                        // The two column texts are joined as "A, B"; two empty texts still give ",
                        // ", which is not whitespace, so the panel draws it.
                        metadataOther.Left = metata1 + ", " + metata2;
                    }
                    else if (type == "file")
                    {
                        Guid fileGuid = new Guid(CryptoHelper.LookupString(9658));
                        string metaFile = SB.GetColumnText(new SHCOLUMNID(fileGuid, 2), false);

                        metadataOther.Left = metaFile;
                    }
                }
            }
            catch
            {
                return null;
            }
            #endregion

            return metadataOther;
        }
    }
}
