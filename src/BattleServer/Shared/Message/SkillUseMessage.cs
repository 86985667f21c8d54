/*
 * Client request to use a skill on a target.
 */
using System;

namespace BattleServer.Shared.Message
{
	/// <summary>
	/// スキル使用のリクエスト
	/// </summary>
	[Serializable]
	public class SkillUseMessage : FixedCommandMassage
	{
		/// <summary>スキルを使用するターゲットのuid</summary>
		public int TargetUserID;

		/// <summary>使用するスキルの対象</summary>
		public int SkillID;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SkillUseMessage() { }
		/// <summary>
		/// The user of the skill is not stored here; SkillUseServerMessage takes it from the
		/// inherited senderUid.
		/// </summary>
		public SkillUseMessage(int targetUserID, int skillID)
		{
			TargetUserID = targetUserID;
			SkillID = skillID;
		}

		/// <summary>
		/// コマンドタイプ
		/// </summary>
		public override Command command {
			get {
				// Always SkillUse.
				return Command.SkillUse;
			}
			set {
			}
		}
	}
}
