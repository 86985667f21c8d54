/*
 * Turns quest recruitment on or off, which lets friends join.
 */
using System;

namespace BattleServer.Shared.Message
{
	/// <summary>
	/// フレンドを呼ぶメッセージ
	/// </summary>
	[Serializable]
	public class InviteJoinEnabledMessage : FixedCommandMassage
	{
		/// <summary>true=クエスト募集</summary>
		public bool Enabled;

		/// <summary>
		/// コマンドタイプ
		/// </summary>
		public override Command command
		{
			get
			{
				// Always InviteJoinEnabled, matching its case in Commands.Cast.
				return Command.InviteJoinEnabled;
			}
			set
			{
			}
		}
	}
}
