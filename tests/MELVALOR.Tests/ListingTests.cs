/*
 * Runs listing commands against the test server in passive mode and checks which commands reach
 * the server and when the session's ListingCache answers instead. TestServer.Sent gives the
 * commands a run sent, so an empty result means the answer came from the cache. Each test uses its
 * own directory, so listings cached by one test do not affect another.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using MELVALOR.IO;
using MELVALOR.Net;
using MELVALOR.Net.Command;
using MELVALOR.PathString;
using Xunit;

namespace MELVALOR.Tests
{
    public class ListingTests
    {
        /// <summary>
        /// Collects the session's report output, where listing text is expected to appear as well.
        /// </summary>
        readonly StringWriter reports = new StringWriter();
        readonly FtpSession session;

        public ListingTests()
        {
            // xUnit builds a new instance for each test, so every test gets its own connected
            // session and report writer. Passive mode puts a PASV before each listing command.
            session = TestServer.Connect(null, reports);
            session.PassiveMode = true;
        }

        /// <summary>
        /// Runs the command to completion and returns it with its own type, so its results can be
        /// checked.
        /// </summary>
        T Run<T>(T command) where T : FtpCommand
        {
            session.ExecuteCommand(command);
            return command;
        }

        [Fact]
        public void ListIsReportedCachedAndAskedAgainWhenDroppedOrStale()
        {
            string dir = TestServer.NewDirectory("list");
            File.WriteAllText(TestServer.Local(dir + "a.txt"), "abc");

            DirectoryListCommand first = Run(session.CreateDirectoryList(new PathInfo(dir)));
            Assert.False(first.IsAborted);
            Assert.Equal(new[] { "PASV", "LIST " + dir }, TestServer.Sent(first));
            Assert.Contains(" a.txt", first.Listing);
            Assert.Contains(" a.txt", reports.ToString());

            File.WriteAllText(TestServer.Local(dir + "b.txt"), "b");
            // b.txt was written after the first listing, so its absence together with no sent
            // commands shows the cached text was served.
            DirectoryListCommand cached = Run(session.CreateDirectoryList(new PathInfo(dir)));
            Assert.Empty(TestServer.Sent(cached));
            Assert.DoesNotContain("b.txt", cached.Listing);
            // A listing filtered to one file is answered from the parent directory's cached
            // listing and returns its full text.
            DirectoryListCommand ofFile = Run(session.CreateDirectoryList(new PathWithFilter(dir + "a.txt")));
            Assert.Empty(TestServer.Sent(ofFile));
            Assert.Equal(first.Listing, ofFile.Listing);

            // Once the entry is removed, PASV and LIST are sent again, and the new file now shows
            // up.
            session.ListingCache.Remove(new PathInfo(dir));
            DirectoryListCommand dropped = Run(session.CreateDirectoryList(new PathInfo(dir)));
            Assert.Equal(2, TestServer.Sent(dropped).Length);
            Assert.Contains(" b.txt", dropped.Listing);

            // With a one-second lifetime and 1.1 s of waiting, the entry is stale, so the server
            // is asked again.
            session.ListingCache.CacheSeconds = 1;
            Thread.Sleep(1100);
            DirectoryListCommand stale = Run(session.CreateDirectoryList(new PathInfo(dir)));
            Assert.Equal(2, TestServer.Sent(stale).Length);
        }

        [Fact]
        public void NameListGivesTheLongListingAndRecursiveBlocksAreCachedPerDirectory()
        {
            string dir = TestServer.NewDirectory("nlst");
            Directory.CreateDirectory(TestServer.Local(dir + "sub"));
            File.WriteAllText(TestServer.Local(dir + "sub/deep.txt"), "d");

            // Name lists are sent as "NLST -al", so the result is a long listing that starts with
            // a "drwx" line, not bare names. The flat form does not go into subdirectories.
            StagedTransferCommand flat = Run(session.CreateNameList(new PathInfo(dir), false));
            Assert.False(flat.IsAborted);
            Assert.Equal(new[] { "PASV", "NLST -al " + dir }, TestServer.Sent(flat));
            Assert.StartsWith("drwx", flat.Listing);
            Assert.DoesNotContain("deep.txt", flat.Listing);

            // Cleared so the recursive request is not answered from the flat result.
            session.ListingCache.Clear();
            StagedTransferCommand recursive = Run(session.CreateNameList(new PathInfo(dir), true));
            Assert.Equal("NLST -alR " + dir, TestServer.Sent(recursive)[1]);
            // The recursive result was stored as one block per directory, so sub's listing comes
            // from the cache with no commands sent.
            DirectoryListCommand sub = Run(session.CreateDirectoryList(new PathInfo(dir + "sub")));
            Assert.Empty(TestServer.Sent(sub));
            Assert.Contains(" deep.txt", sub.Listing);
        }

        [Fact]
        public void ListingsOfTheServerBecomeListData()
        {
            string dir = TestServer.NewDirectory("listdata");
            Directory.CreateDirectory(TestServer.Local(dir + "sub"));
            File.WriteAllText(TestServer.Local(dir + "five.txt"), "12345");

            // The text the server returns must parse with the same loader as the rule tests.
            ListData[] entries = new UnixListDataLoader().GetDatas(Run(session.CreateDirectoryList(new PathInfo(dir))).Listing);
            Assert.Equal(new[] { "five.txt", "sub" }, entries.Select(e => e.Name).OrderBy(n => n).ToArray());
            ListData five = entries.Single(e => e.Name == "five.txt");
            Assert.Equal(5, five.Length);
            Assert.False(five.IsDirectory);
            Assert.Equal(PermissionFlag.Read | PermissionFlag.Write, five.Permission.User);
            Assert.True(entries.Single(e => e.Name == "sub").IsDirectory);
            // five.txt was just written and the listing's time must be within two minutes of the
            // current UTC time.
            Assert.True(Math.Abs((DateTime.UtcNow - five.Date).TotalMinutes) < 2);
        }

        [Fact]
        public void CommandListReadsTheHelpReplies()
        {
            // Built on a connected session, it reads the HELP reply at once. The test server gives
            // 44 names, starting with ABOR, ACCT and ALLO and ending with XRMD.
            CommandList list = new CommandList(session);
            Assert.Equal(new[] { "ABOR", "ACCT", "ALLO" }, list.Commands.Take(3).ToArray());
            Assert.Equal("XRMD", list.Commands.Last());
            Assert.Contains("CWD", list.Commands);
            Assert.Equal(44, list.Commands.Length);
            Assert.False(list.CommandError);
            // The site command list fails: SiteCommands is empty rather than null, and
            // SiteCommandError is set.
            Assert.Empty(list.SiteCommands);
            Assert.True(list.SiteCommandError);

            // A session that was never connected sets both error flags and leaves Commands null.
            CommandList offline = new CommandList(TestServer.NewSession(new SessionOptions(), new StringWriter()));
            Assert.True(offline.CommandError);
            Assert.True(offline.SiteCommandError);
            Assert.Null(offline.Commands);
        }
    }
}
