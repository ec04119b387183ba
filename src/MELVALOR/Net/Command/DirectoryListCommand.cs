/*
 * Gives a directory list the listing text that the inner ListCommand received over LIST.
 */
namespace MELVALOR.Net.Command {
    using System;

    internal partial class DirectoryListCommand {
        private readonly ListCommand listCommand;
        /// <summary>
        /// LISTで受信した一覧
        /// </summary>
        protected override string GetListingText() {
            return this.listCommand.ListingText;
        }
    }
}
