/*
 * Decides by extension whether a file gets the audio side panel and, for such files, reads its
 * audio details through shell property columns into a cMetadataAudio. Both methods are stateless,
 * and the result goes to AudioMetadataPanel, which draws nothing when it is null.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Reactive.Linq;
using ImageMagick;
using Jam.Shell;
using Cryptography.Utilities;
using OneCommander;

namespace Readers.AudioMetadata
{
    internal static class AudioMetadataReader
    {
        private static string[] exts = { "3gp", "mp3", "avi" };



        /// <summary>
        /// Matching is exact and case-sensitive: "mp3" passes, while "MP3" or ".mp3" return false,
        /// so callers must pass a lower-case extension without the dot.
        /// </summary>
        public static bool IsSupportedAudio(string ext)
        {

            if (Array.IndexOf(exts, ext) > -1)
                return true;
            else
                return false;
        }


        public static cMetadataAudio ReadAudioMetadata(string path) //Side metadata
        {
            cMetadataAudio metadataAudio = new cMetadataAudio();

            // Any failure, whether opening the path or reading a column, discards the partly
            // filled result and yields null.
            try
            {
                using (Jam.Shell.ShellBrowser SB = new Jam.Shell.ShellBrowser(path))
                {
                    Guid audioGuid = new Guid(CryptoHelper.LookupString(9734));
                    metadataAudio.Channels = SB.GetColumnText(new SHCOLUMNID(audioGuid, 7), false);
                    metadataAudio.Format = SB.GetColumnText(new SHCOLUMNID(audioGuid, 10), false);
                    metadataAudio.SampleRate = SB.GetColumnText(new SHCOLUMNID(audioGuid, 5), false);
                    metadataAudio.SampleSize = SB.GetColumnText(new SHCOLUMNID(audioGuid, 6), false);
                    metadataAudio.Bitrate = SB.GetColumnText(new SHCOLUMNID(audioGuid, 4), false);
                    string AlbumTitle = SB.GetColumnText(new SHCOLUMNID(new Guid(CryptoHelper.LookupString(9810)), 44), false);
                    metadataAudio.Length = SB.GetColumnText(SHCOLUMNID.ShellColumnAudioLength, false);
                }
            }
            catch // Not audio file?
            {
                return null;
            }
            return metadataAudio;
        }
    }
}
