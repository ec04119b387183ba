/*
 * Holds a base path and an Enabled flag as public fields; a new instance starts with no path and
 * Enabled false.
 */
using MELVALOR.Net.Command;
using MELVALOR.PathString;

namespace MELVALOR.Net
{
    /// <summary>
    /// セッションのオプションを保持するクラス
    /// </summary>
    internal class SessionOptions
    {
        /// <summary>
        /// 基準となるパス。
        /// </summary>
        public PathString.PathInfo Path;
        public bool Enabled;

        public SessionOptions()
        {
            Path = null;
            Enabled = false;
        }
    }
}
