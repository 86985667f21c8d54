/*
 * Request from one user to start attacking another user.
 */
using System;

namespace BattleServer.Shared.Message
{
	/// <summary>
	/// ターゲットに攻撃開始
	/// </summary>
	[Serializable]
	public class AttackTargetMessage : FixedCommandMassage
	{
		/// <summary>UserID</summary>
		public int UserID;

		/// <summary>ターゲットのユーザID</summary>
		public int TargetUserID;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public AttackTargetMessage() { }
		public AttackTargetMessage(int userId, int targetUserID)
		{
			// Attacker id, stored here rather than in the inherited senderUid.
			UserID = userId;
			TargetUserID = targetUserID;
		}
		/// <summary>
		/// Fixed command used by Commands.Cast to choose this type; the empty setter ignores any
		/// assignment.
		/// </summary>
		public override Command command { get { return Command.AttackTarget; } set { } }
	}
}
