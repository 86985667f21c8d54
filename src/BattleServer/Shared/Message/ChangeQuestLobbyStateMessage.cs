/*
 * Reports that a user entered or changed state in the quest lobby.
 */
using System;

namespace BattleServer.Shared.Message
{
    /// <summary>
    /// クエストロビーに入りました
    /// </summary>
    [Serializable]
    public class ChangeQuestLobbyStateMessage : FixedCommandMassage
    {
		/// <summary>
		/// User whose lobby state changed; separate from senderUid.
		/// </summary>
		public int userID;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ChangeQuestLobbyStateMessage() { }
		public ChangeQuestLobbyStateMessage(int userID)
		{
			this.userID = userID;
		}
        /// <summary>
        /// Fixed to ChangeQuestLobbyState whatever is assigned.
        /// </summary>
        public override Command command
        {
            get
            {
				return Command.ChangeQuestLobbyState;
            }
            set
            {
            }
        }
    }
}
