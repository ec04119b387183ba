using System;
using System.IO;
using System.Linq;
using System.Text;
using MELVALOR.Log;
using MELVALOR.Net;
using MELVALOR.Net.Command;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MELVALOR.Tests
{
    /// <summary>
    /// The vsftpd that server/start.sh runs, read from the same environment variables.
    /// </summary>
    internal static class TestServer
    {
        public static readonly string Host = Setting("FTP_HOST", "127.0.0.1");
        public static readonly int Port = int.Parse(Setting("FTP_PORT", "2121"));
        public static readonly string User = Setting("FTP_USER", "melvalor");
        public static readonly string Password = Setting("FTP_PASSWORD", "melvalor-pass");
        public static readonly string Root = Setting("FTP_ROOT", "/var/tmp/melvalor-ftp");

        static string Setting(string name, string fallback)
        {
            return Environment.GetEnvironmentVariable(name) ?? fallback;
        }

        public static FtpSession NewSession(SessionOptions options, TextWriter reports)
        {
            return new FtpSession(new PortEntry(40000, 40199), new Reporter(reports), options);
        }

        public static FtpSession Connect(SessionOptions options = null, TextWriter reports = null)
        {
            FtpSession session = NewSession(options ?? new SessionOptions(), reports ?? new StringWriter());
            session.Connect(Host, Port, new BasicFtpLogon(User, Password), new MessageLog(new StringWriter()));
            return session;
        }

        /// <summary>
        /// Makes an empty directory on the server's disk that the FTP user may write in, and gives
        /// its path as the server sees it ("/name/").
        /// </summary>
        public static string NewDirectory(string name)
        {
            string local = Local("/" + name);
            if (Directory.Exists(local))
                Directory.Delete(local, true);
            Directory.CreateDirectory(local);
            File.SetUnixFileMode(local, (UnixFileMode)0x1FF);
            return "/" + name + "/";
        }

        /// <summary>
        /// Gives a file on the server's disk to the FTP user.
        /// </summary>
        public static void GiveToUser(string local)
        {
            System.Diagnostics.Process.Start("chown", new[] { User, local }).WaitForExit();
        }

        /// <summary>
        /// The disk path of a path on the server.
        /// </summary>
        public static string Local(string serverPath)
        {
            return Root + serverPath;
        }

        /// <summary>
        /// The texts that the command sent to the server.
        /// </summary>
        public static string[] Sent(FtpCommand command)
        {
            return command.Messages.Drain()
                .Where(m => m.Kind == MessageQueue.QueuedMessage.MessageKind.Send)
                .Select(m => m.Args.Text).ToArray();
        }

        /// <summary>
        /// Runs the command on a control stream that reads the given replies and drops what is
        /// written.
        /// </summary>
        public static void RunOnReplies(FtpCommand command, string replies)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            command.Run(new ReplyStream(replies), Encoding.ASCII, new SessionOptions(), 1);
        }

        class ReplyStream : MemoryStream
        {
            public ReplyStream(string replies) : base(Encoding.ASCII.GetBytes(replies)) { }
            public override void Write(byte[] buffer, int offset, int count) { }
        }

        static MessageQueue.QueuedMessage[] Drain(this MessageQueue queue)
        {
            MessageQueue.QueuedMessage[] messages = new MessageQueue.QueuedMessage[queue.Count];
            for (int i = 0; i < messages.Length; i++)
                messages[i] = queue.Dequeue();
            return messages;
        }
    }
}
