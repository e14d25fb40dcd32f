/*
 * Checks that FileTextHelper.WriteTextToFolder names a note after its opening characters, with
 * separators and dots replaced, and that it never overwrites an existing note. It also checks
 * ReadFileText. The test runs in its own temporary folder, which is deleted even when an assertion
 * fails.
 */
using System.IO;
using Cryptography.Utilities;
using TextFiles;
using Xunit;

namespace OneCommander.Tests
{
    public class NoteFileTests
    {
        [Fact]
        public void NoteIsNamedFromItsFirstCharactersAndNeverOverwritten()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                var helper = new FileTextHelper();
                // The eight-character prefix "a.b:c/d " becomes "a_b_c_d ". It is followed by 22
                // of the 40 x's, which makes 30 characters of name.
                string text = "a.b:c/d " + new string('x', 40);
                // The separator and the extension are hidden strings: take them from the same lookup.
                string expected = folder + CryptoHelper.LookupString(1874) + "a_b_c_d " + new string('x', 22) + CryptoHelper.LookupString(8960);

                string first = helper.WriteTextToFolder(folder, text);
                Assert.True(File.Exists(expected));
                Assert.Equal(text, helper.ReadFileText(expected));

                // With different content already in the expected file, a second write must choose
                // another path and leave "kept" untouched.
                File.WriteAllText(expected, "kept");
                Assert.NotEqual(first, helper.WriteTextToFolder(folder, text));
                Assert.Equal("kept", helper.ReadFileText(expected));
                // Reading a file that does not exist gives an empty string rather than an
                // exception.
                Assert.Equal("", helper.ReadFileText(Path.Combine(folder, "missing")));
                File.Delete(expected);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
