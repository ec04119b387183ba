/*
 * Path values for the server. FtpPath keeps the text as given and takes its kind from the first
 * character. PathInfo makes a directory path end in '/', walks up to parents, and works out the
 * CDUP/CWD route between two directories. PathWithFilter splits a file path at its last '/' into a
 * PathInfo and a name; directory equality uses the normalized form, while RelativePath and Kind
 * still see the raw text.
 */
namespace MELVALOR.PathString {
    using System;
    using System.Collections;

    using MELVALOR.Net;

    /// <summary>
    /// <para>サーバー上のパスの抽象クラス</para>
    /// <para>ディレクトリのパスは'/'で終わり、ルートは"/"、空のパスはサーバーのカレントディレクトリです</para>
    /// </summary>
    internal abstract class FtpPath {
        private readonly string text;
        protected FtpPath(string text) {
            this.text = text;
        }
        public abstract string FullPath { get; }
        public abstract PathInfo Directory { get; }
        public abstract string Name { get; }
        public PathKind Kind {
            get {
                // For example, "" is Current, "/pub" is Absolute and "pub/a" is Relative.
                if(this.text.Length == 0) {
                    return PathKind.Current;
                }
                return this.text[0] == MELVALOR.IO.Path.DirectorySeparatorChar ? PathKind.Absolute : PathKind.Relative;
            }
        }
        /// <summary>
        /// 与えられたままのパス
        /// </summary>
        public string RelativePath {
            get { return this.text; }
        }
    }

    /// <summary>
    /// ディレクトリのパス
    /// </summary>
    internal class PathInfo : FtpPath {
        private readonly string path;
        /// <summary>
        /// ルートディレクトリ
        /// </summary>
        public PathInfo() : this(MELVALOR.IO.Path.DirectorySeparatorChar.ToString()) {
        }
        public PathInfo(string path) : base(path) {
            // A missing trailing '/' is added, so "a/b" becomes "a/b/". The empty path stays empty
            // and "/" stays the root.
            this.path = (path.Length == 0 || path.EndsWith(MELVALOR.IO.Path.DirectorySeparatorChar)) ? path : path + MELVALOR.IO.Path.DirectorySeparatorChar;
        }
        /// <summary>
        /// parentの下のディレクトリname。nameが'/'で始まれば、そのパスです
        /// </summary>
        public PathInfo(PathInfo parent, string name) : this(name.StartsWith(MELVALOR.IO.Path.DirectorySeparatorChar) ? name : parent.DirectoryPath + name) {
        }
        public string DirectoryPath {
            get { return this.path; }
        }
        public override string FullPath {
            get { return this.path; }
        }
        /// <summary>
        /// 一つ上のディレクトリ。ルートとカレントディレクトリではnull
        /// </summary>
        public override PathInfo Directory {
            get {
                // Both "" and "/" are shorter than 2, so they have no parent.
                if(this.path.Length < 2) {
                    return null;
                }
                // The search starts before the trailing '/': for "/a/b/" it starts at index 3,
                // finds the '/' at 2 and gives "/a/". For a relative "a/" nothing is found, index
                // -1 gives an empty string, and the parent is the current directory.
                return new PathInfo(this.path.Substring(0, this.path.LastIndexOf(MELVALOR.IO.Path.DirectorySeparatorChar, this.path.Length - 2) + 1));
            }
        }
        public PathInfo Parent {
            get { return this.Directory; }
        }
        public override string Name {
            get {
                string[] names = this.GetNames();
                // Removing empty entries drops the leading and trailing '/', so "/a/b/" gives "b"
                // and the root gives an empty name.
                return names.Length == 0 ? string.Empty : names[names.Length - 1];
            }
        }
        private string[] GetNames() {
            return this.path.Split(new char[] { MELVALOR.IO.Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
        }
        /// <summary>
        /// このディレクトリからtargetへ、一つずつCWDするディレクトリ名(上へは"..")の配列を返します
        /// </summary>
        public string[] GetRouteTo(PathInfo target) {
            string[] from = this.GetNames();
            string[] to = target.GetNames();
            int common = 0;
            // Names are compared ordinally, so a difference in case ends the common prefix.
            while(common < from.Length && common < to.Length && from[common].Equals(to[common])) {
                common++;
            }
            ArrayList route = new ArrayList();
            for(int i = common; i < from.Length; i++) {
                // One ".." for each remaining source name, then the target's remaining names. From
                // "/a/b/" to "/a/c/" the route is "..", "c", and a path to itself gives an empty
                // array.
                route.Add("..");
            }
            for(int i = common; i < to.Length; i++) {
                route.Add(to[i]);
            }
            return (string[])route.ToArray(typeof(string));
        }
        public override bool Equals(object obj) {
            // Comparing normalized paths makes PathInfo("/a") equal to PathInfo("/a/").
            return obj is PathInfo && ((PathInfo)obj).path.Equals(this.path);
        }
        public override int GetHashCode() {
            return this.path.GetHashCode();
        }
    }

    /// <summary>
    /// ディレクトリの中のファイル、又は名前のフィルタ
    /// </summary>
    internal class PathWithFilter : FtpPath {
        private readonly PathInfo directory;
        private readonly string name;
        public PathWithFilter(string path) : base(path) {
            // For "/example.txt" the index is 0, giving directory "/" and name "example.txt". With
            // no '/' the index is -1, so the directory is the empty current path and the whole
            // text is the name.
            int index = path.LastIndexOf(MELVALOR.IO.Path.DirectorySeparatorChar);
            this.directory = new PathInfo(path.Substring(0, index + 1));
            this.name = path.Substring(index + 1);
        }
        public override string FullPath {
            // Rebuilt from the two parts, so it reproduces the text the path was made from.
            get { return this.directory.FullPath + this.name; }
        }
        public override PathInfo Directory {
            get { return this.directory; }
        }
        public override string Name {
            get { return this.name; }
        }
        public PathInfo TargetDirectory {
            get { return this.directory; }
        }
        public string TargetName {
            get { return this.name; }
        }
        public string TargetPath {
            get { return this.FullPath; }
        }
    }
}
