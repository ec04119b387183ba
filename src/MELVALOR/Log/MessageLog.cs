/*
 * Writes each message sent or received on the control connection to a TextWriter as one line,
 * skipping empty text.
 */
using System.IO;
using MELVALOR.Net;

namespace MELVALOR.Log
{
    /// <summary>
    /// 制御コネクションで送受信したメッセージのログ
    /// </summary>
    internal class MessageLog
    {
        readonly TextWriter writer;

        public MessageLog(TextWriter writer)
        {
            this.writer = writer;
        }

        /// <summary>
        /// メッセージを一行ずつ書き込みます。
        /// </summary>
        public void Write(MessageArgs e)
        {
            if (e.Text.Length == 0)
                return;
            // Locking on the writer keeps lines from concurrent callers whole. Reporter locks the
            // same way, so the two can share one writer without mixing lines.
            lock (writer)
            {
                // Trailing CR and LF are stripped because WriteLine adds its own line end.
                writer.WriteLine(e.Text.TrimEnd('\r', '\n'));
            }
        }
    }
}
