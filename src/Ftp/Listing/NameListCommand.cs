/*
 * Sends an NLST request naming a directory and a target. On a reply that the data connection is
 * open or opening, it passes its memory stream fq to fp.kn.gz and then waits for the final reply.
 * Only ClosingDataConnection counts as success. ListingText decodes whatever bytes fq holds.
 */
using System.IO;
using MELVALOR.Net;

namespace Ftp.Listing
{
	internal partial class NameListCommand
		:FtpCommand
	{
		#region メンバセット

		/// <summary>
		/// リストデータ
		/// </summary>
		public string ListingText
		{
			get
			{
				return this.ki.GetString(this.fq.ToArray());
			}
		}

		#endregion
			
		/// <summary>
		/// 名前指定ディレクトリ内容取得コンストラクタ
		/// </summary>
		/// <param name="connection">コンテキスト</param>
		/// <param name="directoryName">メッセージ用ディレクトリ名</param>
		/// <param name="targetName">送信先名</param>
		public NameListCommand(FtpConnection connection, string directoryName, string targetName) : base(false)
		{
			this.fp = connection;
			this.fq = new MemoryStream();
			this.fo = targetName;
			this.fr = directoryName;
		}

		/// <summary>
		/// 動作処理
		/// </summary>
		/// <returns>成功状態フラグ</returns>
		protected override bool SendNameList()
		{
			// For example, directory "pub" and target "a.txt" send "NLST pub a.txt";
			// CachedNameListCommand may pass the directory with "R" appended.
			string command = "NLST " + this.fr + " " + this.fo;
			this.de(command); // ディレクトリ欲しい

			switch (this.db.ky)
			{
				// 開かれた
				case FtpReply.DataConnectionAlreadyOpen:
				// 開かれた
				case FtpReply.OpeningDataConnection:
					this.db.lv(); // 転送準備
					this.fp.kn.gz(fq); // 内容保存
					// db.ky is read again after this call, so the inner switch judges the closing
					// reply, not the preliminary one.
					this.de((string)null); // 最後に来る通知を待ち受け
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
							// A timeout gets an explicit no-response message, while any other code
							// records an az built only from the reply and the command.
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
