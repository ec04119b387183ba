/*
 * Requests a LIST of one path and, once the server reports the data connection open or the file
 * status okay, receives the listing through the data command's channel into an in-memory stream.
 * It then waits for the completion reply, so success needs both replies in order. A timeout at
 * either step records a no-response error; any other code records an error built from the reply.
 */
using System.IO;
using MELVALOR.PathString;

namespace MELVALOR.Net.Command
{
	/// <summary>
	/// ディレクトリ構造取得動作
	/// </summary>
	internal partial class ListCommand
		:FtpCommand
	{
		/// <summary>
		/// The stream is created once and never cleared here, so ListingText decodes every byte
		/// received into it.
		/// </summary>
		private readonly DataCommand dataCommand;
		private readonly MemoryStream stream;
		private readonly FtpPath path;

		#region メンバセット

		/// <summary>
		/// 指定したディレクトリのファイルリスト
		/// </summary>
		public string ListingText
		{
			get
			{
				return this.encoding.GetString(this.stream.ToArray());
			}
		}

		#endregion

		/// <summary>
		/// コンテキスト指定コンストラクタ
		/// </summary>
		/// <param name="dataCommand">データコネクションのコマンド</param>
		/// <param name="path">一覧を取得するパス</param>
		public ListCommand(DataCommand dataCommand, FtpPath path)
		{
			this.dataCommand = dataCommand;
			this.stream = new MemoryStream();
			this.path = path;
		}

		/// <summary>
		/// 動作処理
		/// </summary>
		/// <returns>成功状態フラグ</returns>
		protected override bool Execute()
		{
			// With a path whose FullPath is "/pub", this sends "LIST /pub".
			string command = "LIST " + this.path.FullPath;
			this.SendCommand(command); // ディレクトリ欲しい

			switch (this.response.Code)
			{
				// 開かれた
				case FtpReply.DataConnectionAlreadyOpen:
				// 開かれた
				case FtpReply.FileStatusOkay:
					this.response.Reset(); // 転送準備
					this.dataCommand.DataChannel.Receive(this.stream); // 内容保存
					// response.Code is read again after this call, so the inner switch judges the
					// final reply rather than the preliminary one.
					this.SendCommand(null); // 最後に来る通知を待ち受け
					switch (this.response.Code)
					{
						// 全データ送り終わった
						case FtpReply.TransferComplete:
						{
							// 処理終了
							return true;
						}

						// タイムアウト
						case FtpReply.Timeout:
						{
							this.lastError = new CommandError(this.response, command, "サーバーからのレスポンスがありませんでした。\r\n通信はタイムアウトしました。");
							return false;
						}

						// 送れてない
						default:
						{
							this.lastError = new CommandError(this.response, command);
							return false;
						}
					}
				
				// タイムアウト
				case FtpReply.Timeout:
				{
					this.lastError = new CommandError(this.response, command, "サーバーからのレスポンスがありませんでした。\r\n通信はタイムアウトしました。");
					return false;
				}

				// 送れてない
				default:
				{
					this.lastError = new CommandError(this.response, command);
					return false;
				}
			}
		}
	}
}
