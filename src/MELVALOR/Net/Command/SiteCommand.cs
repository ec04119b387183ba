/*
 * Sends SITE with the caller's argument and accepts ActionCompleted or Complete as success. Any
 * other code records a CommandError, with a timeout message for NoResponse.
 */
namespace MELVALOR.Net.Command
{
    /// <summary>
    /// IFtpClientコマンド「SITE」の実装
    /// </summary>
    internal class SiteCommand : FtpCommand
    {
        private readonly string argument;

        public SiteCommand(string argument)
        {
            this.argument = argument;
        }

        #region IFTPCommand メンバ

        protected override bool Execute()
        {
            string command;
            // The argument is appended unchanged after a single space.
            command = "SITE " + argument;

            SendCommand(command);

            switch (response.Code)
            {
                case FtpReply.ActionCompleted:
                case FtpReply.Complete:
                    return true;
                case FtpReply.NoResponse:
                    lastError = new CommandError(response, command,
                        "サーバーからのレスポンスがありませんでした。\r\n"
                        + "通信はタイムアウトしました。");
                    return false;
                default:
                    lastError = new CommandError(response, command);
                    return false;
            }
        }

        #endregion
    }
}
