// Stand-in for Jam.Shell.ShellBrowser and Jam.Shell.SHCOLUMNID, the shell-browsing part of a commercial
// shell component that cannot be had here. Only what the program calls, written from its callers:
// GetColumnText reads the columns it can through TagLibSharp (length, bitrate, title, authors,
// album, year, track number); any other column gives empty text, as the shell does for a file that
// lacks it. ShowContextMenu shows the WinForms menu handed in, with no shell verbs added;
// InvokeContextMenuCommand runs the named verb on each item through the shell.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Jam.Shell
{
    /// <summary>
    /// A shell column: a property set and a property id within it.
    /// </summary>
    public struct SHCOLUMNID
    {
        private static readonly Guid Summary = new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9");
        private static readonly Guid Music = new Guid("56A3372E-CE9C-11D2-9F0E-006097C686F6");
        // The callers name the audio set only as a hidden string, so it is not written here: length
        // and bitrate are reached through their two columns alone.
        private static readonly Guid Audio = Guid.NewGuid();

        public static readonly SHCOLUMNID ShellColumnSummaryTitle = new SHCOLUMNID(Summary, 2);
        public static readonly SHCOLUMNID ShellColumnSummaryAuthors = new SHCOLUMNID(Summary, 4);
        public static readonly SHCOLUMNID ShellColumnMusicAlbum = new SHCOLUMNID(Music, 4);
        public static readonly SHCOLUMNID ShellColumnMusicYear = new SHCOLUMNID(Music, 5);
        public static readonly SHCOLUMNID ShellColumnMusicTitlenumber = new SHCOLUMNID(Music, 7);
        public static readonly SHCOLUMNID ShellColumnAudioLength = new SHCOLUMNID(Audio, 3);
        public static readonly SHCOLUMNID ShellColumnAudioBitrate = new SHCOLUMNID(Audio, 4);

        /// <summary>
        /// The columns TagLibSharp reads, each with the text the shell shows for it.
        /// </summary>
        internal static readonly Dictionary<SHCOLUMNID, Func<TagLib.File, string>> Readable = new Dictionary<SHCOLUMNID, Func<TagLib.File, string>>
        {
            [ShellColumnSummaryTitle] = f => f.Tag.Title,
            [ShellColumnSummaryAuthors] = f => f.Tag.JoinedPerformers,
            [ShellColumnMusicAlbum] = f => f.Tag.Album,
            [ShellColumnMusicYear] = f => Number(f.Tag.Year, ""),
            [ShellColumnMusicTitlenumber] = f => Number(f.Tag.Track, ""),
            [ShellColumnAudioLength] = f => f.Properties.Duration > TimeSpan.Zero ? f.Properties.Duration.ToString(@"hh\:mm\:ss") : "",
            [ShellColumnAudioBitrate] = f => Number(f.Properties.AudioBitrate, "kbps"),
        };

        private readonly Guid fmtid;
        private readonly int pid;

        public SHCOLUMNID(Guid fmtid, int pid)
        {
            this.fmtid = fmtid;
            this.pid = pid;
        }

        private static string Number(long value, string unit)
        {
            return value > 0 ? value + unit : "";
        }
    }

    public class ShellBrowser : IDisposable
    {
        private TagLib.File media;
        private bool mediaRead;

        public ShellBrowser()
        {
        }

        public ShellBrowser(string path)
        {
            FullPath = path;
        }

        /// <summary>
        /// The one item the browser stands on.
        /// </summary>
        public string FullPath { get; set; }

        /// <summary>
        /// The folder that holds the items of <see cref="MultiObjects"/>.
        /// </summary>
        public string Folder { get; set; }

        /// <summary>
        /// Several items at once: names within <see cref="Folder"/>, or full paths.
        /// </summary>
        public List<string> MultiObjects { get; } = new List<string>();

        /// <summary>
        /// Raised before a shell command runs on the items.
        /// </summary>
        public event EventHandler BeforeShellCommand;

        /// <summary>
        /// The column's text for <see cref="FullPath"/>: empty when the file's format or the column
        /// is one TagLibSharp does not read, or the file has no value for it.
        /// </summary>
        public string GetColumnText(SHCOLUMNID column, bool flag)
        {
            if (!SHCOLUMNID.Readable.TryGetValue(column, out var read))
                return "";
            if (!mediaRead)
            {
                mediaRead = true;
                try
                {
                    media = TagLib.File.Create(FullPath);
                }
                catch (TagLib.UnsupportedFormatException) { }
                catch (TagLib.CorruptFileException) { }
            }
            return media == null ? "" : read(media) ?? "";
        }

        /// <summary>
        /// Runs the verb on each item as the shell runs a file's verb.
        /// </summary>
        public void InvokeContextMenuCommand(string command)
        {
            BeforeShellCommand?.Invoke(this, EventArgs.Empty);
            IEnumerable<string> items = MultiObjects.Count > 0 ? MultiObjects.Select(o => System.IO.Path.Combine(Folder ?? "", o)) : new[] { FullPath };
            foreach (string item in items)
                Process.Start(new ProcessStartInfo(item) { Verb = command, UseShellExecute = true });
        }

        /// <summary>
        /// Shows the menu at the screen point and returns once it has closed, so that the caller
        /// can tidy up after it.
        /// </summary>
        public void ShowContextMenu(Point point, ContextMenuStrip menu)
        {
            menu.Show(point);
            while (menu.Visible)
            {
                Application.DoEvents();
                if (menu.Visible)
                    WaitMessage();
            }
        }

        public void Dispose()
        {
            media?.Dispose();
        }

        [DllImport("user32.dll")]
        private static extern bool WaitMessage();
    }
}
