/*
 * Parses Unix-style directory listing lines into ListData records, and provides FTP
 * control-connection commands along with a listing and timestamp cache that they share.
 * UnixListDataLoader tries its regexes in order on each line and decodes permissions, owner, size,
 * date and name. Lines that fail to parse are dropped. FtpCommand reads raw bytes, cuts out
 * complete CRLF lines and passes them to ServerResponse until a final reply line is counted.
 * Cache-aware commands check DirectoryListingCache before contacting the server and store fresh
 * listings or MDTM times afterwards. Several commands send a bare name when the target's directory
 * equals session.Path, so session.Path must be kept current by ChangeDirectoryCommand.
 */
namespace MELVALOR.IO {
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Text;
    using System.Text.RegularExpressions;
    /// <summary>
    /// Turns the text of an ls -l style listing into ListData records. The regex list can be
    /// replaced through Pattrens, and TimeDifference shifts only times that include an hour and
    /// minute.
    /// </summary>
    public class UnixListDataLoader : IListDataLoader {
        /// <summary>
        /// Captures ten permission characters, skips the link count, then captures owner, group,
        /// size, month, day, and either a year or an hour:minute pair, with the rest of the line as
        /// Name. The pattern is not anchored, so a match may begin anywhere in the line.
        /// </summary>
        private const string ABBREVIATED_MONTH_NAME_FORMAT = @"(?<Permission>[ldrwxsStT\-]{10}) +[^ ]+ +(?<User>[^ ]+) +(?<Group>[^ ]+) +(?<Length>[\d]+) +(?<Month>[\w]+) +(?<Day>[\d]+) +((?<Year>[\d]+)|(?<Hour>[\d]+):+(?<Minute>[\d]+)) +(?<Name>.+)";
        /// <summary>
        /// Same as the pattern above without the Group capture. For lines it matches, Group reads
        /// as an empty string.
        /// </summary>
        private const string ABBREVIATED_MONTH_NAME_NO_GROUP_FORMAT = @"(?<Permission>[ldrwxsStT\-]{10}) +[^ ]+ +(?<User>[^ ]+) +(?<Length>[\d]+) +(?<Month>[\w]+) +(?<Day>[\d]+) +((?<Year>[\d]+)|(?<Hour>[\d]+):+(?<Minute>[\d]+)) +(?<Name>.+)";
        /// <summary>
        /// Variant whose month and day are numbers, each followed by a CJK suffix character. The
        /// numeric month feeds the M or MM parse formats in getDateTime.
        /// </summary>
        private const string NUMBERED_MONTH_NAME_FORMAT = @"(?<Permission>[ldrwxsStT\-]{10}) +[^ ]+ +(?<User>[^ ]+) +(?<Group>[^ ]+) +(?<Length>[\d]+) +(?<Month>[\d]+)月 +(?<Day>[\d]+)日 +((?<Year>[\d]+)|(?<Hour>[\d]+):+(?<Minute>[\d]+)) +(?<Name>.+)";
        /// <summary>
        /// Tolerance for year-less dates: such a date is moved back a year only when it lies more
        /// than this many minutes ahead of the local clock.
        /// </summary>
        private const int _MIN_OF_HOUR = 60;
        /// <summary>
        /// Added in getDateTime only to entries that carry hour and minute. It is zero unless set.
        /// </summary>
        private TimeSpan _TimeDifference;
        /// <summary>
        /// Ordered list of compiled Regex objects. getDataFromLine uses the first one that matches,
        /// so earlier patterns take priority.
        /// </summary>
        private System.Collections.ArrayList _PatternArray;
        /// <summary>
        /// ローカル-サーバー間の時刻の差を取得・設定します。
        /// </summary>
        public TimeSpan TimeDifference {
            get {
                return this._TimeDifference;
            }
            set {
                this._TimeDifference = value;
            }
        }
        /// <summary>
        /// 文字列をリストデータに変換するのに使用する正規表現のリストを取得・設定します。
        /// </summary>
        public string[] Pattrens {
            get {
                // Only the compiled Regex objects are stored, so the pattern strings are rebuilt
                // from them on each read.
                string[] al = new string[this._PatternArray.Count];
                for(int i = 0; i < this._PatternArray.Count; i++) {
                    al[i] = ((Regex)this._PatternArray[i]).ToString();
                }
                return al;
            }
            set {
                // Assigning replaces every pattern, including the three defaults. Each string is
                // compiled here, so an invalid pattern throws on assignment rather than during
                // parsing.
                this._PatternArray = new ArrayList();
                foreach(string str in value) {
                    this._PatternArray.Add(new Regex(str, RegexOptions.Compiled));
                }
            }
        }
        /// <summary>
        /// 初期化
        /// </summary>
        public UnixListDataLoader() {
            // Order decides priority: the pattern with a Group column comes first, then the
            // no-group pattern, then the numeric-month pattern.
            this._PatternArray = new ArrayList();
            this._PatternArray.Add(new Regex(ABBREVIATED_MONTH_NAME_FORMAT, RegexOptions.Compiled));
            this._PatternArray.Add(new Regex(ABBREVIATED_MONTH_NAME_NO_GROUP_FORMAT, RegexOptions.Compiled));
            this._PatternArray.Add(new Regex(NUMBERED_MONTH_NAME_FORMAT, RegexOptions.Compiled));

            this._TimeDifference = TimeSpan.Zero;
        }
        /// <summary>
        /// 文字列データから、各要素がListDataオブジェクトとなった
        /// 配列を返します。
        /// 正規表現の解析に失敗したものは、含まれませんので、
        /// 入力文字列と、返ってきた結果の要素数は異なることがあります。
        /// ※改行コードは、\r\n、\nのいずれでも可です。
        /// ※TimeDifferenceは、このメソッドで反映されます。
        /// </summary>
        /// <param name="StringData">入力文字列</param>
        /// <returns>ListDataオブジェクトとなった配列</returns>
        public ListData[] GetDatas(string StringData) {
            System.Collections.ArrayList oAl = new ArrayList();

            // CRLF is folded to LF so that one Split on LF handles both line endings without
            // leaving a stray CR at the end of each line.
            StringData = StringData.Replace("\r\n", "\n");

            ListData ld;
            // Blank lines, such as the one after a trailing line break, match no pattern and are
            // skipped. Unparsable lines and the . and .. entries are skipped the same way, so the
            // result can be shorter than the line count.
            foreach(string str in StringData.Split(new char[] { '\n' })) {
                ld = getDataFromLine(str);
                if(ld != null) {
                    oAl.Add(ld);
                }
            }
            // Passing the element type gives a typed ListData array. Input with no parsable line
            // yields an empty array.
            return (ListData[])oAl.ToArray(typeof(ListData));
        }

