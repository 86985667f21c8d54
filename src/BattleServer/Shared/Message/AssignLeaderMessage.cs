/*
 * Lobby message naming the user who should become party leader.
 */
using System;

namespace BattleServer.Shared.Message
{
	/// <summary>
	/// リーダー変更メッセージ
	/// </summary>
	[Serializable]
	public class AssignLeaderMessage : FixedCommandMassage
	{
		/// <summary>
		/// User who becomes leader.
		/// </summary>
		public int targetUid;
		/// <summary>
		/// Departed user who triggered the change; no constructor sets it.
		/// </summary>
		public int disconnectUid;
		/// <summary>
		/// No constructor sets this.
		/// </summary>
		public bool showBalloon;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public AssignLeaderMessage() { }
		public AssignLeaderMessage(int userID, int targetUid)
		{
			// The sender is stored in the inherited senderUid.
			this.senderUid = userID;
			this.targetUid = targetUid;
		}

		/// <summary>
		/// コマンドタイプ
		/// </summary>
		public override Command command { get { return Command.AssignLeader; } set { } }
	}
}
