/*
 * Tells the party that a user's sync state has changed to NewState.
 */
using System;
using BattleServer.Shared.Message.Phase;

namespace BattleServer.Shared.Message
{
	/// <summary>
	/// クエストフェーズ変更完了通知
	/// </summary>
	[Serializable]
	public class PartySyncStateChangeMessage : FixedCommandMassage
	{
		/// <summary>変更先のステート</summary>
		public PartySyncState NewState;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public PartySyncStateChangeMessage() { }
		/// <summary>
		/// Records the reporting user as the inherited senderUid, next to the new state.
		/// </summary>
		public PartySyncStateChangeMessage(int userID, PartySyncState newState) {
			this.senderUid = userID;
			this.NewState = newState;
		}

		/// <summary>
		/// コマンドタイプ
		/// </summary>
		public override Command command {
			get {
				// Fixed to PartySyncStateChange; the setter discards any assignment.
				return Command.PartySyncStateChange;
			}
			set {
			}
		}
	}
}
