/*
 * Creates a remote directory with MKD and turns the reply code into success or a CommandError
 * whose message names the path.
 */
using System;

namespace MELVALOR.Net.Command
{
    /// <summary>
    /// IFtpClientコマンド「MKD」の実装
    /// </summary>
    internal class MakeDirectoryCommand : FtpCommand
    {
        private readonly MELVALOR.PathString.PathInfo path;

        public MakeDirectoryCommand(MELVALOR.PathString.PathInfo path)
        {
            this.path = path;
        }

        protected override bool Execute()
        {
            string command;

            // Relative paths are sent in relative form, and all others as the full path.
            if (path.Kind.Equals(PathKind.Relative))
            {
                command = "MKD " + path.RelativePath;
            }
            else
            {
                command = "MKD " + path.FullPath;
            }

            SendCommand(command);

            switch (response.Code)
            {
                // Both Complete and 257 count as success; 257 is the standard reply for a created
                // directory.
                case FtpReply.Complete:
                case (FtpReply)257:
                    return true;
                case FtpReply.FileNotFound:
                    lastError = new CommandError(response, command, "存在しないディレクトリを参照しようとしました。\r\n" + path.FullPath);
                    return false;
                // A 521 reply is reported as a directory that already exists.
                case (FtpReply)521:
                    lastError = new CommandError(response, command, "ディレクトリを作成できません。ディレクトリはすでに存在します。\r\n" + path.FullPath);
                    return false;
                // No reply within the timeout gets a timeout message, and any other code gets the
                // default error text.
                case FtpReply.NoResponse:
                    lastError = new CommandError(response, command, "サーバーからのレスポンスがありませんでした。\r\n通信はタイムアウトしました。");
                    return false;
                default:
                    lastError = new CommandError(response, command);
                    return false;
            }
        }
    }
}
