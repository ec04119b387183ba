/*
 * Removes a remote directory with RMD and maps the reply code to success or to a CommandError
 * whose message names the path.
 */
using System;
using MELVALOR.PathString;

namespace MELVALOR.Net.Command
{
    /// <summary>
    /// IFtpClientコマンド「RMD」の実装
    /// </summary>
    internal class RemoveDirectoryCommand : FtpCommand
    {
        private readonly PathInfo path;

        public RemoveDirectoryCommand(PathInfo path)
        {
            this.path = path;
        }

        protected override bool Execute()
        {
            string command;

            // Relative paths are sent in relative form, and all others as the full path.
            if (path.Kind.Equals(PathKind.Relative))
            {
                command = "RMD " + path.RelativePath;
            }
            else
            {
                command = "RMD " + path.FullPath;
            }

            SendCommand(command);

            switch (response.Code)
            {
                // Complete and 257 both count as success.
                case FtpReply.Complete:
                case (FtpReply)257:
                    return true;
                // FileNotFound is reported as a file or folder that is missing or cannot be
                // accessed.
                case FtpReply.FileNotFound:
                    lastError = new CommandError(response, command, "ファイル又は、フォルダの削除に失敗しました。\r\nファイル又は、フォルダ " + path.FullPath + " は存在しないか、アクセスできない状態です。");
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
