/*
 * Retirement notice for a player, telling whether the quest can continue.
 */
using System;
using BattleServer.Shared.Message.Phase;

namespace BattleServer.Shared.Message
{
	/// <summary>
	/// リタイア関連通知メッセージ
	/// </summary>
	[Serializable]
	public class QuestRetireMessage : FixedCommandMassage
	{
		/// <summary>リタイヤするプレイヤーID</summary>
		public int UserID;

		/// <summary>続行可能の場合にtrue</summary>
		public bool IsContinue;

		/// <summary>
		/// コマンドタイプ
		/// </summary>
		public override Command command {
			get {
				// Always QuestRetire, whatever is assigned.
				return Command.QuestRetire;
			}
			set {
			}
		}
	}
}
