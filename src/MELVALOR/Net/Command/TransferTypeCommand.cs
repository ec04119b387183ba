namespace MELVALOR.Net.Command
{
    /// <summary>
    /// IFtpClientコマンド「TYPE」の実装
    /// 転送モードを指定します。
    /// </summary>
    internal class TransferTypeCommand : FtpCommand
    {
        /// <summary>
        /// Fixed at construction, so each instance requests one type.
        /// </summary>
        private readonly TransferTypes transferType;

        public TransferTypeCommand(TransferTypes transferType)
        {
            this.transferType = transferType;
        }

        #region IFTPCommand メンバ

        protected override bool Execute()
        {
            // 送信する文字列
            string command = string.Empty;

            switch (transferType)
            {
                case TransferTypes.ASCII:
                    command = "TYPE A";
                    break;
                case TransferTypes.BINARY:
                    command = "TYPE I";
                    break;
            }

            SendCommand(command);

            switch (response.Code)
            {
                case FtpReply.ActionCompleted:
                    // コマンドOK。
                    break;
                case FtpReply.NoResponse:
                    lastError = new CommandError(response, command,
                        "サーバーからのレスポンスがありませんでした。\r\n"
                        + "通信はタイムアウトしました。");
                    return false;
                default:
                    lastError = new CommandError(response, command);
                    return false;
            }
            return true;
        }

        #endregion
    }
}