        /// <summary>
        /// Unix型リスト形式の一行から、リストデータを取得する。
        /// 解析に失敗すると、nullを返す。
        /// </summary>
        /// <param name="Line">リスト形式の一行</param>
        /// <returns>解析されたデータ</returns>
        private ListData getDataFromLine(string Line) {
            try {
                Match match = null;
                // Stops at the first successful match. If none succeeds, match holds the last
                // failed match, or stays null when the pattern list is empty.
                foreach(Regex regex in this._PatternArray) {
                    match = regex.Match(Line);
                    if(match.Success) {
                        break;
                    }
                }
                if(match == null || !match.Success) {
                    return null;
                }

                ListData ld = new ListData();

                string strPermission = match.Groups["Permission"].Value;
                // Only a leading d marks a directory. Links and other entry types are reported as
                // non-directories.
                if(strPermission[0] == 'd') {
                    ld.IsDirectory = true;
                } else {
                    ld.IsDirectory = false;
                }
                // An uppercase S or T means the special bit is set without the matching execute
                // bit. It sets the flag here but adds nothing to the permission sum below.
                bool setUID = (strPermission[3] == 's') || (strPermission[3] == 'S');
                bool setGID = (strPermission[6] == 's') || (strPermission[6] == 'S');
                bool setSticky = (strPermission[9] == 't') || (strPermission[9] == 'T');
                // Each class is summed as read 4, write 2, execute 1, and a lowercase s or t in
                // the execute slot also counts 1. For example, -rwsr-xr-x gives user 4+2+1=7 with
                // setUID true, group 5 and other 5.
                PermissionFlag permissionUser = (PermissionFlag)((strPermission[1] == 'r' ? 4 : 0) + (strPermission[2] == 'w' ? 2 : 0) + (strPermission[3] == 'x' ? 1 : 0) + (strPermission[3] == 's' ? 1 : 0));
                PermissionFlag permissionGroup = (PermissionFlag)((strPermission[4] == 'r' ? 4 : 0) + (strPermission[5] == 'w' ? 2 : 0) + (strPermission[6] == 'x' ? 1 : 0) + (strPermission[6] == 's' ? 1 : 0));
                PermissionFlag permissionOther = (PermissionFlag)((strPermission[7] == 'r' ? 4 : 0) + (strPermission[8] == 'w' ? 2 : 0) + (strPermission[9] == 'x' ? 1 : 0) + (strPermission[9] == 't' ? 1 : 0));
                ld.Permission = new Permission(ld.IsDirectory, permissionUser, permissionGroup, permissionOther, setUID, setGID, setSticky);

                ld.OwnerUser = match.Groups["User"].Value;
                ld.OwnerGroup = match.Groups["Group"].Value;

                // A pattern without a Length group reads as an empty string, which becomes 0. A
                // size too large for long makes long.Parse throw, and the catch below drops the
                // line.
                ld.Length = match.Groups["Length"].Value == string.Empty ? 0 : long.Parse(match.Groups["Length"].Value);

                // getDateTime catches its own parse failures and falls back to DateTime.MinValue,
                // so a bad date does not drop the entry.
                ld.Date = getDateTime(match);


                string name = match.Groups["Name"].Value;
                // For a link, Name holds the link name, then ->, then the target. The cut ends one
                // character before the arrow to remove the space in front of it. A link line
                // without -> makes Substring throw, so that line is dropped.
                if(strPermission[0] == 'l') {	//シンボリックリンク
                    name = name.Substring(0, (name.IndexOf("->") - 1));
                }
                // Only the text after the last slash is kept, so a name printed with a path prefix
                // is reduced to its final segment.
                if(name.IndexOf('/') == -1) {
                    ld.Name = name;
                } else {
                    ld.Name = name.Substring(name.LastIndexOf('/') + 1);
                }
                // Current and parent directory entries are removed, so callers see only real
                // children.
                if(ld.Name.Equals(".") || ld.Name.Equals("..")) {
                    return null;
                }

                return ld;
            } catch {
                return null;
            }
        }
        /// <summary>
        /// リストの日時部分を解析して、DateTimeオブジェクトを返す。
        /// </summary>
        /// <param name="e">解析する日時部分</param>
        /// <returns>解析されたデータ</returns>
        private DateTime getDateTime(Match e) {
            // Builds a space-separated string of year, month, day, hour, minute and second,
            // filling absent parts with defaults, then parses it against the formats below.
            string strUnit = string.Empty;

            string year = e.Groups["Year"].Value;

            // A line that shows a time instead of a year gets the current local year. An explicit
            // year is left-padded to four digits.
            strUnit += (year == string.Empty ? DateTime.Now.ToString("yyyy") : e.Groups["Year"].Value.PadLeft(4, '0'));

            string month = e.Groups["Month"].Value;
            // The month is not padded. A numeric 3 fits yyyy M dd, 12 fits MM, and an abbreviation
            // such as Jan fits MMM under the invariant culture.
            strUnit += " " + (month == string.Empty ? "01" : e.Groups["Month"].Value);

            string day = e.Groups["Day"].Value;
            // Day, hour and minute are padded to two digits to satisfy dd, HH and mm. A line with
            // a year and no time gets 00:00.
            strUnit += " " + (day == string.Empty ? "01" : e.Groups["Day"].Value.PadLeft(2, '0'));

            string hour = e.Groups["Hour"].Value;
            strUnit += " " + (hour == string.Empty ? "00" : e.Groups["Hour"].Value.PadLeft(2, '0'));

            string minute = e.Groups["Minute"].Value;
            strUnit += " " + (minute == string.Empty ? "00" : e.Groups["Minute"].Value.PadLeft(2, '0'));

            string sec = e.Groups["Second"].Value;
            // None of the default patterns has a Second group, so with them the seconds part is
            // 00.
            strUnit += " " + (sec == string.Empty ? "00" : e.Groups["Second"].Value.PadLeft(2, '0'));


            string[] formats = new string[] { "yyyy M dd HH mm ss", "yyyy MM dd HH mm ss", "yyyy MMM dd HH mm ss" };

            DateTime result;
            try {
                // ParseExact accepts any one of the formats. If none fits, the result becomes
                // DateTime.MinValue instead of an exception.
                result = DateTime.ParseExact(strUnit, formats, System.Globalization.DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
            } catch {
                result = DateTime.MinValue;
            }

            if(year.Length == 0) {	// 年の表記がない場合、未来の日時なら前年とみなす
                // Example: an entry from late in one year, read early in the next year, is first
                // parsed into the current year. That puts it months ahead of now, so it is moved
                // back one year. A time up to an hour ahead is left as is.
                if(DateTime.Now.AddMinutes(_MIN_OF_HOUR) < result) {
                    result = result.AddYears(-1);
                }
            }

            // Only entries that carried an hour and minute are shifted. Entries with a year keep
            // their midnight value.
            if(hour.Length != 0) {
                result += this._TimeDifference;
            }

            return result;
        }
    }
}

namespace MELVALOR.Net.Command {
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// <para>コマンドクラスの抽象クラス</para>
    /// <para>コマンドに該当する、基本的なメソッドを定義・実装する</para>
    /// </summary>
    internal abstract partial class FtpCommand {
        /// <summary>
        /// Line terminator used to cut complete lines from the raw stream and passed to
        /// ServerResponse.Append.
        /// </summary>
        private const string EOL = "\r\n";
        private const int TIMEOUT_MSEC = 1024 * 10;
        private MessageReceiveHandler handlerReceive;	// メッセージ受信時
        private MessageSendHandler handlerSend;	// メッセージ送信時

