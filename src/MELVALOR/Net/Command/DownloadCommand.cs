/*
 * Downloads one remote file into a caller's stream over a data channel that a separate DataCommand
 * prepares. Execute sends RETR and continues only on one of the two preliminary replies. It then
 * lets the channel receive into the stream and checks the final reply for TransferComplete. Abort
 * may come from another thread at any time, and the abortRequested flag held under syncRoot keeps
 * an early request from being lost.
 */
using System;
using MELVALOR.Log;
using MELVALOR.PathString;

namespace MELVALOR.Net.Command
{
    /// <summary>
    /// IFtpClientのコマンド「RETR」の実装。
    /// ファイルを読み出し、ダウンロードを行います。
    /// </summary>
    internal class DownloadCommand : FtpCommand
    {
        private PathWithFilter path;
        private DataCommand dataCommand;
        private System.IO.Stream stream;
        /// <summary>
        /// Set by Abort and read at the start of Execute, with syncRoot held in both places.
        /// </summary>
        private bool abortRequested;
        private object syncRoot;

        public DownloadCommand(DataCommand dataCommand, PathWithFilter path, System.IO.Stream stream)
        {
            this.dataCommand = dataCommand;
            this.path = path;
            this.stream = stream;
            syncRoot = new object();
        }

        /// <summary>
        /// The request is recorded even when no data channel exists yet, so Execute can stop
        /// before the transfer starts.
        /// </summary>
        public override void Abort()
        {
            lock (syncRoot)
            {
                // When a channel exists it is cancelled, which stops a transfer already under way,
                // and the base Abort runs as well; otherwise only the flag is set.
                if (dataCommand.DataChannel != null)
                {
                    dataCommand.DataChannel.Cancel();

                    base.Abort();
                }
                // 要求を記録
                abortRequested = true;
            }
        }

        protected override bool Execute()
        {
            string command;

            lock (syncRoot)
            {
                // An abort that arrived before Execute cancels the transfer, and RETR is not sent.
                if (abortRequested)
                {
                    dataCommand.DataChannel.Cancel();
                    return false;
                }
            }

            // Relative paths are sent in relative form, and all others as the full path.
            if (path.Kind.Equals(PathKind.Relative))
            {
                command = "RETR " + path.RelativePath;
            }
            else
            {
                command = "RETR " + path.FullPath;
            }

            SendCommand(command);

            FtpReply code = response.Code;
            // Only DataConnectionAlreadyOpen and FileStatusOkay lead on to the transfer. Every
            // other code, FileNotFound and NoResponse included, records an error and ends the
            // command before any data is read.
            switch (code)
            {
                case FtpReply.FileNotFound:
                    lastError = new CommandError(response, command,
                        "ファイルの読み出しに失敗しました。\r\n" + path.FullPath);
                    return false;
                case FtpReply.NoResponse:
                    lastError = new CommandError(response, command,
                        "サーバーからのレスポンスがありませんでした。\r\n"
                        + "通信はタイムアウトしました。");
                    return false;
                default:
                    lastError = new CommandError(response, command);
                    return false;
                case FtpReply.DataConnectionAlreadyOpen:
                case FtpReply.FileStatusOkay:
                    break;
            }

            // 受信開始
            response.Reset();
            // The preliminary reply was cleared just before this call, so the next reply read
            // belongs to the finished transfer. A false result from the channel is reported as a
            // timeout, and no final reply is read.
            if (!dataCommand.DataChannel.Receive(stream))
            {
                lastError = new CommandError(FtpReply.NoResponse,
                    "サーバーからのレスポンスがありませんでした。\r\n"
                    + "通信はタイムアウトしました。");
                return false;
            }

            base.SendCommand(null);
            code = response.Code;
            // This reply closes the transfer. TransferComplete is success, 426 means the
            // connection was closed and the transfer stopped, and any other code is a general
            // error.
            switch (code)
            {
                case FtpReply.TransferComplete:
                    return true;
                case (FtpReply)426:
                    lastError = new CommandError(response, command,
                        "コネクションが閉じられ、データ転送を中止しました。\r\n"
                        + path.FullPath);
                    return false;
                case FtpReply.NoResponse:
                    lastError = new CommandError(response, command,
                        "サーバーからのレスポンスがありませんでした。\r\n"
                        + "通信はタイムアウトしました。");
                    return false;
                default:
                    lastError = new CommandError(response, command);
                    return false;
            }
        }
    }
}
