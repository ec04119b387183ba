/*
 * Holds the settings and state of one FTP session: connection mode, buffer and block sizes, list
 * option, listing cache, protection level and transfer counters. The constructor sets the defaults
 * noted on it. CreateTransfer passes the current PassiveMode flag to CreateDataCommand, and
 * OnDataTransferred adds reported byte counts to BytesTransferred.
 */
using System;
using System.Net.Sockets;
using System.Net;
using MELVALOR.Net.Command;
using MELVALOR.Log;

namespace MELVALOR.Net
{
    /// <summary>
    /// FTPセッションの設定と状態を保持します。
    /// </summary>
    internal partial class FtpSession
    {
        public const int DefaultBlockSize = 2048;
        public const int DefaultBufferSize = 2048;

        FtpSession.ProtectionState protection;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="portEntry">ポート</param>
        /// <param name="reporter"></param>
        /// <param name="options"></param>
        /// <remarks>
        /// 規定値
        /// バッファサイズ、ブロックサイズ : 2048
        /// </remarks>
        public FtpSession(PortEntry portEntry, Reporter reporter, SessionOptions options)
        {
            // Active mode, the -al list option, a zero timeout and no external address are the
            // starting values.
            connectionMode = ConnectionModes.Active;
            this.portEntry = portEntry;
            bufferSize = DefaultBufferSize;
            blockSize = DefaultBlockSize;
            listOption = "-al";
            this.reporter = reporter;
            listingCache = new DirectoryListingCache();
            this.options = options;
            timeout = TimeSpan.Zero;
            secure = false;
            externalAddress = null;

            // Its Level starts at None, which matches neither Private nor Clear.
            protection = new FtpSession.ProtectionState();
            passiveMode = false;
            transferring = false;
        }

        bool passiveMode;
        public bool PassiveMode
        {
            get { return passiveMode; }
            set
            {
                passiveMode = value;
            }
        }

        bool transferring;

        ConnectionModes connectionMode;
        PortEntry portEntry;
        ServerConnection connection;
        int bufferSize;
        int blockSize;

        ListType listType;
        String listOption;
        long bytesTransferred;
        long totalBytes;

        Reporter reporter;
        DirectoryListingCache listingCache;
        SessionOptions options;
        bool secure;
        System.Net.IPAddress externalAddress;
        System.TimeSpan timeout;

        public int BufferSize
        {
            get { return bufferSize; }
            set
            {
                bufferSize = value;
            }
        }

        public long BytesTransferred
        {
            get { return bytesTransferred; }
            set{bytesTransferred = value;}
        }

        public bool Secure
        {
            get { return secure; }
            set { secure = value; }
        }

        internal FtpCommand CreateTransfer()
        {
            // PassiveMode is read at each call, so a change affects only transfers created
            // afterwards.
            return CreateDataCommand(passiveMode);
        }

        void OnDataTransferred(object sender, DataEventArgs e)
        {
            // Adds each reported byte count to the running total, which the BytesTransferred
            // setter can reset.
            bytesTransferred += e.ByteCount;
        }

        public enum ProtectionLevel
        {
            None = 0,
            Private = 1,
            Clear = 2
        };
        /// <summary>
        /// A class, so one level can be shared and updated through a reference.
        /// </summary>
        public class ProtectionState
        {
            public FtpSession.ProtectionLevel Level;

            public ProtectionState()
            {
                Level = FtpSession.ProtectionLevel.None;
            }
        }
    }
}
