/*
 * Base class for all control-connection commands. A caller starts a command with the public Run,
 * which fixes the timeout and stores the stream, encoding and session before calling the
 * subclass's Execute. Execute talks to the server through SendCommand, which writes one line and
 * waits for the reply in response. A false result from Execute marks the command as errored, and
 * isComplete is set either way, while composite commands pass their stored state on to children
 * through RunChild.
 */
namespace MELVALOR.Net.Command {
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// <para>コマンドの実行と、コマンドの送信</para>
    /// </summary>
    internal abstract partial class FtpCommand {
        /// <summary>
        /// メッセージを送信したときに発生します
        /// </summary>
        internal event MessageSendHandler Sent {
            add { this.handlerSend += value; }
            remove { this.handlerSend -= value; }
        }
        /// <summary>
        /// メッセージを受信したときに発生します
        /// </summary>
        internal event MessageReceiveHandler Received {
            add { this.handlerReceive += value; }
            remove { this.handlerReceive -= value; }
        }
        /// <summary>
        /// 失敗したときのエラー
        /// </summary>
        public CommandError LastError {
            get { return this.lastError; }
        }
        protected void OnMessageReceived(MessageArgs e) {
            // Each received message is queued on Messages before listeners hear of it, so the
            // queue holds the whole exchange even when no handler is attached.
            this.Messages.Enqueue(new MessageQueue.QueuedMessage(
                MessageQueue.QueuedMessage.MessageKind.Receive, e));
            if(this.handlerReceive != null) {
                this.handlerReceive(this, e);
            }
        }
        /// <summary>
        /// コマンドを中止済みにします
        /// </summary>
        public virtual void Abort() {
            this.isErrorOrAbort = true;
        }
        /// <summary>
        /// 制御コネクションのストリームでコマンドを一度実行します
        /// </summary>
        /// <param name="timeoutSeconds">応答を待つ秒数。0なら既定値</param>
        public void Run(Stream stream, Encoding encoding, SessionOptions session, int timeoutSeconds) {
            // A timeout of 0 selects TIMEOUT_MSEC; otherwise seconds become milliseconds, so 30
            // gives 30000.
            this.timeoutMSec = timeoutSeconds == 0 ? TIMEOUT_MSEC : timeoutSeconds * 1000;
            this.Run(stream, encoding, session);
        }
        /// <summary>
        /// 子コマンドを、このコマンドと同じストリーム、エンコーディング、セッション、タイムアウトで実行します
        /// </summary>
        protected void RunChild(FtpCommand command) {
            // The child inherits the parent's timeout, so nested waits use the same limit.
            command.timeoutMSec = this.timeoutMSec;
            command.Run(this.stream, this.encoding, this.session);
        }
        private void Run(Stream stream, Encoding encoding, SessionOptions session) {
            // These are stored before Execute runs because SendCommand and RunChild read them.
            this.stream = stream;
            this.encoding = encoding;
            this.session = session;
            if(!this.Execute()) {
                this.isErrorOrAbort = true;
            }
            // Set even after a failure, so completion means only that Execute has returned.
            this.isComplete = true;
        }
        protected bool SendCommand(string command) {
            return this.SendCommand(command, null);
        }
        /// <summary>
        /// コマンドを送信して、応答を待ちます。nullなら何も送信せずに待ちます
        /// </summary>
        /// <param name="displayCommand">メッセージとして通知する文字列。nullならcommand</param>
        /// <returns>応答がなければfalse。応答コードは10001になります</returns>
        protected bool SendCommand(string command, string displayCommand) {
            bool sent = true;
            if(command != null) {
                byte[] data = this.encoding.GetBytes(command + EOL);
                try {
                    this.stream.Write(data, 0, data.Length);
                } catch {
                    sent = false;
                }
                this.OnMessage(new MessageArgs(displayCommand == null ? command : displayCommand, MessageTypes.Send));
            }
            if(sent && this.WaitResponse()) {
                return true;
            }
            // An unsent command or a missing reply leaves response with code NoResponse, built
            // from the previous response. Callers such as CommandListQuery test for that code.
            this.response = new ServerResponse(this.response, FtpReply.NoResponse);
            return false;
        }
    }
}
