/*
 * Base for the data channels. Subclasses supply the connect and transfer-start steps, and Send
 * copies a source stream to the channel's output one block at a time until the source is empty or
 * the transfer is cancelled. Progress listeners get byte counts at most about once every 100 ms,
 * and any remainder is reported at the end. The event accessors are synchronized on the instance
 * through MethodImpl.
 */
using System;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace MELVALOR.Net.DataConnection
{
    /// <summary>
    /// データコネクションの抽象部分
    /// </summary>
    internal abstract partial class DataConnectionBase
    {
        // データ転送に関する通知を受け取るクラスに割り当てられます。


        private  DataEventHandler progressHandler;

        public  event DataEventHandler Progress
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                // Delegate.Combine returns a new delegate instead of changing the old one, so a
                // copy already read by RaiseProgress stays valid.
                progressHandler = (DataEventHandler) Delegate.Combine(progressHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                progressHandler = (DataEventHandler) Delegate.Remove(progressHandler, value);
            }
        }

        private  DataEventHandler dataSentHandler;

        protected  bool canSend;
        protected  bool connected;
        protected  bool aborted;
        // データ転送に関する設定
        private  int blockSize;
        private  int maxPending;

        protected  TcpClient client;
        private  bool cancelled;
        
        protected ConnectionParameters settings;


        /// <param name="settings">接続に必要な機能とセッティングを用意したインスタンス</param>
        public DataConnectionBase(ConnectionParameters settings)
        {
            this.settings = settings;
            blockSize = settings.BlockSize;
            maxPending = settings.MaxPending;

            // 設定を初期値で初期化
            cancelled = false;
        }

        /// <summary>
        /// 接続イベント
        /// 下位の機能を初期化します。
        /// </summary>
        /// <returns>接続が正常に開始されたか</returns>
        public abstract bool Connect();

        /// <summary>
        /// データ転送を開始します。
        /// </summary>
        /// <returns>接続が正常に開始されたか</returns>
        protected abstract bool BeginTransfer();

        protected virtual void RaiseProgress(DataEventArgs e)
        {
            // The handler is copied to a local first, so a concurrent remove cannot set the field
            // to null between the check and the call.
            DataEventHandler handler = progressHandler;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// 転送量を加算し、前の通知から100ミリ秒が過ぎていれば、まとめて通知します。
        /// </summary>
        private void AddProgress(int bytes, ref int pendingBytes, ref DateTime nextNotify)
        {
            // Example: after a report, 2048-byte blocks arriving every 30 ms are held at 30, 60
            // and 90 ms, and the block at 120 ms raises one event for 8192 bytes.
            pendingBytes += bytes;

            // 通知イベントを発火
            if (nextNotify < DateTime.Now)
            {
                RaiseProgress(new DataEventArgs(pendingBytes));
                pendingBytes = 0;
                nextNotify = DateTime.Now.AddMilliseconds(100);
            }
        }

        public bool IsConnected
        {
            get { return connected; }
        }

        public bool IsSending
        {
            get { return canSend; }
        }
        public bool IsAborted
        {
            get { return aborted; }
        }

        /// <summary>
        /// ストリームのデータを送信します。
        /// </summary>
        /// <returns>送信が正常に終了したか</returns>
        public  bool Send(System.IO.Stream source)
        {
            BeginTransfer();

            // 接続内容が送信ならば、送信データの準備をおこなう
            System.IO.Stream output;
            output = OpenStream();

            // When canSend is false nothing is copied, but the output is still closed and Finish
            // still runs.
            if (canSend)
            {
                // nextNotify starts at MinValue, so the first written block is reported at once.
                DateTime nextNotify;
                int pendingBytes;

                // 通知用のデータ保持
                nextNotify = DateTime.MinValue;
                pendingBytes = 0;

                // TCPの設定
				client.SendTimeout = settings.TimeoutSeconds * 1000;
				// The send timeout is converted from seconds to milliseconds, and the send buffer
				// holds four blocks, 8192 bytes for a block size of 2048.
				client.SendBufferSize = blockSize * 4;

                // 送信用のバッファ
                Byte[] data = new Byte[blockSize];

                // キャンセルするまでループ
                while (!cancelled)
                {
                    int bytes;

                    // データ読み出し
                    bytes = source.Read(data, 0, data.Length);
                    // 終了？
                    if (bytes == 0)
                        break;

                    // A failed write ends the transfer through Finish and returns false.
                    try
                    {
                        output.Write(data, 0, bytes);
                    }
                    catch
                    {
                        Finish();
                        return false;
                    }

                    // 通知用に転送量を加算
                    AddProgress(bytes, ref pendingBytes, ref nextNotify);
                }
                // 終了したときにデータがあった場合は最後に通知します
                if (pendingBytes != 0)
                    RaiseProgress(new DataEventArgs(pendingBytes));
            }

            // ソケットストリームをクローズ
            output.Close();

            // 終了処理
            Finish();

            return true;
        }
    }
}
