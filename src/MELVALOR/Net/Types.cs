/*
 * Shared enums, event argument classes, delegates and the logon interface used by the connection
 * and command code. FtpReply names server reply codes and adds client-side codes from 10000 up for
 * replies that never arrived. MessageArgs and DataEventArgs carry control-line text and byte
 * counts to the handler delegates, and IFtpLogon drives the logon and logoff exchange one reply at
 * a time.
 */
using System;

namespace MELVALOR.Net
{
    /// <summary>
    /// サーバーの応答コード。10000以上は、応答がないときなどにクライアントが付けるコードです。
    /// </summary>
    internal enum FtpReply
    {
        DataConnectionAlreadyOpen = 125,
        FileStatusOkay = 150,
        ActionCompleted = 200,
        FileState = 213,
        SystemName = 215,
        TransferComplete = 226,
        Complete = 250,
        /// <summary>
        /// Has the same value as Complete, so both names compare equal and a switch can list only
        /// one of them.
        /// </summary>
        FileActionCompleted = 250,
        ArgumentSyntaxError = 501,
        FileNotFound = 550,
        NoResponse = 10001,
        /// <summary>
        /// Has the same value as NoResponse, so a missing reply reads as either name.
        /// </summary>
        Timeout = 10001
    }

    /// <summary>
    /// パスの種類。Relativeは'/'で始まらないパス、Currentは空のパス(サーバーのカレントディレクトリ)です。
    /// </summary>
    internal enum PathKind
    {
        Absolute,
        Relative,
        Current
    }

    /// <summary>
    /// プロキシの種類
    /// </summary>
    internal enum ProxyKind
    {
        None
    }

    /// <summary>
    /// データコネクションの接続モード
    /// </summary>
    internal enum ConnectionModes
    {
        Active,
        Passive
    }

    /// <summary>
    /// 一覧取得の種類
    /// </summary>
    internal enum ListType
    {
        List,
        NameList
    }

    /// <summary>
    /// 転送モード
    /// </summary>
    internal enum TransferTypes
    {
        ASCII,
        BINARY
    }

    /// <summary>
    /// メッセージの方向
    /// </summary>
    internal enum MessageTypes
    {
        Send,
        Receive
    }

    /// <summary>
    /// 送受信したメッセージ
    /// </summary>
    internal class MessageArgs : EventArgs
    {
        /// <summary>
        /// Text is the raw line, which MessageLog trims of CR and LF before writing.
        /// </summary>
        public readonly string Text;
        public readonly MessageTypes Type;

        public MessageArgs(string text, MessageTypes type)
        {
            this.Text = text;
            this.Type = type;
        }
    }

    /// <summary>
    /// データ転送の通知
    /// </summary>
    internal class DataEventArgs : EventArgs
    {
        /// <summary>
        /// One batch of transferred bytes, not a running total; Receive raises it with the count it
        /// has gathered so far.
        /// </summary>
        public readonly int ByteCount;

        public DataEventArgs(int byteCount)
        {
            this.ByteCount = byteCount;
        }
    }

    internal delegate void MessageSendHandler(object sender, MessageArgs e);
    internal delegate void MessageReceiveHandler(object sender, MessageArgs e);
    internal delegate void DataEventHandler(object sender, DataEventArgs e);

    /// <summary>
    /// ログオンとログオフで送るコマンドを、サーバーの応答から決めるインターフェースです。
    /// </summary>
    public interface IFtpLogon
    {
        /// <summary>
        /// 応答replyに続けて送るコマンドを返します。送るものがなければfalseを返します。
        /// </summary>
        /// <param name="reply">直前の応答</param>
        /// <param name="command">送るコマンド</param>
        /// <param name="displayCommand">ログに表示するコマンド。nullならcommandを表示します</param>
        bool Connection(string reply, out string command, out string displayCommand);

        /// <summary>
        /// ログオフで送るコマンドを返します。さらに送るものがあればtrueを返します。
        /// </summary>
        bool Exit(string reply, out string command);

        void Initialize();

        /// <summary>
        /// ログオンが完了したかどうか
        /// </summary>
        bool Logon { get; }
    }
}
