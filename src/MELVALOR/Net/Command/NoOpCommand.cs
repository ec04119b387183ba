/*
 * Execute sends nothing and always reports success, so running this command finishes at once.
 */
namespace MELVALOR.Net.Command
{
    /// <summary>
    /// 何も送信せず、常に成功するコマンド
    /// </summary>
    internal class NoOpCommand : FtpCommand
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NoOpCommand()
        {
        }

        protected override bool Execute()
        {
            return true;
        }
    }
}
