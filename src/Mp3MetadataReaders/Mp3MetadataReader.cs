/*
 * Reads tag and audio columns of a music file through Jam.Shell's ShellBrowser into a cMetadataMP3
 * and returns null if any read fails. After the reads, a length under one hour is shortened to
 * minutes and seconds; every other value keeps the shell's text.
 */
using Jam.Shell;
using System;
using OneCommander;

namespace Mp3MetadataReaders
{
  internal static class Mp3MetadataReader
  {
    public static cMetadataMP3 ReadMp3Metadata(string pPath)
    {
      cMetadataMP3 AMusicMetadata = new cMetadataMP3();

      try
      {
        using (var shellBrowser = new Jam.Shell.ShellBrowser(pPath))
        {
          AMusicMetadata.Artist = shellBrowser.GetColumnText(SHCOLUMNID.ShellColumnSummaryAuthors, false);
          AMusicMetadata.Album = shellBrowser.GetColumnText(SHCOLUMNID.ShellColumnMusicAlbum, false);
          AMusicMetadata.Song = shellBrowser.GetColumnText(SHCOLUMNID.ShellColumnSummaryTitle, false);
          AMusicMetadata.Year = shellBrowser.GetColumnText(SHCOLUMNID.ShellColumnMusicYear, false);
          AMusicMetadata.Length = shellBrowser.GetColumnText(SHCOLUMNID.ShellColumnAudioLength, false);
          AMusicMetadata.Bitrate = shellBrowser.GetColumnText(SHCOLUMNID.ShellColumnAudioBitrate, false);
          AMusicMetadata.Number = shellBrowser.GetColumnText(SHCOLUMNID.ShellColumnMusicTitlenumber, false);
        }
      }
      catch
      {
        return null;
      }

      // "00:03:45" parses and becomes "03:45". "01:02:03" has a nonzero hour and stays as read, as
      // does text that does not parse.
      if (TimeSpan.TryParse(AMusicMetadata.Length, out TimeSpan length))
      {
        if (length.Hours == 0)
        {
          AMusicMetadata.Length = length.ToString("mm\\:ss");
        }
      }

      return AMusicMetadata;
    }
  }
}
