using System.Net;
using System.Net.Sockets;

namespace Ftp.Connections
{
	/// <summary>
	/// パッシブモード用データ通信管理権
	/// </summary>
	internal partial class ActiveConnection
		:ConnectionBase
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ActiveConnection(IPEndPoint endPoint)
		{
			this.hg = endPoint;
			this.gs = false;
			// gt is true from construction, unlike the listening variant, which sets it only after
			// Open succeeds.
			this.gt = true;
		}

		/// <summary>
		/// 権限の確保
		/// </summary>
		public override bool Open()
		{
			this.gv = new TcpClient();
			// 指定位置に接続
			try
			{
				// Any connect failure returns false and leaves no stream set.
				this.gv.Connect(this.hg);
			}
			catch
			{
				return false;
			}
			// 通信ストリームを取得
			this.gw = this.gv.GetStream();
			return true;
		}

		/// <summary>
		/// クライアントとの接続
		/// </summary>
		/// <returns>成功状態フラグ</returns>
		protected override bool MarkConnected()
		{
			this.gs = true;
			return true;
		}
	}
}
