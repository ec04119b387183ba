using Ftp.Listing;

namespace Ftp
{
	/// <summary>
	/// 名前リストによる項目属性取得動作
	/// </summary>
	internal partial class CachedNameListCommand
		:CachedCommand
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="context">コンテキスト</param>
		/// <param name="directoryName">ディレクトリ名</param>
		/// <param name="appendSuffix">R付加使用</param>
		/// <param name="itemName">項目</param>
		/// <param name="cache">ディレクトリ情報</param>
		public CachedNameListCommand(FtpConnection context, string directoryName, bool appendSuffix, string itemName, ResponseCache cache) : base(itemName, cache)
		{
			FtpConnection connection = context; // コンテキスト
			// R付加の場合
			if (appendSuffix == true)
			{
				// ディレクトリ指定R付加でのリスト取得
				this.ft = new NameListCommand(connection, directoryName + "R", itemName);
			}
			else
			{
				// ディレクトリ指定リスト取得
				this.ft = new NameListCommand(connection, directoryName, itemName);
			}

			// 動作に子動作として登録
			this.AddCommand(connection);
			this.AddCommand(this.ft);
		}

		/// <summary>
		/// ディレクトリ情報追加取得で取得したディレクトリ内容の取得
		/// </summary>
		/// <returns>ディレクトリ情報のファイルリスト</returns>
		protected override string FetchListingText()
		{
			return this.ft.ListingText;
		}
	}
}
