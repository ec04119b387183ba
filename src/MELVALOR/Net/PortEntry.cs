/*
 * Finds a free local port in an inclusive range for an active-mode data connection by trying each
 * port in turn.
 */
using System.Net;
using MELVALOR.Net.DataConnection;

namespace MELVALOR.Net
{
    /// <summary>
    /// アクティブモードで待ち受けるローカルポートの範囲
    /// </summary>
    internal class PortEntry
    {
        readonly int firstPort;
        readonly int lastPort;

        public PortEntry(int firstPort, int lastPort)
        {
            this.firstPort = firstPort;
            this.lastPort = lastPort;
        }

        /// <summary>
        /// 範囲内の空いているポートで待ち受けを始めたデータコネクションを返します。空きがなければnullを返します。
        /// </summary>
        public ActiveDataConnection CreateConnection(ConnectionParameters parameters)
        {
            // Ports are tried from first to last inclusive, so 40000 to 40199 gives 200 attempts.
            // If firstPort is greater than lastPort, the loop never runs and null is returned.
            for (int port = firstPort; port <= lastPort; port++)
            {
                ActiveDataConnection connection = new ActiveDataConnection(new IPEndPoint(parameters.LocalAddress, port), parameters);
                // A connection whose Connect fails is dropped and the next port is tried.
                if (connection.Connect())
                    return connection;
            }
            return null;
        }
    }
}
