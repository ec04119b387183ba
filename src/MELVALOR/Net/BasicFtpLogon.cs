// FTPクライアント接続BasicFTPユーザ認証
using System;

namespace MELVALOR.Net
{
    /// <summary>
    /// 基本ユーザー認証を行うクラスです。
    /// </summary>
    public class BasicFtpLogon : System.ICloneable, IFtpLogon
    {
        /// <summary>
        /// Credentials are stored as given and read only by Connection and Clone; loggedOn turns
        /// true once the server accepts the logon.
        /// </summary>
        string userId;
        string password;
        bool loggedOn;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="UserID">ユーザー名</param>
        /// <param name="Password">パスワード</param>
        public BasicFtpLogon(string UserID, string Password)
        {
            this.userId = UserID;
            this.password = Password;
            this.loggedOn = false;
        }

        /// <summary>
        /// Called with each server reply, and the result tells the caller whether another command
        /// follows: a 220 greeting is answered with USER, 331 with PASS, and 230 marks the logon
        /// done and ends the exchange.
        /// </summary>
        bool IFtpLogon.Connection(string reply, out string command, out string displayCommand)
        {
            displayCommand = null;
            // A reply shorter than three characters has no reply code, so the exchange stops and
            // no command is sent.
            if (reply.Length < 3)
            {
                command = null;
                return false;
            }

            switch (reply.Substring(0, 3))
            {
                case "220":
                    command = "USER " + userId;
                    return true;
                case "331":
                    command = "PASS " + password;
                    // The display form hides the password, so anything shown or logged carries
                    // PASS ******** instead of the real text.
                    displayCommand = "PASS ********";
                    return true;
                case "230":
                    command = null;
                    this.loggedOn = true;
                    return false;
                default:
                    command = null;
                    return false;
            }
        }

        /// <summary>
        /// Logoff is a single QUIT, and false tells the caller that no further command follows.
        /// </summary>
        bool IFtpLogon.Exit(string reply, out string command)
        {
            command = "QUIT";
            return false;
        }

        void IFtpLogon.Initialize()
        {
            this.loggedOn = false;
        }

        bool IFtpLogon.Logon
        {
            get { return this.loggedOn; }
        }

        /// <summary>
        /// The copy carries the same credentials but starts logged off, whatever the state of this
        /// instance.
        /// </summary>
        public Object Clone()
        {
            return new BasicFtpLogon(this.userId, this.password);
        }
    }
}
