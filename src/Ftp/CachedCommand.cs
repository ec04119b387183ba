namespace Ftp
{
	/// <summary>
	/// 項目の属性動作のテンプレート
	/// </summary>
	internal abstract partial class CachedCommand
		:CommandChain
	{
		#region メンバセット

		/// <summary>
		/// 項目属性
		/// </summary>
		public string CachedListing
		{
			get
			{
				return this.fi;
			}
		}

		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="itemName">項目名</param>
		/// <param name="cache">検索先内容管理オブジェクト</param>
		public CachedCommand(string itemName, ResponseCache cache)
		{
			this.fg = itemName;
			this.fh = cache;
		}

		/// <summary>
		/// 動作処理
		/// </summary>
		protected override bool __n32ebb1abcc1c601ceb9c4e3c()
		{
			// ディレクトリの属性に望みをかける
			this.fi = this.fh.fa(this.fg);

			// 属性が見つかった場合
			if (this.fi != null)
			{
				return true;
			}
			else
			{
				// 対象ディレクトリのファイル情報取得
				if (this.RunChain() == false)
				{
					return false;
				}

				// 属性探しなおし
				this.fh.fa(this.FetchListingText(), this.fg);
				this.fi = this.fh.fa(this.fg);

				// 探しなおした結果を返す
				return (this.fi != null);
			}
		}
	}
}
