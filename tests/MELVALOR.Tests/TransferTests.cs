/*
 * Runs uploads and downloads through CompositeCommand in both data connection modes, and checks
 * aborts, a missing file and cancelling. It also checks ConnectionParameters on PASV and PORT
 * arguments and PortEntry on its local port range. Each transfer pairs a DataCommand from the
 * session with a transfer command that uses it. The result and any error are read from the
 * composite.
 */
using System;
using System.IO;
using System.Net;
using MELVALOR.Net;
using MELVALOR.Net.Command;
using MELVALOR.Net.DataConnection;
using MELVALOR.PathString;
using Xunit;

namespace MELVALOR.Tests
{
    public class TransferTests
    {
        /// <summary>
        /// Each test instance connects its own session, so BytesTransferred starts fresh for each
        /// test.
        /// </summary>
        readonly FtpSession session = TestServer.Connect();

        /// <summary>
        /// The composite runs the data command and the transfer together, and its IsAborted and
        /// LastError report how the pair ended.
        /// </summary>
        CompositeCommand Transfer(DataCommand data, FtpCommand transfer)
        {
            CompositeCommand command = new CompositeCommand(data, transfer);
            session.ExecuteCommand(command);
            return command;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UploadsAndDownloadsTheExactBytes(bool passive)
        {
            string dir = TestServer.NewDirectory(passive ? "pasv" : "port");
            // 300 × 1024 + 17 = 307217 bytes, an uneven size, filled from a fixed seed so each run
            // sends the same bytes.
            byte[] content = new byte[300 * 1024 + 17];
            new Random(7).NextBytes(content);

            DataCommand data = session.CreateDataCommand(passive);
            CompositeCommand upload = Transfer(data, new UploadCommand(data, new PathWithFilter(dir + "up.bin"), new MemoryStream(content)));
            Assert.False(upload.IsAborted, upload.LastError?.Message);
            Assert.Equal(content, File.ReadAllBytes(TestServer.Local(dir + "up.bin")));

            MemoryStream received = new MemoryStream();
            data = session.CreateDataCommand(passive);
            CompositeCommand download = Transfer(data, new DownloadCommand(data, new PathWithFilter(dir + "up.bin"), received));
            Assert.False(download.IsAborted);
            Assert.Equal(content, received.ToArray());
            // Both directions are counted: 2 × 307217 = 614434 bytes.
            Assert.Equal(2L * content.Length, session.BytesTransferred);
        }

        [Fact]
        public void UploadAbortedBeforeItRunsSendsNoStor()
        {
            string dir = TestServer.NewDirectory("abort");
            DataCommand data = session.CreateDataCommand(true);
            UploadCommand upload = new UploadCommand(data, new PathWithFilter(dir + "up.bin"), new MemoryStream(new byte[10]));
            // Aborted before it runs, so the composite ends aborted, STOR is never sent and no
            // file is created.
            upload.Abort();
            Assert.True(Transfer(data, upload).IsAborted);
            Assert.DoesNotContain(TestServer.Sent(upload), text => text.StartsWith("STOR"));
            Assert.False(File.Exists(TestServer.Local(dir + "up.bin")));
        }

        [Fact]
        public void MissingFileFailsWith550AndTheSessionGoesOn()
        {
            string dir = TestServer.NewDirectory("missing");
            File.WriteAllText(TestServer.Local(dir + "there.txt"), "here");

            DataCommand data = session.CreateDataCommand(true);
            // A missing file fails with 550, and LastError keeps the exact RETR line that failed.
            CompositeCommand missing = Transfer(data, new DownloadCommand(data, new PathWithFilter(dir + "none.txt"), new MemoryStream()));
            Assert.True(missing.IsAborted);
            Assert.Equal(FtpReply.FileNotFound, missing.LastError.Code);
            Assert.Equal("RETR " + dir + "none.txt", missing.LastError.Command);

            MemoryStream received = new MemoryStream();
            data = session.CreateDataCommand(true);
            // The same session still downloads after the failure.
            Assert.False(Transfer(data, new DownloadCommand(data, new PathWithFilter(dir + "there.txt"), received)).IsAborted);
            Assert.Equal("here", System.Text.Encoding.ASCII.GetString(received.ToArray()));
        }

        [Fact]
        public void CancelStopsALargeDownload()
        {
            string dir = TestServer.NewDirectory("cancel");
            // SetLength makes a 64 MiB file without writing to it. It is far larger than one
            // received chunk, so cancelling at the first chunk stops well before the end.
            const long size = 64L * 1024 * 1024;
            using (FileStream file = File.Create(TestServer.Local(dir + "large.bin")))
                file.SetLength(size);

            MemoryStream received = new MemoryStream();
            DataCommand data = session.CreateDataCommand(true);
            // Cancelling from the first DataReceived callback must end with a 426 abort and only
            // part of the data.
            data.DataReceived += delegate { session.Cancel(); };
            CompositeCommand download = Transfer(data, new DownloadCommand(data, new PathWithFilter(dir + "large.bin"), received));

            Assert.True(download.IsAborted);
            Assert.Equal((FtpReply)426, download.LastError.Code);
            Assert.True(received.Length < size);
        }

        static ConnectionParameters Parameters(IPAddress external, IPAddress overrideAddress)
        {
            // Fixed local address. The override flag is set only when an override address is
            // given, and the external address is passed through as it is.
            return new ConnectionParameters(null, IPAddress.Parse("192.0.2.7"), overrideAddress, 2048, 1, 0,
                overrideAddress != null, external, ProxyKind.None);
        }

        [Fact]
        public void PassiveRepliesAreParsed()
        {
            ConnectionParameters parameters = Parameters(null, null);
            // The numbers in parentheses are four address bytes, then the port's high and low
            // bytes: 156 × 256 + 65 = 40001.
            Assert.True(parameters.ParsePassiveReply("227 Entering Passive Mode (127,0,0,1,156,65)."));
            Assert.Equal(new IPEndPoint(IPAddress.Loopback, 156 * 256 + 65), parameters.EndPoint);
            // Spaces and odd text before the parenthesis are accepted. The port is 4 × 256 + 1 =
            // 1025.
            Assert.True(parameters.ParsePassiveReply("227 =( 10 , 1,2 ,3, 4,1)"));
            Assert.Equal(new IPEndPoint(IPAddress.Parse("10.1.2.3"), 1025), parameters.EndPoint);
            // Without parentheses the reply is rejected.
            Assert.False(parameters.ParsePassiveReply("227 Entering Passive Mode 127,0,0,1,4,1"));

            ConnectionParameters overridden = Parameters(null, IPAddress.Parse("198.51.100.1"));
            // The override address replaces the one in the reply, and the reply's port is kept.
            overridden.ParsePassiveReply("227 (10,0,0,1,4,1)");
            Assert.Equal(new IPEndPoint(IPAddress.Parse("198.51.100.1"), 1025), overridden.EndPoint);
        }

        [Fact]
        public void PortArgumentsAnnounceTheLocalOrExternalAddress()
        {
            // 40000 = 156 × 256 + 64 gives "156,64" after the local address. When an external
            // address is set, it is announced instead, so 1025 gives "4,1".
            Assert.Equal("192,0,2,7,156,64", Parameters(null, null).FormatPortCommand(40000));
            Assert.Equal("203,0,113,9,4,1", Parameters(IPAddress.Parse("203.0.113.9"), null).FormatPortCommand(1025));
        }

        [Fact]
        public void PortEntryListensOnAFreePortOfItsRange()
        {
            ConnectionParameters parameters = new ConnectionParameters(null, IPAddress.Loopback, null, 2048, 1, 0, false, null, ProxyKind.None);
            // Both ends of the range count: 40200 = 157 × 256 + 8 and 40201 gives 9. After those
            // two are taken, a third connection returns null.
            PortEntry entry = new PortEntry(40200, 40201);
            ActiveDataConnection first = entry.CreateConnection(parameters);
            ActiveDataConnection second = entry.CreateConnection(parameters);
            Assert.Equal("127,0,0,1,157,8", first.GetPortArgument());
            Assert.Equal("127,0,0,1,157,9", second.GetPortArgument());
            Assert.Null(entry.CreateConnection(parameters));
        }
    }
}
