using System;

namespace MELVALOR.Net.Command
{
	internal class NlstCommand : FtpCommand
	{
		private readonly DataCommand dataCommand;
		private readonly System.IO.MemoryStream stream;
		private readonly PathString.FtpPath fileOrDirectoryName;
		private readonly string listOption;

		public NlstCommand(DataCommand dataCommand, string listOption, PathString.FtpPath fileOrDirectoryName)
		{
			this.dataCommand = dataCommand;
			stream = new System.IO.MemoryStream();
			this.fileOrDirectoryName = fileOrDirectoryName;
			this.listOption = listOption;
		}

		/// <summary>
		/// 受信した一覧
		/// </summary>
		public string ListingText
		{
			get { return encoding.GetString(stream.ToArray()); }
		}

		//NLST は名前だけではなく、付加情報も返すかもしれないことに注意。
		protected override bool Execute()
		{
			// The argument starts as the list option plus the raw path, and the two checks
			// below may narrow it; when both match, the second wins and only the list option is
			// sent.
			string command = "NLST " + listOption + " " + fileOrDirectoryName.FullPath;
			// A filter whose directory is the current one sends just its file name, so the server
			// applies it inside the current directory.
			if (fileOrDirectoryName is PathString.PathWithFilter && fileOrDirectoryName.Directory.Kind == PathKind.Current)
				command = "NLST " + listOption + " " + fileOrDirectoryName.Name;
			if (fileOrDirectoryName is PathString.PathInfo && fileOrDirectoryName.Kind == PathKind.Current)
				command = "NLST " + listOption;

			SendCommand(command);

			//125 data connection already open; transfer starting

			//150 データコネクション使用確立前に125レスポンス

			switch (response.Code)
			{
				// Both 125 and 150 mean the transfer is starting, so they share the receive path.
				case FtpReply.DataConnectionAlreadyOpen:
				case FtpReply.FileStatusOkay:

					// Clears the opening reply, so the closing reply after the data is read on its own.
					response.Reset();

					//ダウンロード開始。
					if (!dataCommand.DataChannel.Receive(stream))
					{
						lastError = new Net.CommandError(FtpReply.Timeout, "サーバーからのレスポンスがありませんでした。\r\n通信はタイムアウトしました。");
						return false;
					}

					// Reads the closing reply that follows the data transfer; only 226 counts as
					// success.
					SendCommand(null);

					//226 正常に一覧の転送が終了した。

					switch (response.Code)
					{
						case FtpReply.TransferComplete:
							return true;

						case FtpReply.Timeout:
							lastError = new Net.CommandError(response, command, "サーバーからのレスポンスがありませんでした。\r\n通信はタイムアウトしました。");
							return false;

						default:
							lastError = new Net.CommandError(response, command);
							return false;
					}
			}

//			以下、エラー。

//			425 データコネクション使用不可

//			426 データコネクションは確立されたが、ファイル操作が完了せず (エラー)

//			450 ファイル操作は完了しなかった。

			if (response.Code == FtpReply.Timeout)
			{
				lastError = new Net.CommandError(response, command, "サーバーからのレスポンスがありませんでした。\r\n通信はタイムアウトしました。");
				return false;
			}

			lastError = new Net.CommandError(response, command);

			return false;
		}
	}
}
