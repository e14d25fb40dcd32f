/*
 * Checks the static path and display helpers on AncestorFinder: how paths are split, which part is
 * the folder name, what counts as a root, how dates turn into short relative text and colour
 * strings, and which names are invalid for a folder. The date cases are built from the current
 * time, so each expected value leaves a margin of hours or days around its bucket edge.
 */
using System;
using Formatting;
using Xunit;

namespace OneCommander.Tests
{
    public class FormattingTests
    {
        [Fact]
        public void SplitPathKeepsTheUncRootAsItsOwnPart()
        {
            // The trailing separator adds no empty part, and the drive keeps its colon.
            Assert.Equal(new[] { "C:", "Users", "x" }, AncestorFinder.SplitPath(@"C:\Users\x\"));
            // A UNC path's leading double separator becomes a single "\" part ahead of the server
            // name.
            Assert.Equal(new[] { @"\", "SRV" }, AncestorFinder.SplitPath(@"\\SRV"));
            Assert.Equal(new[] { @"\" }, AncestorFinder.SplitPath(@"\\"));
            // Blank input gives null rather than an empty array.
            Assert.Null(AncestorFinder.SplitPath(" "));
        }

        [Fact]
        public void FolderNameIsTheLastPartAndOnlyADriveIsARoot()
        {
            Assert.Equal("x", AncestorFinder.GetFolderName(@"C:\Users\x"));
            Assert.Equal("C:", AncestorFinder.GetFolderName(@"C:\"));
            Assert.True(AncestorFinder.IsRootFolder(@"C:\"));
            Assert.False(AncestorFinder.IsRootFolder(@"C:\Users"));
        }

        [Fact]
        public void RelativeDateCountsDaysInclusivelyThenMonthsAndYears()
        {
            DateTime now = DateTime.Now;
            Assert.Equal("yesterday", AncestorFinder.RelativeDate(DateTime.Today.AddDays(-1)));
            // Five days and one hour ago shows as "6d", so both the start day and today are
            // counted.
            Assert.Equal("6d", AncestorFinder.RelativeDate(now.AddDays(-5).AddHours(-1)));
            // About 100 days falls in the months range, and 730 days gives two years.
            Assert.Equal("3m", AncestorFinder.RelativeDate(now.AddDays(-100)));
            Assert.Equal("2y", AncestorFinder.RelativeDate(now.AddDays(-730)));
        }

        [Fact]
        public void DateColourFadesWithAgeAndMarksTheFuture()
        {
            DateTime now = DateTime.Now;
            // The expected strings pin exact colours: one for a few days ago, a faded one for over
            // a year, and a separate one for dates in the future.
            Assert.Equal("#FF99FF01", AncestorFinder.GetColor(now.AddDays(-3).AddHours(-1)));
            Assert.Equal("#FF7F7F7F", AncestorFinder.GetColor(now.AddDays(-400)));
            Assert.Equal("#FFFF00FF", AncestorFinder.GetColor(now.AddDays(3)));
        }

        [Fact]
        public void FolderNameWithASeparatorIsInvalid()
        {
            Assert.True(AncestorFinder.IsInvalidFolderName("a/b"));
            Assert.False(AncestorFinder.IsInvalidFolderName("New folder (2)"));
        }
    }
}
