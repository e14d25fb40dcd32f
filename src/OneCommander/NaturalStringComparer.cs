using System;
using System.Collections;

namespace OneCommander
{
    /// <summary>
    /// Orders list items by the text of their key properties, one key after the other: runs of
    /// digits compare as numbers ("file9" before "file10"), other text by the current culture
    /// without regard to case. An item without the property (a button in a folder list) sorts as
    /// empty text.
    /// </summary>
    public abstract class NaturalStringComparer : IComparer
    {
        private readonly bool descending;
        private readonly string[] keys;

        protected NaturalStringComparer(bool descending, params string[] keys)
        {
            this.descending = descending;
            this.keys = keys;
        }

        public int Compare(object x, object y)
        {
            int result = 0;
            foreach (string key in keys)
            {
                result = CompareNatural(KeyOf(x, key), KeyOf(y, key));
                if (result != 0) break;
            }
            return descending ? -result : result;
        }

        private static string KeyOf(object item, string key)
        {
            return item?.GetType().GetProperty(key)?.GetValue(item) as string ?? "";
        }

        private static int CompareNatural(string a, string b)
        {
            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                int endA = RunEnd(a, i), endB = RunEnd(b, j);
                string runA = a.Substring(i, endA - i), runB = b.Substring(j, endB - j);
                int result = char.IsDigit(a[i]) && char.IsDigit(b[j])
                    ? CompareNumbers(runA.TrimStart('0'), runB.TrimStart('0'))
                    : string.Compare(runA, runB, StringComparison.CurrentCultureIgnoreCase);
                if (result != 0) return result;
                i = endA;
                j = endB;
            }
            return (a.Length - i).CompareTo(b.Length - j);
        }

        /// <summary>
        /// Compares two digit runs without leading zeros: the longer is the larger number, and runs
        /// of equal length compare digit by digit, so no length of number can overflow.
        /// </summary>
        private static int CompareNumbers(string a, string b)
        {
            return a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b);
        }

        /// <summary>
        /// The end of the run of digits, or of other characters, that starts at the given index.
        /// </summary>
        private static int RunEnd(string s, int start)
        {
            bool digits = char.IsDigit(s[start]);
            int end = start;
            while (end < s.Length && char.IsDigit(s[end]) == digits) end++;
            return end;
        }
    }

    /// <summary>
    /// The file list by name, then by type (the extension).
    /// </summary>
    public class NaturalStringComparerFiles2 : NaturalStringComparer
    {
        public NaturalStringComparerFiles2(bool descending) : base(descending, "FileName", "FileType") { }
    }

    /// <summary>
    /// The file list by type (the extension), then by name.
    /// </summary>
    public class NaturalStringComparerFilesType : NaturalStringComparer
    {
        public NaturalStringComparerFilesType(bool descending) : base(descending, "FileType", "FileName") { }
    }

    /// <summary>
    /// A folder pane by folder or share name.
    /// </summary>
    public class NaturalStringComparerFolders : NaturalStringComparer
    {
        public NaturalStringComparerFolders(bool descending) : base(descending, "FolderName") { }
    }
}
