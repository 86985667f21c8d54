/*
 * Reports the end of a quest, with a success flag and a phase.
 */
using System;
using BattleServer.Shared.Message.Phase;

namespace BattleServer.Shared.Message
{
	/// <summary>
	/// リザルト画面関係通知
	/// </summary>
	[Serializable]
	public class QuestResultMessage : FixedCommandMassage
	{
        /// <summary>成功フラグ</summary>
        public bool IsSuccess;

        /// <summary>
        /// A field of its own, separate from the inherited phase property; C# names are
        /// case-sensitive, so the two are different members.
        /// </summary>
        public QuestStatePhase Phase;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public QuestResultMessage() { }
		/// <summary>
		/// Only the success flag is set here.
		/// </summary>
		public QuestResultMessage(bool isSuccess) {
			this.IsSuccess = isSuccess;
		}

		/// <summary>
		/// コマンドタイプ
		/// </summary>
		public override Command command {
			get {
				return Command.QuestResult;
			}
			set {
			}
		}
	}
}
