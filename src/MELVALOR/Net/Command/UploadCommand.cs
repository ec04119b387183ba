/*
 * Uploads a caller's stream to a remote file over a data channel that a separate DataCommand
 * prepares. Execute sends STOR and waits for one of the two preliminary replies. The channel then
 * sends the stream, and the final reply is checked for TransferComplete. Abort may arrive from
 * another thread at any point, and the flag kept under syncRoot lets a request made before Execute
 * stop the command before STOR goes out.
 */
using System;
using MELVALOR.Log;
using MELVALOR.PathString;

namespace MELVALOR.Net.Command
{
    /// <summary>
    /// IFtpClientのコマンド「STOR」の実装。
    /// ファイルをサーバーにアップロードします。
    /// </summary>
    internal class UploadCommand : FtpCommand
    {
        private PathWithFilter path;
        private DataCommand dataCommand;
        private System.IO.Stream stream;
        // 要求のタイミングを逃さないため、要求が通知されたことを記録しておく
        private bool abortRequested;
        /// <summary>
        /// abortRequestedを操作するときに使用する同期オブジェクト
        /// </summary>
        private object syncRoot;

        public UploadCommand(DataCommand dataCommand, PathWithFilter path, System.IO.Stream stream)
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
                // When a data channel exists it is cancelled so that a running send stops, and the
                // base Abort runs too; without a channel only the flag is set.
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
                // An abort that arrived before Execute cancels the transfer, and STOR is not sent.
                if (abortRequested)
                {
                    dataCommand.DataChannel.Cancel();
                    return false;
                }
            }

            // Relative paths are sent in relative form, and all others as the full path.
            if (path.Kind.Equals(PathKind.Relative))
            {
                command = "STOR " + path.RelativePath;
            }
            else
            {
                command = "STOR " + path.FullPath;
            }

            SendCommand(command);

            FtpReply code = response.Code;
            // Only DataConnectionAlreadyOpen and FileStatusOkay continue to the transfer.
            // FileNotFound and 553 are reported as a write failure that names the path, and every
            // other code as a general error.
            switch (code)
            {
                case FtpReply.FileNotFound:
                case (FtpReply)553:
                    lastError = new CommandError(response, command,
                        "ファイルの書込みに失敗しました。\r\n" + path.FullPath);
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

            // 送信開始
            response.Reset();
            // The preliminary reply was cleared first, so the next reply read belongs to the
            // finished transfer. A failed send is reported as a timeout, and no final reply is
            // read.
            if (!dataCommand.DataChannel.Send(stream))
            {
                lastError = new CommandError(FtpReply.NoResponse,
                    "サーバーからのレスポンスがありませんでした。\r\n"
                    + "通信はタイムアウトしました。");
                return false;
            }

            base.SendCommand(null);

            code = response.Code;
            // TransferComplete ends the upload as a success, and 426 means the connection closed
            // and the transfer stopped.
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
