/*
 * Runs commands through a connected FtpSession against a live test server. Each test checks the
 * effect on the server's files, the exact command lines sent, the aborted state, the error codes,
 * and the session path kept in SessionOptions. TestServer helpers create fresh directories, map
 * server paths to local files, and feed canned replies where no server is needed.
 */
using System;
using System.IO;
using MELVALOR.Net;
using MELVALOR.Net.Command;
using MELVALOR.PathString;
using Xunit;

namespace MELVALOR.Tests
{
    public class CommandTests
    {
        readonly SessionOptions options = new SessionOptions();
        readonly FtpSession session;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with its own session and
        /// options at the root path.
        /// </summary>
        public CommandTests()
        {
            session = TestServer.Connect(options);
        }

        /// <summary>
        /// Returns the same command so assertions can read its state right after it runs.
        /// </summary>
        FtpCommand Run(FtpCommand command)
        {
            session.ExecuteCommand(command);
            return command;
        }

        [Fact]
        public void ChangeDirectorySendsOneCwdWhenStepsAreOff()
        {
            string dir = TestServer.NewDirectory("cwd-one");
            Directory.CreateDirectory(TestServer.Local(dir + "a"));

            FtpCommand cwd = Run(new ChangeDirectoryCommand(new PathInfo(dir + "a")));
            Assert.False(cwd.IsAborted);
            // With step mode off, one CWD carries the whole path, normalized to end in '/'.
            Assert.Equal(new[] { "CWD " + dir + "a/" }, TestServer.Sent(cwd));
            // A successful change sets options.Path to the target.
            Assert.Equal(new PathInfo(dir + "a/"), options.Path);

            FtpCommand missing = Run(new ChangeDirectoryCommand(new PathInfo(dir + "none")));
            Assert.True(missing.IsAborted);
            Assert.Equal(FtpReply.FileNotFound, missing.LastError.Code);
            // A refused CWD leaves options.Path at the last directory that was reached.
            Assert.Equal(new PathInfo(dir + "a/"), options.Path);
        }

        [Fact]
        public void ChangeDirectoryStepsAlongTheRouteAndRestartsFromRootOnce()
        {
            string dir = TestServer.NewDirectory("cwd-steps");
            Directory.CreateDirectory(TestServer.Local(dir + "a/b"));
            Directory.CreateDirectory(TestServer.Local(dir + "c"));
            // Turns on step mode, in which ChangeDirectoryCommand walks the route one directory at
            // a time.
            options.Enabled = true;

            FtpCommand down = Run(new ChangeDirectoryCommand(new PathInfo(dir + "a/b/")));
            // Starting from the root after connect, the route to a/b is three single-name CWDs.
            Assert.Equal(new[] { "CWD cwd-steps", "CWD a", "CWD b" }, TestServer.Sent(down));
            Assert.Equal(new PathInfo(dir + "a/b/"), options.Path);

            FtpCommand across = Run(new ChangeDirectoryCommand(new PathInfo(dir + "c/")));
            // From a/b to c the common prefix is the test directory, so the route is two CDUPs and
            // then one CWD.
            Assert.Equal(new[] { "CDUP", "CDUP", "CWD c" }, TestServer.Sent(across));
            Assert.Equal(new PathInfo(dir + "c/"), options.Path);

            // The session believes it is elsewhere than the server: the first 550 restarts from "/".
            options.Path = new PathInfo(dir + "a/");
            // The server is really in c, so CWD b fails. The command then restarts from "/" and
            // sends the full route, which succeeds.
            FtpCommand restart = Run(new ChangeDirectoryCommand(new PathInfo(dir + "a/b/")));
            Assert.False(restart.IsAborted);
            Assert.Equal(new[] { "CWD b", "CWD /", "CWD cwd-steps", "CWD a", "CWD b" }, TestServer.Sent(restart));
            Assert.Equal(new PathInfo(dir + "a/b/"), options.Path);

            FtpCommand missing = Run(new ChangeDirectoryCommand(new PathInfo(dir + "none/")));
            Assert.True(missing.IsAborted);
            Assert.Equal(FtpReply.FileNotFound, missing.LastError.Code);
            // The missing directory fails both on the route and again after the restart from root.
            // The CWD into the test directory succeeds each time, so options.Path ends there.
            Assert.Equal(new PathInfo(dir), options.Path);
        }

