/*
 * Sets the protection level of the data connection with PROT P or PROT C. The shared
 * ProtectionState remembers the level last accepted. A request for the level already in force
 * therefore returns success without contacting the server.
 */
using MELVALOR.Net.DataConnection;

namespace MELVALOR.Net.Command
{
    /// <summary>
    /// IFtpClientのコマンド「PROT」の実装。
    /// データコネクションの保護レベルを設定します。
    /// </summary>
    internal class ProtectionCommand : FtpCommand
    {
        /// <summary>
        /// Shared with the session, and updated here once the server accepts the new level.
        /// </summary>
        private FtpSession.ProtectionState state;
        private bool isPrivate;

        public ProtectionCommand(FtpSession.ProtectionState state, bool isPrivate)
        {
            this.state = state;
            this.isPrivate = isPrivate;
        }

        #region IFTPCommand メンバ

        protected override bool Execute()
        {

            // The None level set at session start matches neither check, so the first request
            // always sends PROT.
            if (isPrivate && state.Level == FtpSession.ProtectionLevel.Private)
                return true;
            if (!isPrivate && state.Level == FtpSession.ProtectionLevel.Clear)
                return true;

            string command;
            command = "PROT";
            if (isPrivate)
                command += " P";
            else
                command += " C";

            SendCommand(command);

            FtpReply code;
            code = response.Code;

            if (code != FtpReply.ActionCompleted)
            {
                if (code == FtpReply.NoResponse) {
                	lastError = new CommandError(response, command,
                    "サーバーからのレスポンスがありませんでした。\r\n"
                    + "通信はタイムアウトしました。");
        			return false;
                }
                
                lastError = new CommandError(response, command);
                return false;
            }
            
            // The state changes only after ActionCompleted, so a refused or unanswered PROT leaves
            // the previous level in place.
            if (isPrivate)
            	state.Level = FtpSession.ProtectionLevel.Private;
            else
                state.Level = FtpSession.ProtectionLevel.Clear;
                
            return true;
        }

        #endregion
    }
}
