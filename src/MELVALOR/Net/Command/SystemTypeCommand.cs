/*
 * Sends SYST and, when the reply is 215, keeps the trimmed reply text as the system type; any
 * other reply records an error, with a timeout message for the timeout code, and returns false.
 */
namespace MELVALOR.Net.Command
{
	internal class SystemTypeCommand : FtpCommand
	{
		private string systemType;

		public string SystemType { get { return systemType; } }

		public SystemTypeCommand()
		{
		}

		protected override bool Execute()
		{
			string command = "SYST";

			SendCommand(command);

			//応答は以下の通り。

			//215 システム名 システム名は、IANA のアサインド・ナンバーズで名前が定められているシステムの1つ ("type L8" が妥当な回答であることに注意)

			if (response.Code != FtpReply.SystemName)
			{
				if (response.Code == FtpReply.Timeout)
				{
					lastError = new Net.CommandError(response, command, "サーバーからのレスポンスがありませんでした。\r\n通信はタイムアウトしました。");
					return false;
				}
				lastError = new Net.CommandError(response, command);
				return false;
			}

			// SystemType stays null until this line runs, and it runs only on a 215 reply.
			systemType = response.GetLineText((int)FtpReply.SystemName).Trim();

			return true;
		}
	}
}
