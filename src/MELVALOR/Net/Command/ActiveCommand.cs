/*
 * Prepares an active-mode data connection. The port entry creates the local data channel, and its
 * address and port go to the server in a PORT command. Once the server accepts, the command waits
 * until the channel reports a connection. The channel's Progress and DataSent events are then
 * routed to the handlers inherited from DataCommand.
 */
using System;
using MELVALOR.Net.DataConnection;
using System.Threading;

namespace MELVALOR.Net.Command
{
    /// <summary>
    /// IFtpClientのコマンド「PORT」の実装。
    /// ACTIVE接続を行います。
    /// </summary>
    internal class ActiveCommand : DataCommand
    {
        public ActiveCommand(MELVALOR.Net.DataConnection.ConnectionParameters settings)
            : base(settings)
        {
        }

        #region IFTPCommand メンバ

        protected override bool Execute()
        {
            // A null channel means the local port could not be prepared, and no PORT is sent in
            // that case.
            dataChannel = settings.portEntry.CreateConnection(settings);
            if (dataChannel == null)
            {
                lastError = new CommandError((FtpReply)10002, "Activeポートの準備に失敗しました");
                return false;
            }

            // 送信する文字列
            string command;
            // The channel from the port entry is cast to ActiveDataConnection, which formats the
            // PORT argument.
            command = "PORT " + ((ActiveDataConnection)dataChannel).GetPortArgument();

            SendCommand(command);

            FtpReply code;
            code = response.Code;

            switch (code)
            {
                // A 500 reply gets a message saying the address announced by PORT may have been a
                // local one.
                case (FtpReply)500:
                    lastError = new CommandError(
                        response, command, "送信コマンドはサーバーに拒否されました。PORTコマンドによってローカルアドレスが通知された可能性があります。" + response.Text);
                    return false;
                // Polls IsConnected every 10 ms and returns success only after the server has
                // connected to the channel; the event handlers are attached only on this path.
                case FtpReply.ActionCompleted:
                    // 準備完了するまで待つ
                    while (!dataChannel.IsConnected)
                        System.Threading.Thread.Sleep(10);
                    dataChannel.Progress += new DataEventHandler(OnProgress);
                    dataChannel.DataSent += new DataEventHandler(OnDataSent);
                    return true;
            }

            if (code == FtpReply.NoResponse)
            {
                lastError = new CommandError(
                response, command,
                "サーバーからのレスポンスがありませんでした。\r\n"
                + "通信はタイムアウトしました。");
                return false;
            }

            lastError = new CommandError(response, command);
            return false;
        }

        #endregion
    }
}
