/*
 * Checks cPath's recent-path list: adding a path that is already listed, ignoring case, moves it
 * to the front in the spelling just given instead of duplicating it. Once the limit is reached,
 * the oldest entry falls off the end.
 */
using System.Linq;
using OneCommander;
using Xunit;

namespace OneCommander.Tests
{
    public class RecentPathsTests
    {
        static string[] Paths(cPath list) => list.PathCollection.Select(p => p.FullPath).ToArray();

        [Fact]
        public void PathAlreadyListedMovesToTheFrontInItsNewSpelling()
        {
            var recent = new cPath("", false);
            recent.AddPath(@"C:\Users");
            recent.AddPath(@"D:\Work");
            recent.AddPath(@"c:\users");

            // The earlier "C:\Users" entry is replaced, leaving two entries with the newest first.
            Assert.Equal(new[] { @"c:\users", @"D:\Work" }, Paths(recent));
        }

        [Fact]
        public void LimitDropsTheOldestPath()
        {
            var recent = new cPath("", false);
            recent.SetPathLimit(3);
            foreach (var path in new[] { @"C:\a", @"C:\b", @"C:\c", @"C:\d" })
                recent.AddPath(path);

            // With a limit of 3, adding "C:\d" pushes out "C:\a", and the list runs from newest to
            // oldest.
            Assert.Equal(new[] { @"C:\d", @"C:\c", @"C:\b" }, Paths(recent));
        }
    }
}
