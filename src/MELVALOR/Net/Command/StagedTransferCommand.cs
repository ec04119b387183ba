using MELVALOR.PathString;

namespace MELVALOR.Net.Command
{
    /// <summary>
    /// データコネクションを用いて一覧を取得するコマンドの実装
    /// </summary>
    internal class StagedTransferCommand : CacheAwareCommand
    {
        private readonly NlstCommand command;

        public StagedTransferCommand(DataCommand dataCommand, string listCommand, bool recursive, FtpPath path, DirectoryListingCache cache, Reporter reporter)
            : base(path, cache, reporter)
        {

            // The data command is queued before the listing command, so the data channel is ready
            // before the listing is requested.
            DataCommand channel = dataCommand;

            // For a recursive listing the letter R is appended directly to the list command text.
            if (recursive)
                command = new NlstCommand(channel, listCommand + "R", path);
            else
                command = new NlstCommand(channel, listCommand, path);

            AddCommand(channel);
            AddCommand(command);
        }

        protected override string GetCommandText()
        {
            return command.ListingText;
        }
    }
}
