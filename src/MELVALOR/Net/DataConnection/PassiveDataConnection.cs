using System.Net;
using System.Net.Sockets;

namespace MELVALOR.Net.DataConnection
{
	/// <summary>
	/// Runs the data channel in passive mode, dialing the end point supplied in the connection
	/// parameters.
	/// </summary>
	internal class PassiveDataConnection : DataConnectionBase
	{
		private readonly IPEndPoint remoteEndPoint;

		public PassiveDataConnection(ConnectionParameters parameters)
			: base(parameters)
		{
			this.remoteEndPoint = parameters.EndPoint;
			canSend = false;
			// Unlike the active mode, this is marked connected before any socket exists.
			connected = true;
		}

		/// <summary>
		/// Any exception from the connect attempt, not only socket errors, makes this return false.
		/// </summary>
		public override bool Connect()
		{
			client = new TcpClient();
			try
			{
				client.Connect(remoteEndPoint);
			}
			catch
			{
				return false;
			}
			return true;
		}

		protected override bool BeginTransfer()
		{
			canSend = true;
			return true;
		}
	}
}
