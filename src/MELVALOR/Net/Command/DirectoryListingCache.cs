/*
 * Matching and expiry checks for one entry of the listing cache, which is keyed by a path ending
 * in '/'.
 */
namespace MELVALOR.Net.Command {
    using System;

    using MELVALOR.PathString;

    internal partial class DirectoryListingCache {
        private partial class ListingEntry {
            /// <summary>
            /// ディレクトリのパス、又はファイルのパスに'/'を付けたものがKeyと同じかどうか
            /// </summary>
            public bool IsFor(FtpPath path) {
                if(path is PathInfo) {
                    return this.Key.Equals(((PathInfo)path).DirectoryPath);
                }
                // A file path gets a '/' appended, so "/pub/a.txt" matches the key "/pub/a.txt/"
                // and never its directory "/pub/".
                return this.Key.Equals(path.FullPath + MELVALOR.IO.Path.DirectorySeparatorChar);
            }
            /// <summary>
            /// 作成から指定した秒数がまだ経っていないかどうか
            /// </summary>
            public bool IsFresh(int seconds) {
                // Compares against local time. With 0 seconds, an entry is stale as soon as it is
                // made.
                return DateTime.Now < this.created.AddSeconds(seconds);
            }
        }
    }
}
