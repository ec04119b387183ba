/*
 * Runs the logoff exchange that the IFtpLogon describes. Each call to Exit yields one command, the
 * reply text is fed into the next call, and the loop ends when Exit reports that no command
 * follows.
 */
namespace MELVALOR.Net.Command
{
    /// <summary>
    /// ログオフコマンド「QUIT」
    /// </summary>
    internal class LogoffCommand : FtpCommand
    {
        private IFtpLogon logon;

        /// <summary>
        /// Always true, so the receive loop in ServerConnection stops after this command finishes.
        /// </summary>
        public override bool IsBusy { get { return true; } }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="logon">認証クラスのインスタンス。テンプレートパターン。</param>
        public LogoffCommand(IFtpLogon logon)
        {
            this.logon = logon;
        }

        protected override bool Execute()
        {
            string responseText = null;
            string command;
            bool haveNext;

            do
            {
                // The first call gets a null reply text.
                haveNext = logon.Exit(responseText, out command);
                if (SendCommand(command))
                {
                    responseText = response.Text;
                }
                else
                {
                    lastError = new CommandError(response, string.Empty,
                        "サーバーからのレスポンスがありませんでした。\r\n"
                        + "通信はタイムアウトしました。");
                    return false;
                }

                // A command that got no reply text ends the logoff as a failure.
                if (responseText == null)
                    return false;
            }
            while (haveNext);
            
            return true;
        }
    }
}
