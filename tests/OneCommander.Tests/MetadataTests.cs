using System;
using System.IO;
using System.Text;
using DocumentMetadataReaders;
using MediaMetadata;
using MetadataReaders;
using Mp3MetadataReaders;
using Readers.AudioMetadata;
using ShellBrowser;
using Xunit;

namespace OneCommander.Tests
{
    /// <summary>
    /// Exercises the metadata readers end to end on files built byte by byte in a private temporary
    /// folder. It covers an MP3 tagged with TagLib, a plain text file, a missing file, the
    /// extension tables, and the unpacking of packed codes and rationals. It also reads a shortcut
    /// whose binary header and LinkInfo are written by hand. xUnit builds a new instance for each
    /// test, so every test gets its own folder, and Dispose deletes the folder together with its
    /// contents.
    /// </summary>
    public class MetadataTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public MetadataTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void Mp3ReaderGivesTheSongTagsAndShortensALengthUnderAnHour()
        {
            // Five seconds of silent MPEG-1 layer III frames at 128 kbps, 44.1 kHz, then tagged.
            string path = Path.Combine(folder, "song.mp3");
            // At 128 kbps and 44.1 kHz an unpadded frame is 144 * 128000 / 44100 = 417 bytes. The
            // 192 frames of 1152 samples each come to 221184 / 44100, about 5.02 s, which the
            // reader shows as "00:05".
            var frame = new byte[417];
            frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x90;
            using (var stream = File.Create(path))
                for (int i = 0; i < 192; i++)
                    stream.Write(frame, 0, frame.Length);
            // The using around File.Create closes the stream before this point, so TagLib can open
            // the file and save the tags into it.
            using (var tagged = TagLib.File.Create(path))
            {
                tagged.Tag.Title = "Song";
                tagged.Tag.Performers = new[] { "Artist" };
                tagged.Tag.Album = "Album";
                tagged.Tag.Year = 2019;
                tagged.Tag.Track = 3;
                tagged.Save();
            }

            cMetadataMP3 song = Mp3MetadataReader.ReadMp3Metadata(path);

            Assert.Equal(new[] { "Song", "Artist", "Album", "2019", "3", "00:05" },
                new[] { song.Song, song.Artist, song.Album, song.Year, song.Number, song.Length });
            // Only the presence of "128" is checked, so the exact bitrate wording is left open.
            Assert.Contains("128", song.Bitrate);
        }

        [Fact]
        public void ReadersAddNoSuffixToAMissingValueAndGiveNullForAFileThatCannotBeRead()
        {
            string path = Path.Combine(folder, "notes.txt");
            File.WriteAllText(path, "text");

            // The page and character suffixes and the subject line go only on values that exist.
            cMetadataDocument document = DocumentMetadataReader.ReadDocumentMetadata(path);
            // A text file has no page count, character count or subject, so each of these fields
            // comes back as an empty string.
            Assert.All(new[] { document.Pages, document.Characters, document.Details }, Assert.Empty);

            // A missing file yields null rather than an object with empty fields.
            Assert.Null(Mp3MetadataReader.ReadMp3Metadata(Path.Combine(folder, "missing.mp3")));
        }

        [Fact]
        public void ExtensionTablesTakeTheTypeAsTheFileListGivesIt()
        {
            // Each table takes the extension lowercase and without its dot, so ".DOCX" and "MP3"
            // are rejected.
            Assert.True(ImageMetadataReader.IsImageExtension("jpg"));
            Assert.False(ImageMetadataReader.IsImageExtension("GET /"));
            Assert.True(DocumentMetadataReader.IsSupportedFormat("docx"));
            Assert.False(DocumentMetadataReader.IsSupportedFormat(".DOCX"));
            Assert.True(AudioMetadataReader.IsSupportedAudio("mp3"));
            Assert.False(AudioMetadataReader.IsSupportedAudio("MP3"));
        }

        [Fact]
        public void CodesAndRationalsAreUnpackedLowPartFirst()
        {
            // The lowest byte of the code becomes the first character.
            Assert.Equal("H264", VideoMetadataReader.FourCCToString(0x34363248));
            // The low 32 bits hold the numerator (1) and the high 32 bits the denominator (10), so
            // the result is 1 / 10 = 0.1.
            Assert.Equal(0.1, ImageMetadataReader.ToDoubleFromRational((10UL << 32) | 1));
            // A zero denominator gives positive infinity rather than an exception.
            Assert.Equal(double.PositiveInfinity, ImageMetadataReader.ToDoubleFromRational(1));
        }

        [Fact]
        public void ShortcutTargetIsReadFromItsLinkInfo()
        {
            Assert.Equal(@"C:\data\report.txt", LinkTarget(1, Ansi(@"C:\data\report.txt"), ""));

            var share = new MemoryStream();
            var net = new BinaryWriter(share);
            byte[] name = Ansi(@"\\server\share");
            // The network block is written as its size, a flags word, the name offset 0x14, two
            // zero words, and then the name, so the name starts right after the 0x14-byte block
            // header.
            net.Write(0x14 + name.Length); net.Write(1); net.Write(0x14); net.Write(0); net.Write(0); net.Write(name);
            Assert.Equal(@"\\server\share\docs\a.txt", LinkTarget(2, share.ToArray(), @"docs\a.txt"));
        }

        private static byte[] Ansi(string text)
        {
            return Encoding.ASCII.GetBytes(text + "\0");
        }

        /// <summary>
        /// Writes a shortcut with no ID list whose LinkInfo holds <paramref name="part"/> (a local base
        /// path or a network link, as <paramref name="infoFlags"/> say) and the suffix, and reads it.
        /// </summary>
        private string LinkTarget(int infoFlags, byte[] part, string suffix)
        {
            var data = new MemoryStream();
            var w = new BinaryWriter(data);
            byte[] tail = Ansi(suffix);
            // Header: size 0x4C (76 = 4 + 16 + 4 + 52), a zeroed 16-byte class ID, link flags 0x2
            // so only LinkInfo follows with no ID list, and the remaining 52 header bytes zeroed.
            w.Write(0x4C); w.Write(new byte[16]); w.Write(0x2); w.Write(new byte[52]);
            // LinkInfo starts with its total size, a header size of 0x1C (seven 4-byte fields),
            // the flags and a zero volume ID offset.
            w.Write(0x1C + part.Length + tail.Length); w.Write(0x1C); w.Write(infoFlags); w.Write(0);
            // The part's offset goes in the local base path slot when the flags are 1 and in the
            // network link slot when they are 2. The suffix offset points just past the part.
            w.Write(infoFlags == 1 ? 0x1C : 0); w.Write(infoFlags == 2 ? 0x1C : 0); w.Write(0x1C + part.Length);
            w.Write(part); w.Write(tail);

            string path = Path.Combine(folder, "link.lnk");
            File.WriteAllBytes(path, data.ToArray());
            // The path is read inside the using so the ShellLink is disposed after TargetPath is
            // taken.
            using (var link = new ShellLink(path))
                return link.TargetPath;
        }
    }
}
