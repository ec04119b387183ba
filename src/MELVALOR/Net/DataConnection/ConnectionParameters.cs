/*
 * Holds the settings a data connection needs and the server endpoint used in passive mode.
 * ParsePassiveReply reads the six numbers of a PASV reply into EndPoint. FormatPortCommand builds
 * the six-number PORT argument from the external address, or from the local address when there is
 * none. Everything except the parsed endpoint is fixed at construction.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace MELVALOR.Net.DataConnection
{
    /// <summary>
    /// データコネクションの接続設定
    /// </summary>
    internal class ConnectionParameters
    {
        public readonly PortEntry portEntry;
        public readonly IPAddress LocalAddress;
        public readonly int BlockSize;
        public readonly int MaxPending;
        public readonly int TimeoutSeconds;
        public readonly bool IsAddressOverridden;
        public readonly IPAddress ExternalAddress;

        private IPAddress overrideAddress;
        private IPEndPoint endPoint;

        public readonly ProxyKind Proxy;

        public System.Net.IPEndPoint EndPoint
        {
            get
            {
                // With the address overridden, the port parsed from the reply is kept but the
                // address is replaced by the override; otherwise the parsed endpoint is returned
                // unchanged.
                if (IsAddressOverridden)
                {
                    return new IPEndPoint(this.overrideAddress, endPoint.Port);
                }
                else
                {
                    return endPoint;
                }
            }
        }

        public ConnectionParameters(PortEntry portEntry, IPAddress localAddress, IPAddress overrideAddress, int blockSize, int maxPending, int timeoutSeconds, bool isAddressOverridden, IPAddress externalAddress, ProxyKind proxy)
        {
            this.portEntry = portEntry;
            this.LocalAddress = localAddress;
            this.overrideAddress = overrideAddress;
            this.BlockSize = blockSize;
            this.MaxPending = maxPending;
            this.TimeoutSeconds = timeoutSeconds;
            this.IsAddressOverridden = isAddressOverridden;
            this.ExternalAddress = externalAddress;
            this.Proxy = proxy;
        }

        /// <summary>
        /// Matches six comma-separated groups of digits inside parentheses, with spaces allowed
        /// around each comma.
        /// </summary>
        private static Regex passiveReplyPattern = new Regex(@"\( *(?<add1>[\d]+) *, *(?<add2>[\d]+) *, *(?<add3>[\d]+) *, *(?<add4>[\d]+) *, *(?<port1>[\d]+) *, *(?<port2>[\d]+)\)");

        public bool ParsePassiveReply(string reply)
        {
            Match match = passiveReplyPattern.Match(reply);
            if (match.Success)
            {
                int address1 = int.Parse(match.Groups["add1"].Value);
                int address2 = int.Parse(match.Groups["add2"].Value);
                int address3 = int.Parse(match.Groups["add3"].Value);
                int address4 = int.Parse(match.Groups["add4"].Value);

                int portHigh = int.Parse(match.Groups["port1"].Value);
                int portLow = int.Parse(match.Groups["port2"].Value);

                var host = string.Format("{0}.{1}.{2}.{3}", address1, address2,
                    address3, address4);
                // The first four numbers form the address and the last two the port, high byte
                // first: groups 4 and 1 give 4 * 256 + 1 = 1025.
                this.endPoint = new IPEndPoint(IPAddress.Parse(host), portHigh * 256
                                                                + portLow);
                return true;
            }
            else
            {
                // When there is no match, the previous endpoint stays as it was.
                return false;
            }
        }
        public string FormatPortCommand(int port)
        {
            string result;
            byte[] addressBytes;

            if (this.ExternalAddress == null)
            {
                addressBytes = this.LocalAddress.GetAddressBytes();
            }
            else
            {
                addressBytes = this.ExternalAddress.GetAddressBytes();
            }

            string format;
            format = "{0},{1},{2},{3},{4},{5}";

            // The port is split into a high and a low byte: 1025 gives 4 and 1, since 1025 / 256 =
            // 4 and 1025 - 4 * 256 = 1. Only the first four address bytes are used.
            result = string.Format(format, addressBytes[0], addressBytes[1], addressBytes[2], addressBytes[3], port / 256, port - (port / 256) * 256);

            return result;
        }
    }
}
