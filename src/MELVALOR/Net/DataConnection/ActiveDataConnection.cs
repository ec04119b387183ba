/*
 * Runs the data channel in active mode: Connect starts a listener on the given local end point,
 * and BeginTransfer blocks until the server connects, then stops the listener, so only that one
 * connection is accepted.
 */
using System.Net;
using System.Net.Sockets;

namespace MELVALOR.Net.DataConnection
{
	internal class ActiveDataConnection : DataConnectionBase
	{
		private readonly IPEndPoint localEndPoint;
		private TcpListener tcpListener;

		public ActiveDataConnection(System.Net.IPEndPoint localEndPoint, ConnectionParameters parameters)
			: base(parameters)
		{
			this.localEndPoint = localEndPoint;
			// Sending stays disabled until BeginTransfer has accepted the server's connection.
			canSend = false;
		}

		public override bool Connect()
		{
			tcpListener = new TcpListener(localEndPoint);
			try
			{
				tcpListener.Start();
			}
			catch (SocketException)
			{
				return false;
			}
			connected = true;
			return true;
		}

		protected override bool BeginTransfer()
		{
			client = tcpListener.AcceptTcpClient();
			tcpListener.Stop();

			canSend = true;
			return true;
		}

		public string GetPortArgument()
		{
			return settings.FormatPortCommand(localEndPoint.Port);
		}
	}
}
