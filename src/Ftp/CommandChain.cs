using System.Collections;
using MELVALOR.Net;

namespace Ftp
{
	/// <summary>
	/// 複数の動作の集まり
	/// </summary>
	internal partial class CommandChain
		:FtpCommand
	{
		/// <summary>
		/// 子動作指定コンストラクタ
		/// </summary>
		/// <param name="commands">子動作</param>
		public CommandChain(FtpCommand[] commands) : base(false)
		{			
			dh = new ArrayList(commands);
		}

		/// <summary>
		/// 保護コンストラクタ
		/// </summary>
		protected CommandChain() : base(false)
		{
			dh = new ArrayList();
		}

		/// <summary>
		/// 子動作記録
		/// </summary>
		/// <param name="command">子動作</param>
		protected void AddCommand(FtpCommand command)
		{
			this.dh.Add(command);
		}

		/// <summary>
		/// 自動実行
		/// </summary>
		/// <returns>成功状態フラグ</returns>
		protected override bool RunChain()
		{
			// Children run in the order they were added; the first child whose kd is set stops the
			// chain, so later children never run.
			foreach(FtpCommand command in this.dh)
			{
				// Handlers are attached only for the duration of each child's run, so a child's
				// messages are forwarded through this chain and never after it returns.
				command.kk += new MessageSendHandler(this.OnChildMessageSent);
				command.kj += new MessageReceiveHandler(this.OnChildMessageReceived);
				this.__n32ebb1abcc1c601ceb9c4e3c(command);
				command.kk -= new MessageSendHandler(this.OnChildMessageSent);
				command.kj -= new MessageReceiveHandler(this.OnChildMessageReceived);

				// 子動作失敗時は子動作を親動作として動作失敗
				if (command.kd == true)
				{
					// The failing child's kg becomes this chain's da, so callers see the child's
					// own failure as the chain's.
					this.da = command.kg;
					return false;
				}
			}

			// An empty chain runs nothing and reports success.
			return true;
		}

		/// <summary>
		/// 子動作の送信メッセージを親動作の送信メッセージにして再送信
		/// </summary>
		/// <param name="sender">発送者</param>
		/// <param name="args">メッセージ</param>
		private void OnChildMessageSent(object sender, MessageArgs args)
		{
			this.de(args);
		}

		/// <summary>
		/// 子動作の受信メッセージを親動作の受信メッセージにして再送信
		/// </summary>
		/// <param name="sender">発送者</param>
		/// <param name="args">メッセージ</param>
		private void OnChildMessageReceived(object sender, MessageArgs args)
		{
			this.__n32ebb1abcc1c601ceb9c4e3c(args);
		}
	}
}
