/*
 * Fetches and keeps the lists of ordinary commands and SITE commands that the server offers,
 * querying through the owning FtpSession. Each list is queried on its first read while the session
 * is connected and kept after that, so later reads return the same array. A failed query stores an
 * empty array and sets the matching error flag. Because that array is not null, no further query
 * is made.
 */
using System;

namespace MELVALOR.Net
{
    /// <summary>
    /// サーバーのコマンドを一覧でチェックする機能を提供します。
    /// </summary>
    public class CommandList
    {
        private FtpSession client;

        private string[] commands;
        private string[] siteCommands;
        private bool commandError;
        private bool siteCommandError;

        /// <summary>
        /// サーバーでの実行が可能なコマンドの一覧を取得します。
        /// </summary>
        /// <example>
        /// 一覧は最初に取得したときに保存されます。
        /// </example>
        public string[] Commands
        {
            get
            {
                // While disconnected and not yet loaded, null is returned and no query is made.
                if (commands == null && client.Connected)
                {
                    LoadCommandList();
                }
                return commands;
            }
        }

        /// <summary>
        /// サーバーのプラットホーム固有拡張命令(SITE)の一覧を取得します。
        /// </summary>
        public string[] SiteCommands
        {
            get
            {
                if (siteCommands == null && client.Connected)
                    LoadSiteCommandList();
                return siteCommands;
            }
        }
        /// <summary>
        /// Commandsでサーバーからのコマンドリスト取得に失敗したときに真を返します。
        /// </summary>
        public bool CommandError
        {
            get
            {
                // Reading the flag starts the load when connected; when disconnected with no list,
                // true is returned and commandError is left unchanged.
                if (commands == null)
                {
                    if (client.Connected)
                    {
                        LoadCommandList();
                    }
                    else
                    {
                        return true;
                    }
                }
                return this.commandError;
            }
        }

        /// <summary>
        /// SiteCommandsでサーバーからのプラットホーム固有命令の取得に失敗した場合に真を返します。
        /// </summary>
        public bool SiteCommandError
        {
            get
            {
                // Follows the same rule as CommandError, applied to the SITE list.
                if (this.siteCommands == null)
                {
                    if (this.client.Connected)
                        LoadSiteCommandList();
                    else
                        return true;
                }
                return this.siteCommandError;
            }
        }

        /// <summary>
        /// CommandListクラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="client">所有者のクラス</param>
        internal CommandList(FtpSession client)
        {
            // siteCommands also starts as null by default, so both lists are loaded on first use.
            this.commands = null;
            this.client = client;
            this.commandError = false;
            this.siteCommandError = false;
        }
        /// <summary>
        /// サーバーで実行可能なコマンドの一覧を取得します。
        /// </summary>
        private void LoadCommandList()
        {
            MELVALOR.Net.Command.CommandListQuery cmd = new MELVALOR.Net.Command.CommandListQuery();
            this.client.ExecuteCommand(cmd);

            // IsAborted after the query is taken as failure.
            if (!cmd.IsAborted)
            {
                this.commands = cmd.Commands;
            }
            else
            {
                this.commandError = true;
                // An empty array rather than null, so the getters do not query again.
                this.commands = new string[] { };
            }
        }

        /// <summary>
        /// サーバーからのサイトコマンド一覧を取得します。
        /// </summary>
        private void LoadSiteCommandList()
        {
            MELVALOR.Net.Command.CommandListQuery cmd = new MELVALOR.Net.Command.CommandListQuery("SITE");
            this.client.ExecuteCommand(cmd);

            if (!cmd.IsAborted)
            {
                this.siteCommands = cmd.Commands;

                // A list that contains SITE itself is treated as a failed query: it is replaced by
                // an empty array and the error flag is set.
                foreach (string item in this.siteCommands)
                {
                    if (item.Equals("SITE"))
                    {
                        this.siteCommands = new string[] { };
                        this.siteCommandError = true;
                        break;
                    }
                }
            }
            else
            {
                this.siteCommands = new string[] { };
                this.siteCommandError = true;
            }
        }
    }
}
