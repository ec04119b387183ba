/*
 * The session part that owns the control connection. Connect builds a ServerConnection, logs on,
 * resets the session path and only then stores the connection, so Connected stays false after a
 * failed logon. ExecuteCommand and Cancel hand work to that connection and need a successful
 * Connect first. The Create methods build commands preset with the session's port range, block
 * size, timeout, protection state, list option and listing cache, and every data command reports
 * its transferred bytes back to the session.
 */
using System;
using System.Text;
using MELVALOR.Log;
using MELVALOR.Net.Command;
using MELVALOR.Net.DataConnection;
using MELVALOR.PathString;

namespace MELVALOR.Net
{
    /// <summary>
    /// サーバーへの接続と、セッションの状態を使うコマンドの生成。
    /// </summary>
    internal partial class FtpSession
    {
        /// <summary>
        /// 制御コネクションが待機中にTimedOutを発生させる間隔(ミリ秒)
        /// </summary>
        const int PollMillis = 1000;

        /// <summary>
        /// サーバーに接続してログオンし、ログインディレクトリをセッションのパスにします。
        /// </summary>
        /// <returns>サーバーのあいさつ</returns>
        public string Connect(string host, int port, IFtpLogon logon, MessageLog log)
        {
            // Replies are decoded with code page 50220, which .NET serves through this provider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            ServerConnection serverConnection = new ServerConnection(host, port, log, reporter, options);
            // Control-connection text uses this code page for the whole session.
            serverConnection.TextEncoding = Encoding.GetEncoding(50220);
            serverConnection.PollMillis = PollMillis;
            // If this throws, connection keeps its previous value and the session path is
            // unchanged.
            string greeting = serverConnection.ConnectWithLogon(logon);
            // After logon the session path is taken to be the root "/", which DELE by name and
            // step-wise CWD start from.
            options.Path = new PathInfo();
            connection = serverConnection;
            return greeting;
        }

        public void Disconnect()
        {
            if (connection != null)
            {
                // Clearing the field makes a second Disconnect do nothing.
                connection.Disconnect();
                connection = null;
            }
        }

        public bool Connected
        {
            get { return connection != null; }
        }

        /// <summary>
        /// コマンドを実行し、終わるまで待ちます。
        /// </summary>
        public void ExecuteCommand(FtpCommand command)
        {
            // Without a successful Connect, connection is null and this throws a
            // NullReferenceException.
            connection.Send(command);
        }

        /// <summary>
        /// 実行中のコマンドを中止します。
        /// </summary>
        public void Cancel()
        {
            connection.Cancel();
        }

        /// <summary>
        /// 一覧とタイムスタンプのキャッシュ。変更したパスは呼び出し側が取り除きます。
        /// </summary>
        public DirectoryListingCache ListingCache
        {
            get { return listingCache; }
        }

        /// <summary>
        /// データコネクションのコマンドを生成します。転送量はBytesTransferredに加算されます。
        /// </summary>
        internal DataCommand CreateDataCommand(bool passive)
        {
            // The control socket is dual-mode, so an IPv4 address comes as an IPv4-mapped one.
            System.Net.IPAddress localAddress = connection.LocalEndPoint.Address;
            // The mapped form is converted to plain IPv4, so PortEntry binds its listening
            // endpoints to an IPv4 address when the control connection uses IPv4.
            if (localAddress.IsIPv4MappedToIPv6)
                localAddress = localAddress.MapToIPv4();
            // The timeout is cut to whole seconds, so 2.5 seconds becomes 2.
            ConnectionParameters parameters = new ConnectionParameters(portEntry, localAddress, null,
                blockSize, 1, (int)timeout.TotalSeconds, false, externalAddress, connection.Proxy);
            DataCommand command;
            if (passive)
                command = new PassiveCommand(parameters);
            else
                command = new ActiveCommand(parameters);
            // Hooked here so every data command from this session adds to the same transfer total.
            command.DataReceived += new DataEventHandler(OnDataTransferred);
            return command;
        }

        internal ModificationTimeCommand CreateModificationTime(FtpPath path)
        {
            // The cache lifetime goes in as a TimeSpan, so a modification time fetched within that
            // window is answered from the cache without sending MDTM.
            return new ModificationTimeCommand(path, TimeSpan.FromSeconds(listingCache.CacheSeconds), listingCache);
        }

        internal ProtectionCommand CreateProtection(bool isPrivate)
        {
            return new ProtectionCommand(protection, isPrivate);
        }

        internal DirectoryListCommand CreateDirectoryList(FtpPath path)
        {
            // Uses the session's passiveMode field, not a choice made by the caller.
            return new DirectoryListCommand(CreateDataCommand(passiveMode), path, listingCache, reporter);
        }

        /// <summary>
        /// セッションの一覧オプションでNLSTするコマンドを生成します。
        /// </summary>
        internal StagedTransferCommand CreateNameList(FtpPath path, bool recursive)
        {
            return new StagedTransferCommand(CreateDataCommand(passiveMode), listOption, recursive, path, listingCache, reporter);
        }
    }
}
