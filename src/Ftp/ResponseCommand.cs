using MELVALOR.Net;

namespace Ftp
{
	/// <summary>
	/// 応答取得動作
	/// </summary>
	internal partial class ResponseCommand
		:FtpCommand
	{
		#region メンバセット

		/// <summary>
		/// サーバー応答
		/// </summary>
		public string ResponseText
		{
			get
			{
				return this.dm;
			}
		}

		#endregion

		/// <summary>
		/// 非初期化コンストラクタ
		/// </summary>
		public ResponseCommand() : base(false){}

		/// <summary>
		/// 動作処理
		/// </summary>
		/// <returns>成功状態フラグ</returns>
		protected override bool ReadResponse()
		{
			// Passing null sends nothing and only waits for a server reply.
			if (this.de((string)null))
			{
				// サーバー応答とって返す
				this.dm = this.db.kx;
				// A received reply with null text still counts as failure.
				return (this.dm != null);
			}
			else
			{
				// No reply within the wait is reported as a timeout; the command text is empty
				// because nothing was sent.
				this.da = new az(this.db, string.Empty, "サーバーからのレスポンスがありませんでした。\r\n通信はタイムアウトしました。");
				return false;
			}			
		}
	}
}
