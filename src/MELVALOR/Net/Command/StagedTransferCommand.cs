/*
 * Lists a remote directory over a data connection by combining a DataCommand with an NlstCommand.
 * The listing text goes to the CacheAwareCommand base through GetListingText.
 */
using MELVALOR.PathString;

namespace MELVALOR.Net.Command
{
    /// <summary>
    /// データコネクションを用いて一覧を取得するコマンドの実装
    /// </summary>
    internal class StagedTransferCommand : CacheAwareCommand
    {
        private readonly NlstCommand command;

        public StagedTransferCommand(DataCommand dataCommand, string listOption, bool recursive, FtpPath path, DirectoryListingCache cache, Reporter reporter)
            : base(path, cache, reporter)
        {

            // For a recursive listing the letter R is appended directly to the list option.
            if (recursive)
                command = new NlstCommand(dataCommand, listOption + "R", path);
            else
                command = new NlstCommand(dataCommand, listOption, path);

            // Added in this order: first the data command, then the listing command that uses its
            // channel.
            AddCommand(dataCommand);
            AddCommand(command);
        }

        /// <summary>
        /// The text comes from the NlstCommand, so it is available only after that command has run.
        /// </summary>
        protected override string GetListingText()
        {
            return command.ListingText;
        }
    }
}
