/*
 * Sends HELP, optionally with an argument, and on a 211 or 214 reply collects the command names
 * from the body of the multi-line reply. Any other reply becomes LastError and Execute returns
 * false, which FtpCommand turns into an aborted command.
 */
using System;
using System.Collections;

namespace MELVALOR.Net.Command
{
    /// <summary>
    /// コマンド「HELP」で、サーバーで実行可能なコマンドの一覧を取得します。
    /// </summary>
    internal class CommandListQuery : FtpCommand
    {
        private readonly string argument;
        private string[] commands;

        /// <summary>
        /// 応答の最初と最後の行の間に並んだコマンド名
        /// </summary>
        public string[] Commands
        {
            get { return commands; }
        }

        public CommandListQuery()
            : this(null)
        {
        }

        /// <param name="argument">HELPの引数</param>
        public CommandListQuery(string argument)
        {
            this.argument = argument;
        }

        protected override bool Execute()
        {
            // A null argument sends a bare HELP.
            string command = argument == null ? "HELP" : "HELP " + argument;
            SendCommand(command);

            // 211 and 214 carry the list; any other code is a refusal.
            switch (response.Code)
            {
                case (FtpReply)211:
                case (FtpReply)214:
                    break;
                // SendCommand sets this code when nothing was sent or no reply arrived, so this
                // case gets a timeout message instead of the empty reply text.
                case FtpReply.NoResponse:
                    lastError = new CommandError(response, command,
                        "サーバーからのレスポンスがありませんでした。\r\n"
                        + "通信はタイムアウトしました。");
                    return false;
                default:
                    lastError = new CommandError(response, command);
                    return false;
            }

            string[] lines = response.GetLineText((int)response.Code).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            ArrayList names = new ArrayList();
            // The first and last lines carry the reply code and text, so only the lines between
            // them are split on spaces. With fewer than three lines the result is an empty array.
            // For example, three lines whose middle one is " USER PASS  LIST" give USER, PASS and
            // LIST.
            for (int i = 1; i < lines.Length - 1; i++)
            {
                names.AddRange(lines[i].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            }
            commands = (string[])names.ToArray(typeof(string));
            return true;
        }
    }
}
