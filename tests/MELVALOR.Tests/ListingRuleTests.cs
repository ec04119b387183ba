/*
 * Checks UnixListDataLoader on Unix-style long listing lines, DirectoryListingCache on
 * per-directory blocks and file times, and CommandListQuery on HELP replies replayed by the test
 * server. Parse returns the first entry, or null when the loader rejects the line, so the tests
 * can assert rejection directly. The time tests build their input from the current date, so the
 * year rule is checked the same way on any day the test runs.
 */
using System;
using MELVALOR.IO;
using MELVALOR.Net;
using MELVALOR.Net.Command;
using MELVALOR.PathString;
using Xunit;

namespace MELVALOR.Tests
{
    public class ListingRuleTests
    {
        /// <summary>
        /// An optional loader lets a test set TimeDifference first. An empty result becomes null
        /// instead of an index error.
        /// </summary>
        static ListData Parse(string line, UnixListDataLoader loader = null)
        {
            ListData[] entries = (loader ?? new UnixListDataLoader()).GetDatas(line);
            return entries.Length == 0 ? null : entries[0];
        }

        [Fact]
        public void TheThreePatternsReadNamesOwnersSizesAndPermissions()
        {
            // "s" in the user execute slot means execute plus set-uid. "T" in the other execute
            // slot means sticky without execute, so Other is Read only. The space in the name is
            // kept, and the trailing CRLF is not part of the name.
            ListData full = Parse("-rwsr-xr-T    1 alice    staff        1234 Jan  5  2024 my file.txt\r\n");
            Assert.Equal("my file.txt", full.Name);
            Assert.Equal("alice", full.OwnerUser);
            Assert.Equal("staff", full.OwnerGroup);
            Assert.Equal(1234, full.Length);
            Assert.Equal(new DateTime(2024, 1, 5), full.Date);
            Assert.Equal(PermissionFlag.Read | PermissionFlag.Write | PermissionFlag.Execute, full.Permission.User);
            Assert.Equal(PermissionFlag.Read | PermissionFlag.Execute, full.Permission.Group);
            Assert.Equal(PermissionFlag.Read, full.Permission.Other);
            Assert.True(full.Permission.SetUID && full.Permission.Sticky && !full.Permission.SetGID);

            // There is only one owner column before the size, so the group comes back as an empty
            // string, not null.
            ListData noGroup = Parse("drwxr-x---  3 bob  4096 Mar 12  2023 dir");
            Assert.True(noGroup.IsDirectory);
            Assert.Equal("bob", noGroup.OwnerUser);
            Assert.Equal(string.Empty, noGroup.OwnerGroup);
            Assert.Equal(4096, noGroup.Length);

            // The month and day are written with 月 and 日 suffixes, and the name with its non-ASCII
            // characters is kept whole.
            ListData numbered = Parse("-rw-r--r--  1 user group 10 3月 9日 2022 日本語.txt");
            Assert.Equal("日本語.txt", numbered.Name);
            Assert.Equal(new DateTime(2022, 3, 9), numbered.Date);

            // The "total" line, the blank line, the "." entry and the free text all give no entry,
            // so the result is empty.
            Assert.Empty(new UnixListDataLoader().GetDatas("total 12\n\ndrwxr-xr-x 2 u g 4096 Jan 1 2020 .\nnot a listing"));
        }

        [Fact]
        public void LinksKeepTheirOwnNameAndPathsTheirLastPart()
        {
            // A link is named by the text before " -> ". A link line with no arrow is rejected,
            // and a name containing a slash keeps only its last part.
            Assert.Equal("link", Parse("lrwxrwxrwx 1 u g 7 Jan 1 2020 link -> target").Name);
            Assert.Null(Parse("lrwxrwxrwx 1 u g 7 Jan 1 2020 nolink"));
            Assert.Equal("file", Parse("-rw-r--r-- 1 u g 7 Jan 1 2020 dir/file").Name);
        }

        [Fact]
        public void TimesWithoutYearAreInThePastAndMovedByTheTimeDifference()
        {
            // A month and day with a time but no year, two days ahead of now, would lie in the
            // future, so it is placed in the previous year at 10:30.
            DateTime future = DateTime.Now.AddDays(2);
            ListData moved = Parse("-rw-r--r-- 1 u g 1 " + future.ToString("MMM d", System.Globalization.CultureInfo.InvariantCulture) + " 10:30 f");
            Assert.Equal(new DateTime(future.Year - 1, future.Month, future.Day, 10, 30, 0), moved.Date);

            UnixListDataLoader loader = new UnixListDataLoader();
            // A 9-hour difference leaves a date that has a year and no time at midnight, but moves
            // a listed 01:00 to 10:00 on the same day.
            loader.TimeDifference = TimeSpan.FromHours(9);
            ListData shifted = Parse("-rw-r--r-- 1 u g 1 Jan 1 2020 f", loader);
            Assert.Equal(new DateTime(2020, 1, 1), shifted.Date);
            DateTime past = DateTime.Now.AddDays(-2);
            ListData timed = Parse("-rw-r--r-- 1 u g 1 " + past.ToString("MMM d", System.Globalization.CultureInfo.InvariantCulture) + " 01:00 f", loader);
            Assert.Equal(new DateTime(past.Year, past.Month, past.Day, 10, 0, 0), timed.Date);
        }

