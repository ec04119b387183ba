/*
 * Checks logon, logoff and connect failures of an FtpSession against the test server, and how
 * ServerResponse splits raw reply text into FTP replies. The logon test passes its own MessageLog
 * writer, then searches that text for each command and reply and for the masked password. The
 * failure tests expect ServerConnectException and a session that is left disconnected. The reply
 * tests call Append over and over, and each call takes one separator-ended line and returns the
 * text it has not read.
 */
using System.IO;
using MELVALOR.Log;
using MELVALOR.Net;
using MELVALOR.Net.Command;
using Xunit;

namespace MELVALOR.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void LogsOnWithGreetingHidesThePasswordAndLogsOff()
        {
            // Kept apart from the session's report writer, so the assertions below see only what
            // MessageLog wrote.
            StringWriter log = new StringWriter();
            FtpSession session = TestServer.NewSession(new SessionOptions(), new StringWriter());

            string greeting = session.Connect(TestServer.Host, TestServer.Port,
                new BasicFtpLogon(TestServer.User, TestServer.Password), new MessageLog(log));
            Assert.StartsWith("220", greeting);
            Assert.True(session.Connected);

            // QUIT must finish without being aborted and without still running before the session
            // is disconnected.
            LogoffCommand quit = new LogoffCommand(new BasicFtpLogon(TestServer.User, TestServer.Password));
            session.ExecuteCommand(quit);
            Assert.False(quit.IsAborted);
            Assert.False(quit.IsRunning);
            session.Disconnect();
            Assert.False(session.Connected);

            string text = log.ToString();
            Assert.Contains("USER " + TestServer.User, text);
            Assert.Contains("PASS ********", text);
            Assert.Contains("230 ", text);
            Assert.Contains("QUIT", text);
            Assert.Contains("221 ", text);
            // USER is logged word for word, but the password must not show up anywhere in the log.
            Assert.DoesNotContain(TestServer.Password, text);
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            FtpSession session = TestServer.NewSession(new SessionOptions(), new StringWriter());
            Assert.Throws<ServerConnectException>(() => session.Connect(TestServer.Host, TestServer.Port,
                new BasicFtpLogon(TestServer.User, "not-" + TestServer.Password), new MessageLog(new StringWriter())));
            // A refused logon must not leave the session marked as connected.
            Assert.False(session.Connected);
        }

        [Fact]
        public void DisconnectEndsTheReceiveThread()
        {
            ServerConnection connection = new ServerConnection(TestServer.Host, TestServer.Port, null, null, new SessionOptions());
            // The short poll raises TimedOut often, so a receive loop still running after
            // Disconnect would raise it again during the 200 ms wait below.
            connection.PollMillis = 20;
            int timedOut = 0;
            connection.TimedOut += delegate { timedOut++; };
            connection.Connect();
            connection.Disconnect();
            // This first pause lets a poll already under way finish before the count is taken.
            System.Threading.Thread.Sleep(100);
            int afterDisconnect = timedOut;
            System.Threading.Thread.Sleep(200);
            Assert.Equal(afterDisconnect, timedOut);
        }

        [Fact]
        public void NoServerIsAConnectError()
        {
            FtpSession session = TestServer.NewSession(new SessionOptions(), new StringWriter());
            // Port 1 has no listener on the test host, so the TCP connect fails and is reported as
            // ServerConnectException.
            Assert.Throws<ServerConnectException>(() => session.Connect(TestServer.Host, 1,
                new BasicFtpLogon(TestServer.User, TestServer.Password), new MessageLog(new StringWriter())));
        }

        [Fact]
        public void ReplyLinesWithoutCodeKeepAllTheirText()
        {
            ServerResponse response = new ServerResponse();
            string rest = "214-The following commands are recognized.\r\n ABOR ACCT\r\n XRMD\r\n214 Help OK.\r\n221";
            // FinalLineCount stays 0 until the closing "214 " line is read. The lines " ABOR ACCT"
            // and " XRMD" have no code, so they keep all their text, leading space included, under
            // 214.
            while (response.FinalLineCount == 0)
                rest = response.Append(rest, "\r\n");

            Assert.Equal((FtpReply)214, response.Code);
            Assert.Equal("The following commands are recognized.\r\n ABOR ACCT\r\n XRMD\r\nHelp OK.\r\n", response.GetLineText(214));
            // The trailing "221" has no separator, so it is never read and comes back as it is.
            Assert.Equal("221", rest);
            // With no complete line left, Append returns its input unchanged.
            Assert.Equal(rest, response.Append(rest, "\r\n"));
        }

        [Fact]
        public void ReplyCodesAreKeptPerCodeAndTheLastLineDecides()
        {
            ServerResponse response = new ServerResponse();
            // Two replies share one buffer: "150" is a complete single-line reply, and "226-"
            // opens a multi-line one.
            string rest = "150 Opening.\r\n226-Transfer\r\n226 done.\r\n";
            rest = response.Append(rest, "\r\n");
            Assert.Equal(FtpReply.FileStatusOkay, response.Code);
            Assert.True(response.HasFinalCode(FtpReply.FileStatusOkay));

            // This call reads only "226-Transfer", a continuation line, so 226 is not final until
            // the next call reads "226 done.".
            rest = response.Append(rest, "\r\n");
            Assert.False(response.HasFinalCode(FtpReply.TransferComplete));
            response.Append(rest, "\r\n");
            Assert.True(response.HasFinalCode(FtpReply.TransferComplete));
            // Final lines are counted across codes, 150 and 226, which gives 2. The 226 text joins
            // the parts after each code and its separator character.
            Assert.Equal(2, response.FinalLineCount);
            Assert.Equal("Transfer\r\ndone.\r\n", response.GetLineText(226));
        }
    }
}
