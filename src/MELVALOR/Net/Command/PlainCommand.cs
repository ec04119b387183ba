/*
 * Adds nothing to FtpCommand, so it behaves exactly as the base class does.
 */
namespace MELVALOR.Net.Command
{
    /// <summary>
    /// 独自の処理を持たないコマンド。
    /// </summary>
    internal class PlainCommand : FtpCommand
    {
        public PlainCommand()
        {
        }
    }
}
