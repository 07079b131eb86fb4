using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.Util.Comparer;
using ZenneNor.CyleVel.Core.Util.Lists;
using ZenneNor.CyleVel.Core.Util.String;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Tests
{
    /// <summary>
    /// Helpers of the sync client's core: the expiring list, the string shortener, the ignore pattern
    /// comparers and the old-style error factory.
    /// </summary>
    public class CoreUtilTests
    {
        /// <summary>
        /// Two entries added one second apart, with a two-second expiration, show that expiry is
        /// tracked per entry and not for the whole list.
        /// </summary>
        [Fact]
        public void ExpirableListDropsItemsOlderThanTheExpiration()
        {
            // Checked four times a second (the error manager checks once a second): overlapping checks
            // would both remove the first entry.
            var list = new ExpirableList<string>(250, TimeSpan.FromMilliseconds(2000));
            list.Add("old");
            // Puts "old" about one second ahead of "new", so "old" expires first.
            Thread.Sleep(1000);
            list.Add("new");

            var watch = Stopwatch.StartNew();
            // Polls until "old" expires, at about two seconds. The 10-second cap keeps a failing
            // run from hanging.
            while (list.Contains("old") && watch.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(20);
            }

            Assert.False(list.Contains("old"));
            // "new" still has about a second left, because the loop stops within 20 ms of "old"
            // being removed and checks run every 250 ms.
            Assert.True(list.Contains("new"));
            // The error manager checks messages it builds anew each time.
            Assert.True(list.Contains(new string("new".ToCharArray())));
        }

        /// <summary>
        /// With a maximum of 30 and a tail of 3, the 41-character name keeps its first 24
        /// characters, then "...", then "ocx", for 30 in all. With a tail of 0 it keeps 27
        /// characters plus "...". A null string comes back as null and does not throw.
        /// </summary>
        [Theory]
        [InlineData("short.txt", 30, 3, "short.txt")]
        [InlineData("a-rather-long-file-name-for-the-tray.docx", 30, 3, "a-rather-long-file-name-...ocx")]
        [InlineData("a-rather-long-file-name-for-the-tray.docx", 30, 0, "a-rather-long-file-name-for...")]
        [InlineData(null, 30, 3, null)]
        public void ShortenKeepsTheStartAndTheTail(string text, int maxLength, int tailLength, string expected)
        {
            Assert.Equal(expected, text.Shorten(maxLength, tailLength));
        }

        [Theory]
        [InlineData("/Docs", "a.txt", PatternType.Exact, false, true)]
        [InlineData("/Docs", "b.txt", PatternType.Exact, false, false)]
        [InlineData("/Docs", "a.txt", PatternType.Glob, false, false)]
        [InlineData("/Docs", "a.txt", PatternType.Exact, true, false)]
        [InlineData("/Other", "a.txt", PatternType.Exact, false, false)]
        public void FilePatternsAreTheSameOnlyWhenAllPartsMatch(string path, string name, PatternType type, bool caseSensitive, bool expectedSame)
        {
            var first = new FilePattern { Path = "/Docs", Name = "a.txt", Type = PatternType.Exact, CaseSensitive = false };
            var second = new FilePattern { Path = path, Name = name, Type = type, CaseSensitive = caseSensitive };

            // `Distinct` uses the comparer's hash and equality, so a count of 1 means the comparer
            // judged the two patterns the same.
            var distinct = new[] { first, second }.Distinct(new FilePatternComparer()).Count();

            Assert.Equal(expectedSame ? 1 : 2, distinct);
        }

        /// <summary>
        /// "/Docs/TMP" still differs while `CaseSensitive` is false, so the path comparison ignores
        /// that flag and compares exactly.
        /// </summary>
        [Theory]
        [InlineData("/Docs/tmp", PatternType.Exact, false, true)]
        [InlineData("/Docs/tmp", PatternType.Regex, false, false)]
        [InlineData("/Docs/tmp", PatternType.Exact, true, false)]
        [InlineData("/Docs/TMP", PatternType.Exact, false, false)]
        public void DirectoryPatternsAreTheSameOnlyWhenAllPartsMatch(string path, PatternType type, bool caseSensitive, bool expectedSame)
        {
            var first = new DirectoryPattern { Path = "/Docs/tmp", Type = PatternType.Exact, CaseSensitive = false };
            var second = new DirectoryPattern { Path = path, Type = type, CaseSensitive = caseSensitive };

            var distinct = new[] { first, second }.Distinct(new DirectoryPatternComparer()).Count();

            Assert.Equal(expectedSame ? 1 : 2, distinct);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FactoryErrorJoinsDirectoryAndFileWithOneSeparator(bool trailingSeparator)
        {
            // Takes the platform's separator so the expected path holds on any OS.
            var separator = Path.DirectorySeparatorChar.ToString();
            var directory = "Sync" + separator + "Docs" + (trailingSeparator ? separator : string.Empty);

            // With or without the trailing separator on the directory, the full path is expected
            // to contain exactly one separator before "a.txt".
            var error = CyleVelSynchronizationErrorFactory.Create("upload failed", directory, "a.txt");

            Assert.Equal("client", error.CreatedBy);
            Assert.Equal("upload failed", error.Message);
            Assert.Equal("Sync" + separator + "Docs" + separator + "a.txt", error.FullPath);
            // `CreatedOn` is compared with local time, so it must be stamped in local time when
            // the error is created.
            Assert.True((DateTime.Now - error.CreatedOn).TotalMinutes < 1);
        }
    }
}
