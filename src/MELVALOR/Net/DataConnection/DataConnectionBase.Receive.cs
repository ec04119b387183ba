/*
 * The receiving side of a data connection. Receive copies everything the server sends into the
 * caller's stream in blocks of blockSize, reporting progress in batches, until the server closes,
 * a read fails, or Cancel sets the flag. Finish closes the client and clears the connected and
 * send flags, and it runs on every exit from Receive.
 */
using System;
using System.Runtime.CompilerServices;

namespace MELVALOR.Net.DataConnection
{
    internal abstract partial class DataConnectionBase
    {
        public event DataEventHandler DataSent
        {
            // Synchronized accessors lock the instance, so handlers added and removed from
            // different threads are not lost.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                dataSentHandler = (DataEventHandler) Delegate.Combine(dataSentHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                dataSentHandler = (DataEventHandler) Delegate.Remove(dataSentHandler, value);
            }
        }

        /// <summary>
        /// データコネクションのストリームを取得します。
        /// </summary>
        public System.IO.Stream OpenStream()
        {
            return client.GetStream();
        }

        /// <summary>
        /// データコネクションを閉じます。
        /// </summary>
        public void Finish()
        {
            // The null check lets Finish run before a client exists.
            if (client != null)
                client.Close();
            connected = false;
            canSend = false;
        }

        /// <summary>
        /// 転送を中止します。
        /// </summary>
        public void Cancel()
        {
            // The flag is checked only between reads, so a blocked Read still waits up to the
            // receive timeout before the loop notices it.
            cancelled = true;
        }

        /// <summary>
        /// サーバーが閉じるか中止されるまで、受信したデータをストリームに書き込みます。
        /// </summary>
        /// <returns>受信が正常に終了したか</returns>
        public bool Receive(System.IO.Stream destination)
        {
            BeginTransfer();
            System.IO.Stream input = OpenStream();
            // The setting is in seconds and the socket expects milliseconds, so 30 becomes 30000.
            // A value of 0 lets a read wait without limit.
            client.ReceiveTimeout = settings.TimeoutSeconds * 1000;

            DateTime nextNotify = DateTime.MinValue;
            int pendingBytes = 0;
            Byte[] data = new Byte[blockSize];
            while (!cancelled)
            {
                int bytes;
                try
                {
                    bytes = input.Read(data, 0, data.Length);
                }
                catch
                {
                    // A failed read closes the connection and reports failure. Bytes already
                    // written to the destination stay there.
                    Finish();
                    return false;
                }
                // A zero-byte read means the server closed the connection, which is the normal end
                // of a transfer.
                if (bytes == 0)
                    break;
                destination.Write(data, 0, bytes);
                // AddProgress gathers counts in pendingBytes and nextNotify. Whatever it has not
                // yet reported is raised after the loop, so listeners see the full total.
                AddProgress(bytes, ref pendingBytes, ref nextNotify);
            }
            if (pendingBytes != 0)
                RaiseProgress(new DataEventArgs(pendingBytes));

            input.Close();
            Finish();
            // A cancelled transfer also returns true, and the destination stream is left open for
            // the caller.
            return true;
        }
    }
}
