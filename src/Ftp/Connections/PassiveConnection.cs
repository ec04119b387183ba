/*
 * Listens on a fixed local endpoint, accepts one incoming data connection and then stops
 * listening, and formats that endpoint as the comma-separated numbers of FTP's PORT command. Open
 * must succeed before AcceptClient, which blocks on the listener Open started.
 */
using System.Net;
using System.Net.Sockets;

namespace Ftp.Connections
{
	/// <summary>
	/// アクティブモード用データ通信管理権
	/// </summary>
	internal partial class PassiveConnection
		:ConnectionBase
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public PassiveConnection(IPEndPoint endPoint)
		{
			this.hd = endPoint;
			this.gs = false;
		}
		
		/// <summary>
		/// 権限の確保
		/// </summary>
		public override bool Open()
		{
			try
			{
				this.he = new TcpListener(this.hd);
				this.he.Start();
			}
			catch (SocketException) // ポートが占有されているかつ、アクセス権がない場合
			{
				// A SocketException from creating or starting the listener returns false before gt
				// is assigned.
				return false;
			}

			this.gt = true;
			return true;
		}

		/// <summary>
		/// クライアントとの接続
		/// </summary>
		/// <returns>成功状態フラグ</returns>
		protected override bool AcceptClient()
		{
			// データ通信先クライアント接続
			this.gv = this.he.AcceptTcpClient();
			// 監視の終了
			this.he.Stop();

			// 通信ストリームの取得
			this.gw = this.gv.GetStream();
			this.gs = true;
			return true;
		}

		/// <summary>
		/// アクティブモード通信制御文字列生成
		/// </summary>
		/// <returns>アクティブモード通信制御文字列</returns>
		public string GetPortArgument()
		{
			// データ受取用IPとポート
			byte[] addressBytes = hd.Address.GetAddressBytes();
			string argument = addressBytes[0].ToString() + ",";
			argument += addressBytes[1].ToString() + ",";
			argument += addressBytes[2].ToString() + ",";
			argument += addressBytes[3].ToString() + ",";
			// Only four address bytes are read, so an IPv4 endpoint is expected; the port splits
			// into high and low bytes, e.g. 50000 gives 195 and 80.
			argument += (this.hd.Port / 256).ToString() + ",";
			argument += (this.hd.Port - this.hd.Port / 256 * 256).ToString();

			return argument;
		}
	}
}
