/*
 * Sets up a passive-mode data connection. PASV is sent, and the address in the 227 reply is parsed
 * into the shared ConnectionParameters. A PassiveDataConnection built from those settings then
 * connects to that address. On success the channel's Progress and DataSent events are routed to
 * the handlers inherited from DataCommand.
 */
using System;
using MELVALOR.Net.DataConnection;

namespace MELVALOR.Net.Command
{
    /// <summary>
    /// IFtpClientコマンド「PASV」の実装。
    /// PASV接続を行います。
    /// </summary>
    internal class PassiveCommand : DataCommand
    {
        public PassiveCommand(MELVALOR.Net.DataConnection.ConnectionParameters settings)
            : base(settings)
        {
        }

        #region IFTPCommand メンバ

        protected override bool Execute()
        {
            string command;
            // 送信する文字列
            command = "PASV";

            SendCommand(command);

            string reply;
            FtpReply code;
            code = response.Code;

            // Any reply other than 227 ends the command; NoResponse gets a timeout message and
            // other codes the default error.
            if (code != (FtpReply)227)
            {
                if (code != FtpReply.NoResponse)
                {
                    lastError = new CommandError(response, command);
                    return false;
                }

                lastError = new CommandError(response, command,
                    "サーバーからのレスポンスがありませんでした。\r\n"
                    + "通信はタイムアウトしました。");
                return false;
            }

            reply = response.Text;
            // The parsed endpoint is stored in settings, and the new channel reads it from there.
            settings.ParsePassiveReply(reply);
            dataChannel = new PassiveDataConnection(settings);

            // A failed connect records an error that carries no server reply.
            if (!dataChannel.Connect())
            {
                lastError = new CommandError((FtpReply)10003, "データコネクションの接続に失敗しました");
                return false;
            }

            dataChannel.Progress += new DataEventHandler(OnProgress);
            dataChannel.DataSent += new DataEventHandler(OnDataSent);
            return true;
        }

        #endregion
    }
}