        /// <summary>
        /// Each message given to OnMessage is recorded here as a Send entry. MessageQueue wraps a
        /// synchronized queue, so other threads can read it.
        /// </summary>
        public readonly MessageQueue Messages;
        private int timeoutMSec;

        private Stream stream;
        private bool isComplete;
        private bool isErrorOrAbort;
        protected CommandError lastError;
        protected ServerResponse response;
        protected Encoding encoding;
        protected SessionOptions session;

        /// <summary>
        /// Base behaviour sends nothing and reports success. Derived commands override it to
        /// perform their requests.
        /// </summary>
        protected virtual bool Execute() {
            return true;
        }

        /// <summary>
        /// The message is queued before the send handler runs, so it is recorded even when no
        /// handler is attached.
        /// </summary>
        protected void OnMessage(MessageArgs e) {
            this.Messages.Enqueue(new MessageQueue.QueuedMessage(
                MessageQueue.QueuedMessage.MessageKind.Send, e));
            if(this.handlerSend != null) {
                this.handlerSend(this, e);
            }
        }
        /// <summary>
        /// True until isComplete is set, so a command that has not yet executed counts as running.
        /// </summary>
        public bool IsRunning {
            get {
                return !this.isComplete;
            }
        }
        /// <summary>
        /// <para>エラー、中止かどうかを取得します</para>
        /// </summary>
        public bool IsAborted {
            get {
                return this.isErrorOrAbort;
            }
        }
        public virtual bool IsBusy {
            get {
                return false;
            }
        }

        /// <summary>
        /// Received text that ServerResponse has not consumed yet. It is kept between WaitResponse
        /// calls, so a reply that arrived with an earlier read is not lost.
        /// </summary>
        private string responseBuffer = string.Empty;
        public FtpCommand() {
            this.Messages = new MessageQueue();
            this.response = new ServerResponse();
        }
        /// <summary>
        /// Waits The Response.
        /// </summary>
        /// <returns>False if TimeOut or the stream failed else True.</returns>
        private bool WaitResponse() {
            // Leftover text is fed to the response first. When that already completes a reply, the
            // method returns without touching the stream.
            this.responseBuffer = this.response.Append(this.responseBuffer, EOL);
            //余分なレスポンスが残っている時
            if (0 < this.response.FinalLineCount) {
                return true;
            }
            // Records the buffer length last seen by the parse loop below, so that loop ends once
            // Append stops consuming text.
            int len = 0;
            byte[] buffer = new byte[1024];
            string rest = string.Empty;
            
            // The deadline is pushed forward after every successful read, so the timeout limits
            // idle time between chunks, not the total wait.
            DateTime deadline = DateTime.Now.AddMilliseconds(this.timeoutMSec);	//実際に停止するタイムアウト日時
            bool complete;
            while (true) {
                int nowread = 0;
                try {
                    // A read exception ends the wait with false, and the unfinished text in rest
                    // is discarded.
                    nowread = this.stream.Read(buffer, 0, buffer.Length);
                } catch {
                    complete = false;
                    break;
                }
                // Zero bytes means nothing arrived. The loop polls every 50 ms until the deadline
                // passes, then reports a timeout.
                if (nowread == 0) {
                    if (deadline < DateTime.Now) {
                        return false;
                    }
                    System.Threading.Thread.Sleep(50);
                } else {
                    deadline = DateTime.Now.AddMilliseconds(this.timeoutMSec);
                    // Bytes are decoded with code page 50220 and appended to any unfinished line
                    // left from the previous read.
                    string received = rest + Encoding.GetEncoding(50220).GetString(buffer, 0, nowread);
                    rest = string.Empty;
                    // Only whole lines move on. For example, a chunk holding 220 Ready followed by
                    // CRLF and then a 2 passes the complete line now and keeps the 2 in rest for
                    // the next read.
                    if (!received.EndsWith(EOL)) {	//受信したRawレスポンスの最後は、改行コードでない時
                        int m = received.LastIndexOf(EOL);	//完全なレスポンスの取り出し
                        if (m == -1) {
                            rest = received;
                            received = string.Empty;
                        } else {
                            rest = received.Substring(m + 2);
                            received = received.Substring(0, m + 2);
                        }
                    }
                    // When no full line has arrived yet, an empty string is appended and reported
                    // to receive listeners.
                    this.responseBuffer += received;

                    this.OnMessageReceived(new MessageArgs(received, MessageTypes.Receive));

                    // Append is called again while it keeps shortening the buffer, so several
                    // lines in one chunk are all processed. The method returns as soon as a final
                    // reply line is counted.
                    while (len != this.responseBuffer.Length) {
                        len = this.responseBuffer.Length;
                        this.responseBuffer = this.response.Append(this.responseBuffer, EOL);
                        if (0 < this.response.FinalLineCount) {
                            return true;
                        }
                    }
                }
            }
            // Reached only after a read exception, so the value here is false.
            return complete;
        }

