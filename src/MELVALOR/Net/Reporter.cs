/*
 * Writes results such as listings to a TextWriter, one line per call, and locks the writer so
 * lines from different threads do not mix.
 */
using System.IO;

namespace MELVALOR.Net
{
    /// <summary>
    /// 取得した一覧などの結果を、プログラムに渡します。
    /// </summary>
    internal class Reporter
    {
        readonly TextWriter writer;

        public Reporter(TextWriter writer)
        {
            this.writer = writer;
        }

        public void Report(string text)
        {
            lock (writer)
            {
                writer.WriteLine(text);
            }
        }
    }
}
