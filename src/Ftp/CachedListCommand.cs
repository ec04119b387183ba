namespace Ftp
{
	/// <summary>
	/// ファイル属性取得動作
	/// </summary>
	internal partial class CachedListCommand
		:CachedCommand
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="context">コンテキスト</param>
		/// <param name="itemName">項目</param>
		/// <param name="cache">ディレクトリ情報</param>
		public CachedListCommand(FtpConnection context, string itemName, ResponseCache cache) : base(itemName, cache)
		{
			FtpConnection connection = context; // コンテキスト

			this.fk = new ListCommand(connection, itemName);

			// 動作に子動作として登録
			this.AddCommand(connection);
			this.AddCommand(this.fk);
		}

		/// <summary>
		/// ディレクトリ情報追加取得で取得したディレクトリ内容の取得
		/// </summary>
		/// <returns>ディレクトリ情報のファイルリスト</returns>
		protected override string FetchListingText()
		{
			// Valid only after the chain has run; before that the buffer is empty.
			return this.fk.ListingText;
		}
	}
}