        protected virtual void OnIdle() {
        }
    }
}

namespace MELVALOR.Net.Command {
    using System;
    using System.Collections;

    /// <summary>
    /// <para>複数の通信を伴うコマンドのクラス</para>
    /// </summary>
    internal partial class CompositeCommand : FtpCommand {
        /// <summary>
        /// Child commands in the order given to the constructor, followed by any added through
        /// AddCommand.
        /// </summary>
        protected ArrayList commands;
        /// <summary>
        /// 複数のコマンドを必要とするコマンドのインスタンスを生成します
        /// </summary>
        /// <param name="commands">実行するコマンド</param>
        public CompositeCommand(params FtpCommand[] commands) {
            // The ArrayList copies the array's elements, so later additions go through AddCommand.
            this.commands = new ArrayList(commands);
        }
        protected void AddCommand(FtpCommand command) {
            this.commands.Add(command);
        }

        /// <summary>
        /// Relays a child's sent message as this command's own, so it reaches this command's
        /// Messages queue and send handler.
        /// </summary>
        private void Command_MessageSent(object sender, MessageArgs e) {
            this.OnMessage(e);
        }
        private void Command_MessageReceived(object sender, MessageArgs e) {
            this.OnMessageReceived(e);
        }
    }
}

namespace MELVALOR.Net.Command {
    using System;
    using System.Collections;

    /// <summary>
    /// コマンドのキュー
    /// </summary>
    internal class CommandQueue {
        /// <summary>
        /// FIFO storage in which index 0 holds the oldest command.
        /// </summary>
        private ArrayList list;
        /// <summary>
        /// Queueに登録されているデータの数を取得します
        /// </summary>
        public int Count {
            get {
                // Count, Enqueue and Dequeue all lock the same list object, so they never
                // interleave with each other.
                lock(this.list) { return this.list.Count; }
            }
        }
        /// <summary>
        /// 初期化
        /// </summary>
        public CommandQueue() {
            this.list = ArrayList.Synchronized(new ArrayList());
        }

        /// <summary>
        /// 要素をキューに追加します
        /// </summary>
        /// <param name="command">キューに追加する要素</param>
        public void Enqueue(FtpCommand command) {
            lock(this.list) this.list.Add(command);
        }
        /// <summary>
        /// 要素を先入れ先出しでキューから取得します
        /// </summary>
        /// <returns>キューの先頭要素</returns>
        public FtpCommand Dequeue() {
            // The emptiness check, the read and the removal run under one lock, so two threads
            // cannot take the same head element. An empty queue throws InvalidOperationException.
            lock(this.list) {
                if(this.list.Count == 0) {
                    throw new InvalidOperationException();
                }
                FtpCommand command = (FtpCommand)this.list[0];
                // RemoveAt(0) shifts the remaining elements down, keeping the next command at
                // index 0.
                this.list.RemoveAt(0);
                return command;
            }
        }
    }
}

namespace MELVALOR.Net.Command {
    using System;

    using MELVALOR.Net.DataConnection;

    /// <summary>
    /// <para>データ接続を伴うコマンドの抽象クラス</para>
    /// </summary>
    internal abstract class DataCommand : FtpCommand {
        protected DataConnectionBase dataChannel;
        protected ConnectionParameters settings;

        public event DataEventHandler DataReceived;
        protected virtual void RaiseDataReceived(DataEventArgs e) {
            if(this.DataReceived != null) {
                this.DataReceived(this, e);
            }
        }
        public event DataEventHandler DataSent;
        protected virtual void RaiseDataSent(DataEventArgs e) {
            if(this.DataSent != null) {
                this.DataSent(this, e);
            }
        }
        public DataConnectionBase DataChannel {
            get {
                return this.dataChannel;
            }
        }
        public DataCommand(ConnectionParameters settings) {
            this.settings = settings;
        }
        /// <summary>
        /// Its (object, DataEventArgs) signature lets it be attached as an event handler. It
        /// re-raises the data as DataReceived with this command as sender.
        /// </summary>
        protected void OnProgress(object sender, DataEventArgs e) {
            this.RaiseDataReceived(e);
        }
        protected void OnDataSent(object sender, DataEventArgs e) {
            this.RaiseDataSent(e);
        }
    }
}

namespace MELVALOR.Net.Command {
    using System;
    using System.Collections;

    using MELVALOR.PathString;

    /// <summary>
    /// <para>カレントディレクトリを変更するコマンドのクラス</para>
    /// </summary>
    internal class ChangeDirectoryCommand : FtpCommand {
        private readonly PathInfo target;