        [Fact]
        public void MakesAndRemovesDirectories()
        {
            string dir = TestServer.NewDirectory("mkd");

            Assert.False(Run(new MakeDirectoryCommand(new PathInfo(dir + "abs"))).IsAborted);
            Assert.True(Directory.Exists(TestServer.Local(dir + "abs")));
            FtpCommand relative = Run(new MakeDirectoryCommand(new PathInfo("mkd/rel")));
            // A relative path is sent as given, without the trailing '/' that PathInfo adds, and
            // the server resolves it from the session's root.
            Assert.Equal(new[] { "MKD mkd/rel" }, TestServer.Sent(relative));
            Assert.True(Directory.Exists(TestServer.Local(dir + "rel")));
            FtpCommand again = Run(new MakeDirectoryCommand(new PathInfo(dir + "abs")));
            Assert.True(again.IsAborted);
            // Creating a directory that already exists is refused with 550, which reads as
            // FileNotFound.
            Assert.Equal(FtpReply.FileNotFound, again.LastError.Code);

            Assert.False(Run(new RemoveDirectoryCommand(new PathInfo(dir + "abs"))).IsAborted);
            Assert.False(Run(new RemoveDirectoryCommand(new PathInfo("mkd/rel"))).IsAborted);
            Assert.Empty(Directory.GetDirectories(TestServer.Local(dir)));
            FtpCommand missing = Run(new RemoveDirectoryCommand(new PathInfo(dir + "abs")));
            Assert.True(missing.IsAborted);
            // The error message names the normalized path with its trailing '/'.
            Assert.Contains(dir + "abs/", missing.LastError.Message);
        }

        [Fact]
        public void DeletesByNameInTheSessionPathElseByFullPath()
        {
            string dir = TestServer.NewDirectory("dele");
            File.WriteAllText(TestServer.Local(dir + "x.txt"), "x");
            File.WriteAllText(TestServer.Local("/dele-root.txt"), "x");

            FtpCommand byName = Run(new DeleteCommand(new PathWithFilter("/dele-root.txt")));
            // The file is in the session path "/", so DELE sends only its name.
            Assert.Equal(new[] { "DELE dele-root.txt" }, TestServer.Sent(byName));
            FtpCommand byPath = Run(new DeleteCommand(new PathWithFilter(dir + "x.txt")));
            // Outside the session path the full path is sent.
            Assert.Equal(new[] { "DELE " + dir + "x.txt" }, TestServer.Sent(byPath));
            Assert.False(byPath.IsAborted);
            Assert.False(File.Exists(TestServer.Local("/dele-root.txt")));
            Assert.False(File.Exists(TestServer.Local(dir + "x.txt")));

            FtpCommand missing = Run(new DeleteCommand(new PathWithFilter(dir + "x.txt")));
            Assert.True(missing.IsAborted);
            Assert.Equal(FtpReply.FileNotFound, missing.LastError.Code);
        }

        [Fact]
        public void RenamesAndReportsTheRefusalOfAMissingSource()
        {
            string dir = TestServer.NewDirectory("rename");
            File.WriteAllText(TestServer.Local(dir + "old.txt"), "r");

            FtpCommand rename = Run(new RenameCommand(new PathWithFilter(dir + "old.txt"), new PathWithFilter(dir + "new.txt")));
            Assert.False(rename.IsAborted);
            Assert.Equal("r", File.ReadAllText(TestServer.Local(dir + "new.txt")));

            FtpCommand missing = Run(new RenameCommand(new PathWithFilter(dir + "old.txt"), new PathWithFilter(dir + "other.txt")));
            Assert.True(missing.IsAborted);
            // A missing source stops the rename after RNFR, so no RNTO is sent.
            Assert.Equal(new[] { "RNFR " + dir + "old.txt" }, TestServer.Sent(missing));
            // The message is the server's reply text with its code included.
            Assert.StartsWith("550 ", missing.LastError.Message);
        }