        [Fact]
        public void RecursiveListingsAreCachedAsOneBlockPerDirectory()
        {
            DirectoryListingCache cache = new DirectoryListingCache();
            // The first block belongs to /d/, and each "path:" header starts a new block that ends
            // at the blank line. "/d//sub:" collapses to /d/sub/, and "./sub/deeper:" is taken
            // relative to /d/. Each block keeps its lines with their CRLF.
            cache.AddListing("-rw-r--r-- 1 u g 1 Jan 1 2020 top\r\n\r\n/d//sub:\r\n-rw-r--r-- 1 u g 1 Jan 1 2020 inner\r\n\r\n./sub/deeper:\r\nx\r\n", new PathInfo("/d/"));

            Assert.Equal("-rw-r--r-- 1 u g 1 Jan 1 2020 top\r\n", cache.GetListing(new PathInfo("/d")));
            Assert.Equal("-rw-r--r-- 1 u g 1 Jan 1 2020 inner\r\n", cache.GetListing(new PathInfo("/d/sub/")));
            Assert.Equal("x\r\n", cache.GetListing(new PathInfo("/d/sub/deeper/")));
            Assert.Null(cache.GetListing(new PathInfo("/other/")));

            // A listing asked for a single file is cached under that file path and looked up by
            // it.
            cache.AddListing("one\r\n", new PathWithFilter("/d/file"));
            Assert.Equal("one\r\n", cache.GetListing(new PathWithFilter("/d/file")));

            // Drops /d/sub/ and everything below it, but leaves the parent /d/ cached.
            cache.RemoveUnder(new PathInfo("/d/sub/"));
            Assert.Null(cache.GetListing(new PathInfo("/d/sub/deeper/")));
            Assert.NotNull(cache.GetListing(new PathInfo("/d/")));

            // With a lifetime of zero every entry counts as stale, so even /d/ gives null.
            cache.CacheSeconds = 0;
            Assert.Null(cache.GetListing(new PathInfo("/d/")));
        }

        [Fact]
        public void FileTimesAreFreshForTheCacheTimeAndDroppedWithTheirDirectory()
        {
            DirectoryListingCache cache = new DirectoryListingCache();
            DateTime time = new DateTime(2024, 1, 5);
            cache.SetPathTime(new PathWithFilter("/d/a.txt"), time);
            cache.SetPathTime(new PathWithFilter("/d/sub/b.txt"), time);
            Assert.Equal(time, cache.GetPathTime(new PathWithFilter("/d/a.txt")).Time);

            // With false, only times of files directly in /d/ are dropped. With true, times in
            // subdirectories such as /d/sub/ go as well.
            cache.Invalidate(new PathInfo("/d/"), false);
            Assert.Null(cache.GetPathTime(new PathWithFilter("/d/a.txt")));
            Assert.NotNull(cache.GetPathTime(new PathWithFilter("/d/sub/b.txt")));
            cache.Invalidate(new PathInfo("/d/"), true);
            Assert.Null(cache.GetPathTime(new PathWithFilter("/d/sub/b.txt")));
        }

        /// <summary>
        /// Runs the query against canned reply text, not against a live connection.
        /// </summary>
        static CommandListQuery Query(string replies)
        {
            CommandListQuery query = new CommandListQuery();
            TestServer.RunOnReplies(query, replies);
            return query;
        }

        [Fact]
        public void HelpRepliesGiveTheNamesBetweenTheirFirstAndLastLines()
        {
            // Names come only from the lines between the "214-" first line and the "214 " last
            // line, split on runs of spaces, so "ACCT  CWD" gives two names.
            CommandListQuery multi = Query("214-Recognized:\r\n ABOR ACCT  CWD\r\n XRMD\r\n214 Help OK.\r\n");
            Assert.False(multi.IsAborted);
            Assert.Equal(new[] { "ABOR", "ACCT", "CWD", "XRMD" }, multi.Commands);

            Assert.Empty(Query("214 Help OK.\r\n").Commands);

            // A 502 refusal aborts the query, keeps the reply code in LastError and leaves
            // Commands null.
            CommandListQuery refused = Query("502 HELP not implemented.\r\n");
            Assert.True(refused.IsAborted);
            Assert.Equal((FtpReply)502, refused.LastError.Code);
            Assert.Null(refused.Commands);

            // No reply text at all is reported as NoResponse.
            CommandListQuery silent = Query("");
            Assert.True(silent.IsAborted);
            Assert.Equal(FtpReply.NoResponse, silent.LastError.Code);
        }
    }
}
