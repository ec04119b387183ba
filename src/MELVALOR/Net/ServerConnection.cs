/*
 * Runs the control connection to an FTP server. Callers on any thread pass commands to Send, which
 * queues each one and blocks until it finishes. A single background receive thread takes the
 * commands off the queue in order, runs each on the socket stream and pulses the waiters when it
 * is done. ConnectCore opens the socket, starts that thread, reads the greeting and can log on,
 * while Disconnect closes the socket and releases the thread. queueLock guards the queue and the
 * thread field, and completionLock carries the completion signal back to Send.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Net;
using System.IO;
using System.Runtime.CompilerServices;
using MELVALOR.Net.Command;
using MELVALOR.Log;

namespace MELVALOR.Net
{
    /// <summary>
    /// サーバーとの制御コネクション。
    /// </summary>
    internal partial class ServerConnection
    {
        private partial class ServerSocket : TcpClient
        {
            /// <summary>
            /// Exposes the Socket that TcpClient holds in its protected Client property, for the
            /// endpoint getters.
            /// </summary>
            public Socket GetSocket()
            {
                return Client;
            }
        }

        MessageReceiveHandler receivedHandler;
        /// <summary>
        /// サーバーからメッセージを受信したときに発生します。
        /// </summary>
        /// <remarks>受信コマンドの処理を行います。</remarks>
        internal event MessageReceiveHandler Received
        {
            // The synchronized accessors lock on the instance while the handler list is rebuilt.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                receivedHandler = (MessageReceiveHandler)Delegate.Combine(receivedHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                receivedHandler = (MessageReceiveHandler)Delegate.Remove(receivedHandler, value);
            }
        }

        /// <summary>受信イベントを発生させます。</summary>
        /// <param name="e"></param>
        private void RaiseReceived(MessageArgs e)
        {
            // Raised on the receive thread by the handlers attached to the running command.
            if (receivedHandler != null)
                receivedHandler(this, e);
        }

        MessageSendHandler sentHandler;

        internal event MessageSendHandler Sent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                sentHandler = (MessageSendHandler)Delegate.Combine(sentHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                sentHandler = (MessageSendHandler)Delegate.Remove(sentHandler, value);
            }
        }

        void RaiseSent(MessageArgs e)
        {
            if (sentHandler != null)
                sentHandler(this, e);
        }

        /// <summary>コマンドが送信したメッセージをログに書き、送信イベントを発生させます。</summary>
        void OnSent(object sender, MessageArgs e)
        {
            // The log is optional; without one, the message still reaches the Sent subscribers.
            if (log != null)
                log.Write(e);
            RaiseSent(e);
        }

        /// <summary>コマンドが受信したメッセージをログに書き、受信イベントを発生させます。</summary>
        void OnReceived(object sender, MessageArgs e)
        {
            if (log != null)
                log.Write(e);
            RaiseReceived(e);
        }

        EventHandler timedOutHandler;
        public event System.EventHandler TimedOut
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                timedOutHandler = (EventHandler)Delegate.Combine(timedOutHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                timedOutHandler = (EventHandler)Delegate.Remove(timedOutHandler, value);
            }
        }

        /// <summary>
        /// Raised on the receive thread after each idle wait that times out.
        /// </summary>
        private void RaiseTimedOut(System.EventArgs e)
        {
            if (timedOutHandler != null)
                timedOutHandler(this, e);
        }
        string host;
        int port;
        int timeoutSeconds;
        Stream stream;
        ServerSocket socket;

        public int TimeoutSeconds
        {
            get { return timeoutSeconds; }
            set
            {
                timeoutSeconds = value;
                // A new value applies to the open socket at once, and ConnectCore applies it to
                // any later socket; seconds are converted to milliseconds.
                if (socket != null)
                {
                    socket.ReceiveTimeout = timeoutSeconds * 1000;
                    socket.SendTimeout = timeoutSeconds * 1000;
                }
            }
        }

        CommandQueue queue;
        Thread thread;
        MessageLog log;
        int pollInterval;
        /// <summary>
        /// queueLock guards queue and thread, and completionLock is used only to signal command
        /// completion between ReceiveLoop and Send.
        /// </summary>
        readonly Object queueLock;
        readonly Object completionLock;

        /// <summary>
        /// コネクションクラスのコンストラクタ
        /// </summary>
        /// <param name="host">接続先ホスト</param>
        /// <param name="port">接続先ポート</param>
        /// <param name="log"></param>
        /// <param name="reporter"></param>
        /// <param name="options"></param>
        public ServerConnection(string host, int port, MessageLog log, Reporter reporter, SessionOptions options)
        {
            // Nothing connects here; the socket and the receive thread are created by ConnectCore.
            this.host = host;
            this.port = port;
            queue = new CommandQueue();
            this.log = log;
            queueLock = new Object();
            completionLock = new Object();
            this.reporter = reporter;
            this.options = options;
        }

        /// <summary>
        /// Passed to each command's Run, and null until TextEncoding is set.
        /// </summary>
        System.Text.Encoding encoding;

        /// <summary>
        /// サーバーに接続します。
        /// </summary>
        public string Connect() { return ConnectCore(false, null); }

        /// <summary>
        /// 認証情報を用いてサーバーに接続します。
        /// </summary>
        public string ConnectWithLogon(IFtpLogon logon)
        {
            return ConnectCore(true, logon);
        }

        string ConnectCore(bool withLogon, IFtpLogon logon)
        {
            // A previous connection's socket and receive thread end first.
            Disconnect();
            // A new socket for each connection; a failed connect closes it again and throws
            // ServerConnectException.
            socket = new ServerSocket();
            try
            {
                socket.Connect(host, port);
            }
            catch (SocketException)
            {
                Disconnect();
                throw new ServerConnectException();
            }

            stream = socket.GetStream();

            // Timeouts are set in milliseconds before the receive thread starts reading.
            socket.ReceiveTimeout = timeoutSeconds * 1000;
            socket.SendTimeout = timeoutSeconds * 1000;
            thread = new Thread(new ThreadStart(ReceiveLoop));
            // A background thread does not keep the process alive.
            thread.IsBackground = true;
            thread.Name = "MELVALOR コネクションスレッド";
            thread.Start();

            ResponseCommand cmd = new ResponseCommand();
            // The first command only reads the greeting, whose text is returned and given to the
            // logon; if it aborts, the connection is closed and an exception is thrown.
            Send(cmd);
            if (cmd.IsAborted)
            {
                Disconnect();
                throw new ServerConnectException();
            }

            // The greeting is the first reply the logon answers.
            if (withLogon)
            {
                // The logon exchange runs as its own queued command, and its failure also closes
                // the connection.
                LogonCommand logonCommand = new LogonCommand(logon, cmd.ResponseText);
                Send(logonCommand);
                if (logonCommand.IsAborted)
                {
                    Disconnect();
                    throw new ServerConnectException();
                }
            }

            return cmd.ResponseText;
        }

        /// <summary>
        /// ソケットと受信スレッドを終了します。
        /// </summary>
        public void Disconnect()
        {
            if (socket != null)
            {
                socket.Close();
                socket = null;
            }
            // The receive thread ends once it finds it is no longer the connection's thread.
            Monitor.Enter(queueLock);
            // Clearing thread under queueLock and pulsing wakes an idle receive thread so it sees
            // the change.
            thread = null;
            Monitor.PulseAll(queueLock);
            Monitor.Exit(queueLock);
        }

        /// <summary>
        /// コマンドを送信キューに追加し、その実行が終わるまで待ちます。
        /// </summary>
        /// <param name="command"></param>
        public void Send(FtpCommand command)
        {
            // completionLock is held from before the command is queued, so the receive loop's
            // pulse for it cannot come before the wait.
            Monitor.Enter(completionLock);
            Monitor.Enter(queueLock);
            queue.Enqueue(command);
            // Wakes the receive thread if it is waiting on an empty queue.
            Monitor.PulseAll(queueLock);
            Monitor.Exit(queueLock);

            // IsRunning is checked again after each pulse, because the receive loop pulses after
            // every command, not just this one.
            while (command.IsRunning)
                Monitor.Wait(completionLock);
            Monitor.Exit(completionLock);
        }

        FtpCommand currentCommand;

        /// <summary>
        /// Fixed values here: no TLS and the default ProxyKind.
        /// </summary>
        public bool UsesTls { get { return false; } }

        public ProxyKind Proxy { get { return default(ProxyKind); } }

        public System.Net.IPEndPoint LocalEndPoint
        {
            get
            {
                // Reads the socket directly, so these getters need an open connection.
                return (System.Net.IPEndPoint)socket.GetSocket().LocalEndPoint;
            }
        }

        public System.Net.IPEndPoint RemoteEndPoint
        {
            get
            {
                return (System.Net.IPEndPoint)socket.GetSocket().RemoteEndPoint;
            }
        }

        public System.Text.Encoding TextEncoding
        {
            get { return encoding; }
            set { encoding = value; }
        }

        /// <summary>
        /// 実行中のコマンドを中止します。
        /// </summary>
        public void Cancel()
        {
            // Called on the caller's thread while the command runs on the receive thread; between
            // commands currentCommand is null, and nothing happens.
            if (currentCommand != null)
                currentCommand.Abort();
        }

        Reporter reporter;
        SessionOptions options;

        /// <summary>
        /// Body of the receive thread, which runs one command at a time from the queue in the order
        /// they were queued.
        /// </summary>
        private void ReceiveLoop()
        {
            while (true)
            {
                Monitor.Enter(queueLock);
                // 受信待ち状態に入る
                while (queue.Count == 0)
                {
                    // A thread that Disconnect has let go ends once the queue is empty.
                    if (thread != Thread.CurrentThread)
                    {
                        Monitor.Exit(queueLock);
                        return;
                    }
                    // Waits pollInterval milliseconds per round and raises TimedOut after each empty
                    // round.
                    if (!Monitor.Wait(queueLock, pollInterval))
                    {
                        RaiseTimedOut(EventArgs.Empty);
                    }
                }
                // Dequeues before the lock is released, so no other thread can take the command
                // that was counted.
                currentCommand = queue.Dequeue();
                Monitor.Exit(queueLock);

                // Handlers are attached only while the command runs, so its messages reach the log
                // and the Sent and Received events; equal delegates remove them afterwards.
                currentCommand.Sent += new MessageSendHandler(OnSent);
                currentCommand.Received += new MessageReceiveHandler(OnReceived);

                // メッセージ送受信
                currentCommand.Run(stream, encoding, options, timeoutSeconds);

                currentCommand.Sent -= new MessageSendHandler(OnSent);
                currentCommand.Received -= new MessageReceiveHandler(OnReceived);

                // 完了を通知
                Monitor.Enter(completionLock);
                // Wakes every waiting Send, and each one checks whether its own command is still
                // running.
                Monitor.PulseAll(completionLock);
                Monitor.Exit(completionLock);

                // A command that reports IsBusy, such as LogoffCommand, stops the loop after it
                // completes, and the thread ends with currentCommand still set.
                if (currentCommand.IsBusy)
                    break;

                // Cleared between commands, so Cancel has nothing to abort while the connection is
                // idle.
                currentCommand = null;
            }
        }

        /// <summary>
        /// 待機中にTimedOutを発生させる間隔(ミリ秒)。
        /// </summary>
        public int PollMillis { get { return pollInterval; } set { pollInterval = value; } }
    }
}
