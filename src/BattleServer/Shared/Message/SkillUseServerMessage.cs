/*
 * Server notice that a requested skill use is confirmed, naming source, target and skill.
 */
using System;

namespace BattleServer.Shared.Message
{
	/// <summary>
	/// スキル使用が確定したことをシーケンススタートが通知するメッセージ
	/// </summary>
	[Serializable]
	public class SkillUseServerMessage : FixedCommandMassage
	{
		/// <summary>スキルを使用するターゲットのuid</summary>
		public int TargetUserID;

		/// <summary>スキルを使用するソースのuid</summary>
		public int SourceUserID;

		/// <summary>使用するスキルの対象</summary>
		public int SkillID;

        /// <summary>成功したか</summary>
        public bool IsSuccess;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SkillUseServerMessage() { }
		/// <summary>
		/// Copies the request's sender as the source and its target and skill. IsSuccess stays
		/// false until it is set afterwards.
		/// </summary>
		public SkillUseServerMessage(SkillUseMessage msg) {
			SourceUserID = msg.senderUid;
			TargetUserID = msg.TargetUserID;
			SkillID = msg.SkillID;
		}

		/// <summary>
		/// コマンドタイプ
		/// </summary>
		public override Command command {
			get {
				// Fixed to SkillUseServer, separate from the client's SkillUse command.
				return Command.SkillUseServer;
            }
            set
            {
            }
        }
	}
}
