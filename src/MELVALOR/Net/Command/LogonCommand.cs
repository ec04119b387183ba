/*
 * Sends one logon step. The message event shows displayCommand instead of the real command text
 * when one is given.
 */
namespace MELVALOR.Net.Command {
    using System;

    internal partial class LogonCommand {
        /// <summary>
        /// commandを送信して応答を待ちます。displayCommandがnullでなければ、メッセージとログにはそれを表示します
        /// </summary>
        /// <returns>応答がなければfalse</returns>
        private bool Login(string command, string displayCommand) {
            return this.SendCommand(command, displayCommand);
        }
    }
}
