using MELVALOR.PathString;

namespace MELVALOR.Net.Command
{
    /// <summary>
    /// IFtpClientコマンド「RNFR」「RNTO」の実装。
    /// </summary>
    internal class RenameCommand : FtpCommand
    {
        /// <summary>
        /// Source and destination are kept only for the RNFR and RNTO exchange.
        /// </summary>
        readonly FtpPath source;
        readonly FtpPath destination;

        public RenameCommand(FtpPath source, FtpPath destination)
        {
            this.source = source;
            this.destination = destination;
        }
    }
}
