/*
 * Tests DriveData.ReadAutorunLabel on small autorun files written to temporary files. The label
 * must come only from the autorun section, whatever the case of the section and key, with comment
 * lines skipped and spaces trimmed. Null comes back when the file, the section or the key is
 * missing.
 */
using System.IO;
using OneCommander;
using Xunit;

namespace OneCommander.Tests
{
    public class DriveListTests
    {
        /// <summary>
        /// Writes the text to a fresh temporary file and returns that file's path, so each case
        /// reads its own file.
        /// </summary>
        private static string Inf(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void AutorunLabelComesFromTheAutorunSectionInAnyCase()
        {
            // The label key in the other section and the commented line both come before the real
            // key, so a reader that took the first match would fail here.
            string inf = Inf("[Other]\r\nlabel=Wrong\r\n[AutoRun]\r\n; label=Comment\r\nopen=setup.exe\r\n  Label = Holiday Photos \r\n");
            Assert.Equal("Holiday Photos", DriveData.ReadAutorunLabel(inf));
        }

        [Fact]
        public void NoLabelWithoutTheFileTheSectionOrTheKey()
        {
            Assert.Null(DriveData.ReadAutorunLabel(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())));
            Assert.Null(DriveData.ReadAutorunLabel(Inf("label=Outside\r\n[other]\r\nlabel=Other\r\n")));
            Assert.Null(DriveData.ReadAutorunLabel(Inf("[autorun]\r\nopen=setup.exe\r\n")));
        }
    }
}
