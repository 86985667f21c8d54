/*
 * Lobby message that reports whether a user has finished preparing to depart.
 */
using System;

namespace BattleServer.Shared.Message
{
	/// <summary>
	/// 出撃準備が完了したメッセージ
	/// </summary>
	[Serializable]
	public class DepartPreparationMessage : QuestLobbyMessageBase
    {
		/// <summary> 出撃準備が完了したか </summary>
		public bool Completed;

        /// <summary> ユーザーID </summary>
        public int UserID;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DepartPreparationMessage() { }
		/// <summary>
		/// Fills the user and ready flag from its arguments.
		/// </summary>
		public DepartPreparationMessage(int userID, bool completed)
		{
            this.UserID = userID;
            this.Completed = completed;
		}

		/// <summary>
		/// Copies only UserID and Completed; dictReady and the inherited room, sender and phase
		/// values are not copied.
		/// </summary>
		public DepartPreparationMessage(DepartPreparationMessage msg)
		{
			this.UserID = msg.UserID;
			this.Completed = msg.Completed;
		}
		/// <summary>
		/// コマンドタイプ
		/// </summary>
		public override Command command
		{
			get
			{
				return Command.DepartPreparation;
			}
			set
			{
			}
		}
	}
}
