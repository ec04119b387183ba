/*
 * Renames a remote entry in two steps: RNFR with the full source path, then RNTO with the full
 * destination path. RNTO is sent only after RNFR has been answered with 350.
 */
using MELVALOR.PathString;

namespace MELVALOR.Net.Command
{
    /// <summary>
    /// IFtpClientコマンド「RNFR」「RNTO」の実装。
    /// </summary>
    internal class RenameCommand : FtpCommand
    {
        readonly FtpPath source;
        readonly FtpPath destination;

        public RenameCommand(FtpPath source, FtpPath destination)
        {
            this.source = source;
            this.destination = destination;
        }

        protected override bool Execute()
        {
            if (!Send("RNFR " + source.FullPath, (FtpReply)350))
                return false;
            // Clearing the response makes the RNTO reply judged on its own, without lines left
            // over from RNFR.
            response.Reset();
            return Send("RNTO " + destination.FullPath, FtpReply.Complete);
        }

        /// <summary>
        /// commandを送信し、応答コードがexpectedでなければエラーを記録します。
        /// </summary>
        private bool Send(string command, FtpReply expected)
        {
            SendCommand(command);
            // Any code other than the expected one is an error, and NoResponse gets a timeout
            // message.
            if (response.Code == expected)
                return true;
            if (response.Code == FtpReply.NoResponse)
            {
                lastError = new CommandError(response, command,
                    "サーバーからのレスポンスがありませんでした。\r\n"
                    + "通信はタイムアウトしました。");
                return false;
            }
            lastError = new CommandError(response, command);
            return false;
        }
    }
}
