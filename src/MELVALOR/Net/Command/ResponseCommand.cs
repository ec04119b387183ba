/*
 * Waits for one server reply without a command of its own and exposes its text; success needs the
 * read to succeed and the text to be non-null.
 */
namespace MELVALOR.Net.Command
{
	/// <summary>
	/// 応答取得動作
	/// </summary>
	internal partial class ResponseCommand
		:FtpCommand
	{
		private string responseText;

		#region メンバセット

		/// <summary>
		/// サーバー応答
		/// </summary>
		public string ResponseText
		{
			get
			{
				return this.responseText;
			}
		}

		#endregion

		/// <summary>
		/// 非初期化コンストラクタ
		/// </summary>
		public ResponseCommand(){}

		/// <summary>
		/// 動作処理
		/// </summary>
		/// <returns>成功状態フラグ</returns>
		protected override bool Execute()
		{
			if (this.SendCommand(null))
			{
				// サーバー応答とって返す
				this.responseText = this.response.Text;
				return (this.responseText != null);
			}
			else
			{
				// Any failed read is reported with the timeout wording, whatever the cause.
				this.lastError = new CommandError(this.response, string.Empty, "サーバーからのレスポンスがありませんでした。\r\n通信はタイムアウトしました。");
				return false;
			}			
		}
	}
}
