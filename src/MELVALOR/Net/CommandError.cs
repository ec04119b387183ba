/*
 * Holds the reply code, command text and message for a failed command. Also defines the exception
 * for a failed connection or logon, which the example program catches.
 */
using System;
using MELVALOR.Net.Command;

namespace MELVALOR.Net
{
    /// <summary>
    /// コマンドが失敗したときの、応答コードとメッセージ
    /// </summary>
    internal class CommandError
    {
        public readonly FtpReply Code;
        public readonly string Command;
        public readonly string Message;

        /// <summary>
        /// サーバーの応答をそのままメッセージにします。
        /// </summary>
        public CommandError(ServerResponse response, string command)
            : this(response, command, response.Text)
        {
        }

        public CommandError(ServerResponse response, string command, string message)
        {
            this.Code = response.Code;
            this.Command = command;
            this.Message = message;
        }

        /// <summary>
        /// For failures that are not tied to a sent command; Command is then empty rather than
        /// null.
        /// </summary>
        public CommandError(FtpReply code, string message)
        {
            this.Code = code;
            this.Command = string.Empty;
            this.Message = message;
        }
    }

    /// <summary>
    /// サーバーへの接続、またはログオンに失敗したときの例外
    /// </summary>
    internal class ServerConnectException : Exception
    {
    }
}
