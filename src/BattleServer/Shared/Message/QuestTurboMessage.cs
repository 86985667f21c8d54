/*
 * Carries the new time scale while turbo mode changes during a quest.
 */
using System;
using BattleServer.Shared.Message.Phase;

namespace BattleServer.Shared.Message
{
	/// <summary>
	/// クエスト中のターボ状態変更通知
	/// </summary>
	[Serializable]
	public class QuestTurboMessage : FixedCommandMassage
	{
		/// <summary>タイムスケール</summary>
		public float TimeScale;

		/// <summary>
		/// コマンドタイプ
		/// </summary>
		public override Command command {
			get {
				// Always QuestTurbo; the setter ignores assignments.
				return Command.QuestTurbo;
			}
			set {
			}
		}
	}
}
