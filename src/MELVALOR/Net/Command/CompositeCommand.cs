/*
 * Runs its child commands in order through RunChild, so they share this command's stream,
 * encoding, session and timeout. It passes their message events on to its own listeners, and when
 * it is aborted, its children are aborted as well.
 */
namespace MELVALOR.Net.Command {
    using System;

    internal partial class CompositeCommand {
        /// <summary>
        /// 子コマンドを順に、このコマンドの制御コネクションで実行します。
        /// 失敗した子コマンドで止まり、そのエラーをこのコマンドのエラーにします
        /// </summary>
        protected override bool Execute() {
            foreach(FtpCommand command in this.commands) {
                // Handlers are attached only while the child runs, so the child's sent and
                // received messages reach this command's listeners. They are detached afterwards
                // so the child keeps no reference to this command.
                command.Sent += new MessageSendHandler(this.Command_MessageSent);
                command.Received += new MessageReceiveHandler(this.Command_MessageReceived);
                this.RunChild(command);
                command.Sent -= new MessageSendHandler(this.Command_MessageSent);
                command.Received -= new MessageReceiveHandler(this.Command_MessageReceived);
                if(command.IsAborted) {
                    // The child's error becomes this command's error, and the remaining children
                    // never run.
                    this.lastError = command.LastError;
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 子コマンドも中止します
        /// </summary>
        public override void Abort() {
            foreach(FtpCommand command in this.commands) {
                command.Abort();
            }
            base.Abort();
        }
    }
}
