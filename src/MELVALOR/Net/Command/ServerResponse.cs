/*
 * Collects the reply lines the server sends for one command. Append takes raw received text,
 * consumes one separator-terminated line per call and returns the rest. Lines are grouped into one
 * ResponseLine per reply code, so a multi-line reply builds a single entry whose IsContinuation
 * turns false on its last line. Text keeps every raw line and Code the code of the latest line,
 * and Reset clears all of them for the next reply.
 */
using System;
using System.Collections;
using MELVALOR;

namespace MELVALOR.Net.Command
{
    internal partial class ServerResponse
    {
        /// <summary>
        /// One ResponseLine per distinct reply code, in the order the codes first arrived.
        /// </summary>
        ArrayList lines;						// エントリリスト
        string text;							// ヘッダテキスト
        int code;							// レスポンスコード
		
        /// <summary>
        /// 継続行でないエントリ数
        /// </summary>
        public int FinalLineCount
        {
            // Counts entries whose latest line was not a continuation, which are the replies that
            // have finished.
            get
            {
                int count = 0;
                foreach (ResponseLine line in lines)
                {
                    if (!line.IsContinuation)
                        count++;
                }
                return count;
            }
        }

        public string Text
        {
            get { return text; }
        }

        /// <summary>
        /// Returns the combined body text of the entry with that code, or null when no line carried
        /// it.
        /// </summary>
        public string GetLineText(int lineCode)
        {
            foreach (ResponseLine line in lines)
            {
                if (line.Code == lineCode)
                {
                    return line.Text;
                }
            }

            return null;
        }

        public FtpReply Code { get { return (FtpReply) code; } }

        public ServerResponse()
        {
            lines = new ArrayList();
            text = "";
        }

        /// <summary>
        /// 既存のレスポンスのエントリとテキストを引き継ぎ、指定したコードを持つレスポンスオブジェクトを生成します。
        /// </summary>
        /// <param name="source"></param>
        /// <param name="replyCode"></param>
        public ServerResponse(ServerResponse source, FtpReply replyCode)
        {
            // The entry list is the same object as the source's, not a copy, so later appends
            // through either response show in both; only the code differs.
            lines = source.lines;
            text = source.text;
            code = (int)replyCode;
        }
        

        public void Reset()
        {
            lines = new ArrayList();
            text = string.Empty;
            code = 0;
        }

        /// <summary>
        /// True only when an entry with that code has received its final line; a reply still in
        /// continuation does not count.
        /// </summary>
        public bool HasFinalCode(FtpReply replyCode)
        {
            foreach (ResponseLine line in lines)
            {
                if (line.Code == (int) replyCode && !line.IsContinuation)
                {
					return true;
                }
            }

            return false;
        }
        
        public string Append(string received, string separator)
        {
            string body;
            string rest;
            int lineCode;
            bool continuation;
			string line;

            rest = received;
            // Without a complete line nothing is consumed, and the input comes back unchanged.
            if (rest.IndexOf(separator) == -1)
                return rest;

            line = rest.Substring(0, rest.IndexOf(separator) + separator.Length);
            rest = rest.Substring(line.Length);

            // Example with a CRLF separator: 150-Opening CRLF gives code 150, continuation true
            // and body Opening CRLF, and a later 150 Done CRLF adds Done CRLF to the same entry
            // and sets continuation false. A line without three leading digits takes the code of
            // the last entry, so a coded line must come first.
            if (IsDigits(line, 0, 3))
            {
                lineCode = int.Parse(line.Substring(0, 3));
                continuation = line[3] == '-';
                body = line.Substring(4);
            } 
            else 
            {
                lineCode = ((ResponseLine)lines[lines.Count - 1]).Code;
                continuation = true;
                body = line;
            }

            ResponseLine newLine = new ResponseLine(lineCode);
            // A code that is already present extends its entry instead of adding a new one.
            foreach (ResponseLine existing in lines)
            {
                if (existing.Code == lineCode)
                {
                    existing.Append(body);
                    existing.IsContinuation = continuation;
                    newLine = null;
                    break;
                }
            }
            if (newLine != null)
            {
                newLine.Append(body);
                newLine.IsContinuation = continuation;
                lines.Add(newLine);
            }

            text += line;
            code = lineCode;

            return rest;
        }

        #region 内部クラス

        /// <summary>
        /// サーバーから取得した文字列情報を集合させます。
        /// </summary>
        partial class ResponseLine
        {
            /// <summary>
            /// コードを取得します。
            /// </summary>
            public readonly int Code;
            string text;
            public bool IsContinuation;

            public ResponseLine(int code)
            {
                Code = code;
            }

            public string Text
            {
                get { return text; }
            }

            public void Append(string body)
            {
                text += body;
            }
        }

        #endregion

		/// <summary>
		/// Accepts only the ASCII digits 0 to 9, and returns false when the string ends before
		/// length characters.
		/// </summary>
		bool IsDigits(string value, int start, int length)
		{
			for (int index = start; index < start + length; index++) {
				if (value.Length <= index)
				{
					return false;
				}
				
				char c = value[index];
				if (c != '0' && c != '1' && c != '2' && c != '3' && c != '4' && c != '5' && c != '6' && c != '7' && c != '8' && c != '9')
				{
					return false;
				}
			}
			
			return true;
		}
    }
}
