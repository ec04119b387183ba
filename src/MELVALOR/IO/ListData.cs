/*
 * Types for one parsed entry of a server listing. ListData holds the fields of a line. Permission
 * holds a Unix-style mode split into owner, group and other flags plus the special bits.
 * IListDataLoader turns a whole listing text into an array of entries, and Path supplies the '/'
 * separator that the path classes use.
 */
namespace MELVALOR.IO {
    using System;

    /// <summary>
    /// サーバー上のパスの区切り文字
    /// </summary>
    internal static class Path {
        public const char DirectorySeparatorChar = '/';
    }

    /// <summary>
    /// 一覧の一行が表すファイル又は、ディレクトリ
    /// </summary>
    public class ListData {
        public bool IsDirectory { get; set; }
        public Permission Permission { get; set; }
        public string OwnerUser { get; set; }
        public string OwnerGroup { get; set; }
        public long Length { get; set; }
        public DateTime Date { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// 読み込み、書き込み、実行の権限
    /// </summary>
    [Flags]
    public enum PermissionFlag {
        /// <summary>
        /// The values are the bits of one Unix mode digit, so they combine by OR: Read | Write is
        /// 6, and all three together are 7.
        /// </summary>
        Execute = 1,
        Write = 2,
        Read = 4,
    }

    /// <summary>
    /// 所有者、グループ、その他の権限と、特殊ビット
    /// </summary>
    public class Permission {
        /// <summary>
        /// All fields are readonly and set only by the constructor, so a Permission cannot change
        /// after it is built.
        /// </summary>
        public readonly bool IsDirectory;
        public readonly PermissionFlag User;
        public readonly PermissionFlag Group;
        public readonly PermissionFlag Other;
        public readonly bool SetUID;
        public readonly bool SetGID;
        public readonly bool Sticky;
        public Permission(bool isDirectory, PermissionFlag user, PermissionFlag group, PermissionFlag other, bool setUID, bool setGID, bool sticky) {
            this.IsDirectory = isDirectory;
            this.User = user;
            this.Group = group;
            this.Other = other;
            this.SetUID = setUID;
            this.SetGID = setGID;
            this.Sticky = sticky;
        }
    }

    /// <summary>
    /// 一覧の文字列をリストデータに変換します。
    /// </summary>
    public interface IListDataLoader {
        ListData[] GetDatas(string StringData);
    }
}
