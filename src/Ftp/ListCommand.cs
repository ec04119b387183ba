using System.IO;
using MELVALOR.Net;

namespace Ftp
{
	/// <summary>
	/// ディレクトリ構造取得動作
	/// </summary>
	internal partial class ListCommand
		:FtpCommand
	{
		#region メンバセット

		/// <summary>
		/// 指定したディレクトリのファイルリスト
		/// </summary>
		public string ListingText
		{
			get
			{
				// The listing is decoded from everything buffered so far, so reading it before the
				// transfer finishes gives partial text.
				return this.ki.GetString(this.ev.ToArray());
			}
		}

		#endregion

		/// <summary>
		/// コンテキスト指定コンストラクタ
		/// </summary>
		/// <param name="connection">コンテキスト</param>
		/// <param name="directoryName">メッセージ用ディレクトリ名</param>
		public ListCommand(FtpConnection connection, string directoryName) : base(false)
		{
			this.eu = connection;
			this.ev = new MemoryStream();
			this.et = directoryName;
		}

		/// <summary>
		/// 動作処理
		/// </summary>
		/// <returns>成功状態フラグ</returns>
		protected override bool SendList()
		{
			string command = "LIST " + this.et;
			// The reply code to LIST decides whether a data transfer follows.
			this.de(command); // ディレクトリ欲しい

			switch (this.db.ky)
			{
				// 開かれた
				case FtpReply.DataConnectionAlreadyOpen:
				// 開かれた
				case FtpReply.OpeningDataConnection:
					// Both "already open" and "opening" replies lead to the same transfer: the
					// data connection is readied, its content is copied into the buffer, then the
					// final reply is awaited.
					this.db.lv(); // 転送準備
					this.eu.kn.gz(this.ev); // 内容保存
					this.de((string)null); // 最後に来る通知を待ち受け
					// Only a closing-data-connection reply after the transfer counts as success;
					// any other code fails even though data may have been buffered.
					switch (this.db.ky)
					{
						// 全データ送り終わった
						case FtpReply.ClosingDataConnection:
						{
							// 処理終了
							return true;
						}

						// タイムアウト
						case FtpReply.Timeout:
						{
							this.da = new az(this.db, command, "サーバーからのレスポンスがありませんでした。\r\n通信はタイムアウトしました。");
							return false;
						}

						// 送れてない
						default:
						{
							this.da = new az(this.db, command);
							return false;
						}
					}
				
				// タイムアウト
				case FtpReply.Timeout:
				{
					// A timeout on the first reply fails before any data connection is used.
					this.da = new az(this.db, command, "サーバーからのレスポンスがありませんでした。\r\n通信はタイムアウトしました。");
					return false;
				}

				// 送れてない
				default:
				{
					this.da = new az(this.db, command);
					return false;
				}
			}
		}
	}
}