        /// <summary>
        /// 移動先のディレクトリを必要とするコマンドのインスタンスを生成します
        /// </summary>
        /// <param name="target">移動先のディレクトリ</param>
        public ChangeDirectoryCommand(PathInfo target) {
            this.target = target;
        }
        /// <summary>
        /// With session.Enabled, the move goes one directory at a time along a route from
        /// session.Path. Otherwise a single CWD to the target's full directory path is sent.
        /// </summary>
        protected override bool Execute() {
            if(this.session.Enabled) {
                // Each route element is a directory name or .., so CWD and CDUP are sent one step
                // at a time and session.Path follows every successful step.
                Queue queue = new Queue(this.session.Path.GetRouteTo(this.target));	// CWDを行うディレクトリまでのパス配列Queue
                bool isAbsolute = true;
                while(queue.Count != 0) {
                    string path = queue.Dequeue() as string;
                    if(!this.ChangeDirectory(path)) {
                        // The first not-found failure restarts the walk. The separator is sent
                        // first, followed by the route computed from a new PathInfo. A second
                        // failure, or any other error code, returns false.
                        if(this.response.Code == FtpReply.FileNotFound && isAbsolute != false) {	//pathが絶対パスを指定していて、CWDに失敗したら
                            isAbsolute = false;
                            queue = new Queue();

                            queue.Enqueue(MELVALOR.IO.Path.DirectorySeparatorChar.ToString());
                            foreach(string name in new PathInfo().GetRouteTo(this.target)) {			//<ルートからの相対パスの再取得を行う
                                queue.Enqueue(name);
                            }
                        } else {
                            return false;
                        }
                    } else {
                        // .. moves session.Path to its parent, and any other name is appended to
                        // it, so session.Path matches the server after each successful step.
                        if(path.Equals("..")) {
                            this.session.Path = this.session.Path.Parent;
                        } else {
                            this.session.Path = new PathInfo(this.session.Path, path);
                        }
                    }
                    // Clears the previous reply, so its code is not read as the result of the next
                    // step.
                    this.response.Reset();
                }
                return true;
            } else {
                if(this.session.Path.Equals(this.target)) {	//パスが同一なら
                    return true;	//CWDを呼ばない
                } else if(this.ChangeDirectory(this.target.DirectoryPath)) {	//（パスは異なるが）cwdに成功したら
                    this.session.Path = this.target;
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// カレントディレクトリをdirにセットします
        /// </summary>
        /// <param name="dir">カレントディレクトリのパス</param>
        /// <returns>成功したかどうか</returns>
        private bool ChangeDirectory(string dir) {
            string strCWD;
            // .. is sent as CDUP, so a step back up never uses CWD with an argument.
            if(dir.Equals("..")) {
                strCWD = "CDUP";
            } else {
                strCWD = "CWD " + dir;
            }
            this.SendCommand(strCWD);
            // Complete succeeds. A syntax error or not-found gets a missing-directory message
            // naming the target. NoResponse gets a timeout message. Any other code keeps the
            // server's reply alone.
            switch(this.response.Code) {	//レスポンスコードによって
                case FtpReply.Complete:	//処理完了
                    return true;
                case FtpReply.ArgumentSyntaxError:	//パラメータが構文エラー、サーバーが存在しないディレクトリを受け取った時の処理
                case FtpReply.FileNotFound:
                    this.lastError = new CommandError(this.response, strCWD, "存在しないディレクトリを参照しようとしました。\r\n" + this.target.DirectoryPath);
                    return false;
                case FtpReply.NoResponse:
                    this.lastError = new CommandError(this.response, strCWD, "サーバーからのレスポンスがありませんでした。\r\n通信はタイムアウトしました。");
                    return false;
                default:	//その他エラーへ
                    this.lastError = new CommandError(this.response, strCWD);
                    return false;
            }
        }
    }
}

namespace MELVALOR.Net.Command {
    using System;
    using System.Collections;

    using MELVALOR.PathString;

    /// <summary>
    /// パスごとのタイムスタンプを保持するクラス
    /// </summary>
    internal class ListingCache {
        /// <summary>
        /// Timestamps keyed by the full path string, one per path.
        /// </summary>
        private Hashtable entries;
        /// <summary>
        /// Lists of timestamps grouped under their parent's DirectoryPath, so all children of a
        /// directory can be dropped together.
        /// </summary>
        private Hashtable entriesByDirectory;
        public ListingCache() {
            this.entries = new Hashtable();
            this.entriesByDirectory = new Hashtable();
        }
        public void Add(DirectoryListingCache.PathTimestamp stamp) {
            // Removing first lets Add replace an existing stamp instead of throwing on a duplicate
            // Hashtable key.
            this.entries.Remove(stamp.Path.FullPath);
            this.entries.Add(stamp.Path.FullPath, stamp);	//HashにAdd

            // A stamp whose path has no Directory is kept only in the flat table.
            PathInfo parent = stamp.Path.Directory;
            if (parent != null) {
                if(this.entriesByDirectory.Contains(parent.DirectoryPath)){//すでに、保存されているなら、
                    ArrayList list = (ArrayList)this.entriesByDirectory[parent.DirectoryPath];
                    list.Add(stamp);
                    return;
                }
                ArrayList al = new ArrayList();	//登録してないなら
                al.Add(stamp);
                this.entriesByDirectory[parent.DirectoryPath] = al;
            }

        }
        /// <summary>
        /// Returns null when no stamp exists. Freshness is checked by DirectoryListingCache, not
        /// here.
        /// </summary>
        public DirectoryListingCache.PathTimestamp this[FtpPath path] {
            get {
                if(this.entries.Contains(path.FullPath)) {
                    return (DirectoryListingCache.PathTimestamp)this.entries[path.FullPath];
                }
                return null;
            }
        }
        public void Clear() {
            // New tables replace the old ones, dropping every entry at once.
            this.entries = new Hashtable();
            this.entriesByDirectory = new Hashtable();
        }
        public void RemovePath(FtpPath path) {
            if(this.entries.Contains(path.FullPath)) {
                this.entries.Remove(path.FullPath);
            }
            // Only a PathInfo removes its children. Every stamp grouped under its key is deleted
            // from the flat table, and then the group itself is dropped.
            if(path is PathInfo && this.entriesByDirectory.Contains(path.FullPath)) {
                foreach(DirectoryListingCache.PathTimestamp stamp in ((ArrayList)this.entriesByDirectory[path.FullPath])) {
                    this.entries.Remove(stamp.Path.FullPath);
                }
                this.entriesByDirectory.Remove(path.FullPath);
            }
        }
        public void RemoveUnderPath(FtpPath path) {
            if(this.entries.Contains(path.FullPath)) {
                this.entries.Remove(path.FullPath);
            }
            if(path is PathInfo) {
                // The keys are copied first because groups are removed during the loop. Any key
                // whose text begins with the path text counts as under it.
                foreach(string key in new ArrayList(this.entriesByDirectory.Keys)) {
                    if(key.StartsWith(path.FullPath)) {
                        foreach(DirectoryListingCache.PathTimestamp stamp in ((ArrayList)this.entriesByDirectory[key])) {
                            this.entries.Remove(stamp.Path.FullPath);
                        }
                        this.entriesByDirectory.Remove(key);
                    }
                }
            }
        }

    }
}

namespace MELVALOR.Net.Command {
    using System;

    using MELVALOR.PathString;

    /// <summary>
    /// <para>有効期間のあるタイムスタンプを扱うコマンドの抽象クラス</para>
    /// </summary>
    internal abstract class ExpiringCommand : FtpCommand {
        /// <summary>
        /// Set by derived commands' Execute and exposed through ModifiedTime.
        /// </summary>
        protected DateTime modifiedTime;
        protected FtpPath path;
        protected readonly DirectoryListingCache cache;
        private readonly TimeSpan maxAge;
        public ExpiringCommand(FtpPath path, TimeSpan maxAge, DirectoryListingCache cache) {
            this.path = path;
            this.cache = cache;
            this.maxAge = maxAge;
        }
        /// <summary>
        /// 取得したタイムスタンプ
        /// </summary>
        public DateTime ModifiedTime {
            get {
                return this.modifiedTime;
            }
        }
    }
}

namespace MELVALOR.Net.Command {
    using System;

    using MELVALOR.PathString;

    /// <summary>
    /// <para>日時を指定するコマンドの抽象クラス</para>
    /// </summary>
    internal abstract class DateStampedCommand : FtpCommand {
        protected DateTime timestamp;
        protected FtpPath path;
        protected readonly DirectoryListingCache cache;
        public DateStampedCommand(FtpPath path, DateTime timestamp, DirectoryListingCache cache) {
            this.path = path;
            this.cache = cache;
            this.timestamp = timestamp;
        }
    }
}

namespace MELVALOR.Net.Command {
    using System;

    using MELVALOR.PathString;

    /// <summary>
    /// <para>DELEのコマンドのクラス</para>
    /// </summary>
    internal class DeleteCommand : FtpCommand {
        private readonly PathWithFilter target;

        /// <summary>
        /// Pathを必要とするコマンドのインスタンスを生成します
        /// </summary>
        /// <param name="target">削除するパス</param>
        public DeleteCommand(PathWithFilter target) {
            this.target = target;
        }
        protected override bool Execute() {
            string command;
            if(this.target.TargetDirectory.Equals(this.session.Path)) {	//ファイルを含んでいるディレクトリが、カレントディレクトリと同じなら
                command = "DELE " + this.target.TargetName;
            } else {	//カレントディレクトリではないことを意味する
                command = "DELE " + this.target.TargetPath;
            }
            this.SendCommand(command);
            // ActionCompleted and Complete both count as success. Not-found gets a message naming
            // the full target path.
            switch(this.response.Code) {	//レスポンスコードによって
                case FtpReply.ActionCompleted:
                case FtpReply.Complete:	//処理完了
                    return true;
                case FtpReply.FileNotFound:
                    this.lastError = new CommandError(this.response, command, "ファイル又は、フォルダの削除に失敗しました。\r\nファイル又は、フォルダ " + this.target.TargetPath + " は存在しないか、アクセスできない状態です。");
                    return false;
                case FtpReply.NoResponse:
                    this.lastError = new CommandError(this.response, command, "サーバーからのレスポンスがありませんでした。\r\n通信はタイムアウトしました。");
                    return false;
                default://その他エラーへ
                    this.lastError = new CommandError(this.response, command);
                    return false;
            }
        }
    }
}

namespace MELVALOR.Net.Command {
    using System;
    using System.Collections;

    /// <summary>
    /// 送受信したメッセージのキュー
    /// </summary>
    internal class MessageQueue {
        /// <summary>
        /// Count locks the inner queue, while Enqueue and Dequeue rely on the synchronized wrapper.
        /// </summary>
        public int Count {
            get {
                lock(this.queue) { return this.queue.Count; }
            }
        }
        public void Enqueue(QueuedMessage message) {
            this.queue.Enqueue(message);
        }
        /// <summary>
        /// Throws InvalidOperationException when the queue is empty, as Queue.Dequeue does.
        /// </summary>
        public QueuedMessage Dequeue() {
            return (QueuedMessage)this.queue.Dequeue();
        }
        private Queue queue = Queue.Synchronized(new Queue());
        public MessageQueue() {
        }
        /// <summary>
        /// Immutable pairing of one message with whether it was sent or received.
        /// </summary>
        public class QueuedMessage {
            public readonly MessageKind Kind;
            public readonly MessageArgs Args;
            public QueuedMessage(MessageKind kind, MessageArgs args) {
                this.Kind = kind;
                this.Args = args;
            }
            public enum MessageKind {
                Send = 0,
                Receive = 1,
            }
        }
    }
}

namespace MELVALOR.Net.Command {
    using System;
    using System.Collections;
    using System.IO;
    using System.Threading;

    using MELVALOR.PathString;

    /// <summary>
    /// ディレクトリのリストとタイムスタンプを一定時間キャッシュするクラス
    /// </summary>
    internal partial class DirectoryListingCache {
        /// <summary>
        /// ListingEntry objects guarded by listingLock. AddListing replaces any entry with the same
        /// Key, so each Key appears once.
        /// </summary>
        private readonly ArrayList listings;
        /// <summary>
        /// Lifetime in seconds for both cached listings and timestamps, 10 by default.
        /// </summary>
        private int cacheSeconds;
        /// <summary>
        /// Separate reader-writer locks let listing access and timestamp access proceed
        /// independently. Readers share a lock, and writers hold it exclusively.
        /// </summary>
        private ReaderWriterLock listingLock;
        private readonly ListingCache timestamps;
        private ReaderWriterLock timestampLock;
        public int CacheSeconds {
            get {
                return this.cacheSeconds;
            }
            set {
                this.cacheSeconds = value;
            }
        }
        public DirectoryListingCache() {
            this.listings = new ArrayList();
            this.timestamps = new ListingCache();
            this.cacheSeconds = 10;
            this.listingLock = new ReaderWriterLock();
            this.timestampLock = new ReaderWriterLock();
        }
        /// <summary>
        /// The two stores are cleared one after the other, each under its own lock, so a reader can
        /// briefly see cleared listings while the timestamps still remain.
        /// </summary>
        public void Clear() {
            try {
                this.listingLock.AcquireWriterLock(Timeout.Infinite);
                this.listings.Clear();
            } finally {
                this.listingLock.ReleaseWriterLock();
            }
            try {
                this.timestampLock.AcquireWriterLock(Timeout.Infinite);
                this.timestamps.Clear();
            } finally {
                this.timestampLock.ReleaseWriterLock();
            }
        }
        public void Remove(FtpPath path) {
            try {
                this.listingLock.AcquireWriterLock(Timeout.Infinite);
                // Only the first match is removed. The break also leaves the loop before the
                // enumerator of the modified list advances again.
                foreach(ListingEntry entry in this.listings) {
                    if(entry.IsFor(path)) {
                        this.listings.Remove(entry);
                        break;
                    }
                }
            } finally {
                this.listingLock.ReleaseWriterLock();
            }
        }
        public void RemoveUnder(FtpPath path) {
            try {
                this.listingLock.AcquireWriterLock(Timeout.Infinite);
                // The loop iterates over a snapshot array, so several entries can be removed from
                // the list inside it.
                foreach(ListingEntry entry in this.listings.ToArray()) {
                    if(entry.IsUnderPath(path)) {
                        this.listings.Remove(entry);
                    }
                }
            } finally {
                this.listingLock.ReleaseWriterLock();
            }
        }
        public void Invalidate(FtpPath path, bool recursive) {
            try {
                this.timestampLock.AcquireWriterLock(Timeout.Infinite);
                // Recursive removes the path and every directory key beneath it. Otherwise only
                // the path and, for a directory, the stamps grouped directly under it are removed.
                if(recursive) {
                    this.timestamps.RemoveUnderPath(path);
                } else {
                    this.timestamps.RemovePath(path);
                }
            } finally {
                this.timestampLock.ReleaseWriterLock();
            }
        }
        /// <summary>
        /// Returns the first matching entry's text only while it is fresh. A stale entry yields
        /// null but stays in the list until it is replaced or removed.
        /// </summary>
        public string GetListing(FtpPath path) {
            try {
                this.listingLock.AcquireReaderLock(Timeout.Infinite);
                foreach(ListingEntry entry in this.listings) {
                    if(entry.IsFor(path)) {
                        if(entry.IsFresh(this.cacheSeconds)) {
                            return entry.Listing;
                        }
                        return null;
                    }
                }
                return null;
            } finally {
                this.listingLock.ReleaseReaderLock();
            }
        }
        public void AddListing(string listing, FtpPath path) {
            // The path's full text is added as a header line, so the first block is keyed by the
            // requested path. Later blocks carry their own header lines.
            StringReader reader = new StringReader(path.FullPath + "\r\n" + listing + "\r\n");
            string block = string.Empty;
            // Splits the text into blocks separated by blank lines. A block is stored only when a
            // blank line follows it; the appended CRLF supplies that line when the listing ends
            // with a line break.
            while(reader.Peek() != -1) {
                string line = reader.ReadLine();
                if(line.Length == 0) {
                    // A PathInfo serves as its own base directory. For any other path kind, the
                    // parent directory resolves relative headers.
                    ListingEntry entry = new ListingEntry(block, path is PathInfo ? (PathInfo)path : path.Directory);
                    try {
                        this.listingLock.AcquireWriterLock(Timeout.Infinite);
                        foreach(ListingEntry old in this.listings) {
                            // An existing entry with the same normalised Key is replaced, so the
                            // newest listing of a directory wins.
                            if(old.Key.Equals(entry.Key)) {
                                this.listings.Remove(old);
                                break;
                            }
                        }
                        this.listings.Add(entry);
                    } finally {
                        this.listingLock.ReleaseWriterLock();
                    }
                    block = string.Empty;
                } else {
                    // Lines are rejoined with CRLF, so the stored body uses CRLF whatever ReadLine
                    // split on.
                    block = block + line + "\r\n";
                }
            }
            reader.Close();
        }
        public PathTimestamp GetPathTime(FtpPath path) {
            try {
                this.timestampLock.AcquireReaderLock(Timeout.Infinite);
                PathTimestamp stamp = this.timestamps[path];
                if(stamp != null && stamp.IsFresh(this.cacheSeconds)) {
                    return stamp;
                }
                return null;
            } finally {
                this.timestampLock.ReleaseReaderLock();
            }
        }
        public void SetPathTime(FtpPath path, DateTime time) {
            try {
                this.timestampLock.AcquireWriterLock(Timeout.Infinite);
                this.timestamps.Add(new PathTimestamp(path, time));
            } finally {
                this.timestampLock.ReleaseWriterLock();
            }
        }
        private partial class ListingEntry {
            /// <summary>
            /// Normalised directory path taken from the block's header line.
            /// </summary>
            public readonly string Key;
            public readonly string Listing;
            private DateTime created;
            public ListingEntry(string block, PathInfo directory) {
                StringReader reader = new StringReader(block);
                this.Key = reader.ReadLine();
                // Example with / as separator and /home/ as DirectoryPath: backslashes become
                // separators, ./sub: loses its colon, gains a trailing slash to become ./sub/, is
                // prefixed to /home/./sub/, then loses ./ to give /home/sub/.
                this.Key = this.Key.Replace('\\', MELVALOR.IO.Path.DirectorySeparatorChar);
                if(this.Key.EndsWith(":")) {
                    this.Key = this.Key.Substring(0, this.Key.Length - 1);
                }
                if(!this.Key.EndsWith(MELVALOR.IO.Path.DirectorySeparatorChar.ToString())) {
                    this.Key = this.Key + MELVALOR.IO.Path.DirectorySeparatorChar;
                }
                if(!this.Key.StartsWith(MELVALOR.IO.Path.DirectorySeparatorChar.ToString())) {
                    this.Key = directory.DirectoryPath + this.Key;
                }
                this.Key = this.Key.Replace("./", string.Empty);
                int length = -1;
                string single = new string(MELVALOR.IO.Path.DirectorySeparatorChar, 1);
                string twice = new string(MELVALOR.IO.Path.DirectorySeparatorChar, 2);
                // Repeats until the length stops changing, so runs of three or more separators
                // collapse to one.
                while(length != this.Key.Length) {
                    length = this.Key.Length;
                    this.Key = this.Key.Replace(twice, single);
                }
                // Everything after the header line becomes the listing body.
                this.Listing = reader.ReadToEnd();
                reader.Close();
                this.created = DateTime.Now;
            }
            /// <summary>
            /// A directory path matches by plain prefix on Key, including its own key. A filtered
            /// path must be followed by a separator, so only directories beneath it match.
            /// </summary>
            public bool IsUnderPath(FtpPath path) {
                if(path is PathInfo) {
                    return this.Key.StartsWith(path.FullPath);
                }
                return path is PathWithFilter && this.Key.StartsWith(path.FullPath + MELVALOR.IO.Path.DirectorySeparatorChar);
            }
        }
        public class PathTimestamp {
            public readonly FtpPath Path;
            public readonly DateTime Time;
            private DateTime recordedAt;
            public PathTimestamp(FtpPath path, DateTime time) {
                this.Path = path;
                this.Time = time;
                this.recordedAt = DateTime.Now;
            }
            /// <summary>
            /// Fresh strictly before recordedAt plus seconds. With the default 10, a stamp serves
            /// lookups for ten seconds; zero or a negative value makes it stale at once.
            /// </summary>
            public bool IsFresh(int seconds) {
                return DateTime.Now < this.recordedAt.AddSeconds(seconds);
            }
        }
    }
}

namespace MELVALOR.Net.Command {
    using System;

    using MELVALOR.PathString;

    /// <summary>
    /// <para>キャッシュを利用するコマンドの抽象クラス</para>
    /// <para>キャッシュにリストがあれば、通信を行いません</para>
    /// </summary>
    internal abstract class CacheAwareCommand : CompositeCommand {
        private FtpPath path;
        private DirectoryListingCache cache;
        private string listing;
        private Reporter reporter;
        protected abstract string GetListingText();
        public string Listing {
            get {
                return this.listing;
            }
        }
        /// <summary>
        /// Starts with no child commands; subclasses add theirs through AddCommand.
        /// </summary>
        public CacheAwareCommand(FtpPath path, DirectoryListingCache cache, Reporter reporter) : base(new FtpCommand[0]) {
            this.path = path;
            this.cache = cache;
            this.reporter = reporter;
        }
        /// <summary>
        /// A directory is served from its own cached listing. Any other path first tries its
        /// parent's listing and then an entry under its own path, and the child commands run only
        /// when both miss.
        /// </summary>
        protected override bool Execute() {
            if(this.path is PathInfo) {
                this.listing = this.cache.GetListing(this.path);
                if(this.listing != null) {
                    return true;
                }
            } else {
                this.listing = this.cache.GetListing(this.path.Directory);
                if(this.listing != null) {
                    return true;
                }
                this.listing = this.cache.GetListing(this.path);
                if(this.listing != null) {
                    return true;
                }
            }
            // On success, the fetched text is reported, stored and read back, so Listing holds the
            // cache's stored body rather than the raw text.
            if(!base.Execute()) {
                return false;
            }
            this.reporter.Report(this.GetListingText());
            this.cache.AddListing(this.GetListingText(), this.path);
            this.listing = this.cache.GetListing(this.path);
            // False when the read-back finds nothing, for example when the text ended without a
            // line break and no block was stored.
            return this.listing != null;
        }
    }
}

namespace MELVALOR.Net.Command {
    using System;

    using MELVALOR.PathString;

    /// <summary>
    /// <para>ディレクトリのリストを取得するコマンドのクラス</para>
    /// </summary>
    internal partial class DirectoryListCommand : CacheAwareCommand {
        /// <summary>
        /// The data command and then the list command are appended to the empty base list. The list
        /// command is built around the same data command.
        /// </summary>
        public DirectoryListCommand(DataCommand dataCommand, FtpPath path, DirectoryListingCache cache, Reporter reporter) : base(path, cache, reporter) {
            this.listCommand = new ListCommand(dataCommand, path);
            this.AddCommand(dataCommand);
            this.AddCommand(this.listCommand);
        }
    }
}

namespace MELVALOR.Net.Command {
    using System;

    /// <summary>
    /// <para>LOGINのコマンドのクラス</para>
    /// </summary>
    internal partial class LogonCommand : FtpCommand {
        private readonly string initialReply;
        private readonly IFtpLogon logon;
        public LogonCommand(IFtpLogon logon, string initialReply) {
            this.logon = logon;
            this.initialReply = initialReply;
        }
        protected override bool Execute() {
            string reply = this.initialReply;

            // Retries while the logon callback supplies new credentials; each pass answers the
            // reply text of the last login.
            while(true) {
                // A null reply text ends the logon as failed.
                if(reply == null) {
                    return false;
                }
                string command;
                string displayCommand;
                // When the callback supplies no further command, logon.Logon decides the outcome:
                // false counts as cancelled, true as logged on.
                if(!this.logon.Connection(reply, out command, out displayCommand)) {
                    if(!this.logon.Logon) {	//キャンセルなら
                        return false;
                    }
                    return true;
                }
                // Clears the reply before sending, so the text read afterwards belongs to this
                // login step only.
                this.response.Reset();
                if(!this.Login(command, displayCommand)) {	//ログオンに失敗したら
                    break;	//ループ離脱
                }
                reply = this.response.Text;
            }
            // Reached only after Login returns false. The error carries the current response with
            // a fixed no-response message.
            this.lastError = new CommandError(this.response, string.Empty, "サーバーからのレスポンスがありませんでした。\r\n通信はタイムアウトしました。");
            return false;
        }
    }
}

namespace MELVALOR.Net.Command {
    using System;
    using System.Globalization;

    using MELVALOR.PathString;

    /// <summary>
    /// <para>MDTMのコマンドのクラス</para>
    /// <para>キャッシュになければ、MDTMでタイムスタンプを取得します</para>
    /// </summary>
    internal class ModificationTimeCommand : ExpiringCommand {
        public ModificationTimeCommand(FtpPath path, TimeSpan maxAge, DirectoryListingCache cache) : base(path, maxAge, cache) {
        }
        protected override bool Execute() {
            // A fresh cached stamp answers without any server traffic.
            DirectoryListingCache.PathTimestamp ts = this.cache.GetPathTime(this.path);	//TimeStampを
            if(ts != null) {
                this.modifiedTime = ts.Time;
                return true;
            }
            string command;
            // The bare name is sent when the file's directory is session.Path; otherwise the full
            // path is sent.
            if(this.path.Directory.Equals(this.session.Path)) {	//ファイルを含んでいるディレクトリが、カレントディレクトリと同じなら
                command = "MDTM " + this.path.Name;	//相対パス
            } else {
                command = "MDTM " + this.path.FullPath;
            }
            this.SendCommand(command);
            // Only a FileState reply counts as success.
            switch(this.response.Code) {	//レスポンスコードによって
                case FtpReply.FileState:
                    // A 213 reply carries "yyyyMMddHHmmss", e.g. "20240105130700", and may add
                    // fractional seconds, e.g. "20240105130700.250".
                    string result = this.response.GetLineText((int)FtpReply.FileState).Trim();
                    string[] formats = new string[] { "yyyyMMddHHmmss", "yyyyMMddHHmmss.FFFFFFF" };
                    // A reply matching neither format makes ParseExact throw, and the exception is
                    // not caught here. On success the time is cached for later lookups within
                    // CacheSeconds.
                    this.modifiedTime = DateTime.ParseExact(result, formats, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                    this.cache.SetPathTime(this.path, this.modifiedTime);	//TimeStampを保存
                    return true;
                case FtpReply.NoResponse:
                    this.lastError = new CommandError(this.response, command, "サーバーからのレスポンスがありませんでした。\r\n通信はタイムアウトしました。");
                    return false;
                default:	//レスポンスがない、エラー
                    this.lastError = new CommandError(this.response, command);
                    return false;
            }
        }
    }
}
