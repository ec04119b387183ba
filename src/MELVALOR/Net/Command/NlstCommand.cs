using System;

namespace MELVALOR.Net.Command
{
	internal class NlstCommand : FtpCommand
	{
		private readonly DataCommand dataCommand;
		private readonly System.IO.MemoryStream stream;
		private readonly PathString.FtpPath fileOrDirectoryName;
		private readonly string directoryPath;

		public NlstCommand(DataCommand dataCommand, string directoryPath, PathString.FtpPath fileOrDirectoryName)
		{
			this.dataCommand = dataCommand;
			stream = new System.IO.MemoryStream();
			this.fileOrDirectoryName = fileOrDirectoryName;
			this.directoryPath = directoryPath;
		}

		//NLST は名前だけではなく、付加情報も返すかもしれないことに注意。
		protected override bool ReceiveListing()
		{
			// The argument starts as the directory path plus the raw path, and the two checks
			// below may narrow it; when both match, the second wins and only the directory path is
			// sent.
			string command = "NLST " + directoryPath + " " + fileOrDirectoryName.rawPath;
			// A filter whose directory is the current one sends just its file name, so the server
			// applies it inside the directory path.
			if (fileOrDirectoryName is PathString.PathWithFilter && fileOrDirectoryName.directory.Equals(PathKind.Current))
				command = "NLST " + directoryPath + " " + fileOrDirectoryName.fileName;
			if (fileOrDirectoryName is PathString.PathInfo && fileOrDirectoryName.Equals(PathKind.Current))
				command = "NLST " + directoryPath;

			Execute(command);

			//125 data connection already open; transfer starting

			//150 データコネクション使用確立前に125レスポンス

			switch (connection.Code)
			{
				// Both 125 and 150 mean the transfer is starting, so they share the receive path.
				case ReplyCode.DataConnectionAlreadyOpen:
				case ReplyCode.FileStatusOkay:

					// The data link must be fully up before reading the listing from it.
					connection.WaitDataConnection();

					//ダウンロード開始。
					if (!dataCommand.DataChannel.ReceiveData(stream))
					{
						lastError = new Net.CommandError(ReplyCode.Timeout, "サーバーからのレスポンスがありませんでした。\r\n通信はタイムアウトしました。");
						return false;
					}

					// Reads the closing reply that follows the data transfer; only 250 counts as
					// success.
					base.Execute(null);

					//250 正常にファイルをダウンロードが終了し、ファイル操作が完了。

					switch (connection.Code)
					{
						case ReplyCode.FileActionCompleted:
							return true;

						case ReplyCode.Timeout:
							lastError = new Net.CommandError(connection, command, "サーバーからのレスポンスがありませんでした。\r\n通信はタイムアウトしました。");
							return false;

						default:
							lastError = new Net.CommandError(connection, command);
							return false;
					}
			}

//			以下、エラー。

//			425 データコネクション使用不可

//			426 データコネクションは確立されたが、ファイル操作が完了せず (エラー)

//			450 ファイル操作は完了しなかった。

			if (connection.Code == ReplyCode.Timeout)
			{
				lastError = new Net.CommandError(connection, command, "サーバーからのレスポンスがありませんでした。\r\n通信はタイムアウトしました。");
				return false;
			}

			lastError = new Net.CommandError(connection, command);

			return false;
		}
	}
}