        [Fact]
        public void ModificationTimeIsAskedOnceWithinTheCacheTime()
        {
            string dir = TestServer.NewDirectory("mdtm");
            string local = TestServer.Local(dir + "m.txt");
            File.WriteAllText(local, "m");
            DateTime written = new DateTime(2024, 1, 5, 13, 7, 0, DateTimeKind.Utc);
            // The server reports the file time set here, in UTC.
            File.SetLastWriteTimeUtc(local, written);

            ModificationTimeCommand first = session.CreateModificationTime(new PathWithFilter(dir + "m.txt"));
            Run(first);
            Assert.Equal(new[] { "MDTM " + dir + "m.txt" }, TestServer.Sent(first));
            // ModifiedTime carries no UTC kind, so the kind is set before comparing.
            Assert.Equal(written, DateTime.SpecifyKind(first.ModifiedTime, DateTimeKind.Utc));

            ModificationTimeCommand second = session.CreateModificationTime(new PathWithFilter(dir + "m.txt"));
            Run(second);
            Assert.False(second.IsAborted);
            // Within the cache time the second command is answered from the cache and sends
            // nothing.
            Assert.Empty(TestServer.Sent(second));
            Assert.Equal(first.ModifiedTime, second.ModifiedTime);

            FtpCommand missing = Run(session.CreateModificationTime(new PathWithFilter(dir + "none.txt")));
            // A missing file has no cached time, so the command asks the server and aborts.
            Assert.True(missing.IsAborted);
        }

        [Fact]
        public void ModificationTimeAcceptsFractionalSeconds()
        {
            // A zero cache time and a new cache keep the cache out of the result.
            ModificationTimeCommand command = new ModificationTimeCommand(new PathWithFilter("/f.txt"), TimeSpan.Zero, new DirectoryListingCache());
            // RunOnReplies feeds this reply instead of a server, and the fraction ".250" becomes
            // 250 milliseconds.
            TestServer.RunOnReplies(command, "213 20240105130700.250\r\n");
            Assert.False(command.IsAborted);
            Assert.Equal(new DateTime(2024, 1, 5, 13, 7, 0, 250), command.ModifiedTime);
        }

        [Fact]
        public void SiteChmodChangesTheModeOnDisk()
        {
            string dir = TestServer.NewDirectory("site");
            string local = TestServer.Local(dir + "s.txt");
            File.WriteAllText(local, "s");
            // The file is handed to the server's user so that CHMOD is allowed.
            TestServer.GiveToUser(local);

            Assert.False(Run(new SiteCommand("CHMOD 600 " + dir + "s.txt")).IsAborted);
            // Mode 600 gives the owner read and write only.
            Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(local));
            // An unknown SITE subcommand is refused, and the command aborts.
            Assert.True(Run(new SiteCommand("NOSUCH")).IsAborted);
        }

        [Fact]
        public void SystemTypeAndTransferTypes()
        {
            SystemTypeCommand system = new SystemTypeCommand();
            Run(system);
            Assert.Equal("UNIX Type: L8", system.SystemType);

            Assert.False(Run(new TransferTypeCommand(TransferTypes.ASCII)).IsAborted);
            FtpCommand binary = Run(new TransferTypeCommand(TransferTypes.BINARY));
            // BINARY goes out as TYPE I.
            Assert.Equal(new[] { "TYPE I" }, TestServer.Sent(binary));
            Assert.False(binary.IsAborted);
        }

        [Fact]
        public void RefusedProtectionLeavesTheLevelAndIsAskedAgain()
        {
            FtpCommand first = Run(session.CreateProtection(true));
            Assert.True(first.IsAborted);
            // The test server refuses PROT with 550.
            Assert.Equal((FtpReply)550, first.LastError.Code);

            FtpCommand second = Run(session.CreateProtection(true));
            // The refusal left the protection level unchanged, so the second request is sent again
            // rather than skipped.
            Assert.Equal(new[] { "PROT P" }, TestServer.Sent(second));
            Assert.True(second.IsAborted);
        }

        [Fact]
        public void NoOpAndPlainCommandsSendNothing()
        {
            foreach (FtpCommand command in new FtpCommand[] { new NoOpCommand(), new PlainCommand() })
            {
                Run(command);
                Assert.False(command.IsAborted);
                // Messages stays empty, so neither command sent or received anything.
                Assert.Equal(0, command.Messages.Count);
            }
        }
    }
}
