/*
 * Sorts anonymous objects with the file and folder comparers. FileName, FileType and FolderName
 * are the property names each comparer is given. The cases cover runs of digits compared as
 * numbers, ignoring case, falling back to the type, reverse order, items with no name, and a digit
 * run longer than a 64-bit integer can hold.
 */
using System.Collections;
using System.Collections.Generic;
using Xunit;

namespace OneCommander.Tests
{
    public class SortingTests
    {
        private static object File(string name, string type) => new { FileName = name, FileType = type };

        private static List<object> Sorted(IComparer comparer, params object[] items)
        {
            var list = new List<object>(items);
            // Sorting through Compare uses the comparer exactly as given, with no fallback order.
            list.Sort(comparer.Compare);
            return list;
        }

        [Fact]
        public void FilesSortByNameWithDigitsAsNumbersThenByType()
        {
            object a = File("a", "zip"), seven = File("file007", "txt"), nineDoc = File("file9", "doc"), nine = File("File9", "txt"), ten = File("file10", "txt");

            // The run "007" counts as 7 and so sorts before 9. "file9" and "File9" tie ignoring
            // case, so doc comes before txt. The value 10 sorts last.
            Assert.Equal(new[] { a, seven, nineDoc, nine, ten }, Sorted(new NaturalStringComparerFiles2(false), ten, nine, a, nineDoc, seven));
            // Passing true reverses the whole order, including the tie broken by type.
            Assert.Equal(new[] { ten, nine, nineDoc, seven, a }, Sorted(new NaturalStringComparerFiles2(true), ten, nine, a, nineDoc, seven));
        }

        [Fact]
        public void FilesSortByTypeThenByName()
        {
            object doc = File("c", "doc"), two = File("b2", "txt"), ten = File("b10", "txt"), zip = File("a", "zip");

            // Type decides first. Within txt, "b2" comes before "b10" because 2 < 10.
            Assert.Equal(new[] { doc, two, ten, zip }, Sorted(new NaturalStringComparerFilesType(false), zip, ten, doc, two));
        }

        [Fact]
        public void FoldersSortByNameAndItemsWithoutANameComeFirst()
        {
            object button = new object(), one = new { FolderName = "folder 1" }, two = new { FolderName = "Folder 2" },
                huge = new { FolderName = "Folder 12345678901234567890" };

            // The plain object has no FolderName and sorts first. A twenty-digit run, too large
            // for a 64-bit integer, still sorts after 2.
            Assert.Equal(new[] { button, one, two, huge }, Sorted(new NaturalStringComparerFolders(false), huge, two, button, one));
        }
    }
}
