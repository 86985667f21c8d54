/*
 * Sent by the lobby leader to change the destination stage, with optional map and feature node.
 */
using System;

namespace BattleServer.Shared.Message
{
	/// <summary>
	/// クエストロビーで、リーダーが行き先を変更する為のメッセージ
	/// </summary>
	[Serializable]
	public class ChangeStageMessage : QuestLobbyMessageBase
	{
		/// <summary>ステージID</summary>
		public int stageID { get; set; }

		/// <summary>マップID</summary>
		public int mapID { get; set; }

        /// <summary>
        /// Feature id for the destination; left at 0 when the constructor's optional arguments are
        /// omitted.
        /// </summary>
        public int featureId { get; set; }
        public int featureAreaId { get; set; }
        public int featureNodeId { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ChangeStageMessage() { }
		/// <summary>
		/// Only stageID is required; leaving out the other arguments sets each of them to 0.
		/// </summary>
		public ChangeStageMessage(int stageID, int mapID = 0, int featureId = 0, int featureAreaId = 0, int featureNodeId = 0)
		{
			this.stageID = stageID;
			this.mapID = mapID;
            this.featureId = featureId;
            this.featureAreaId = featureAreaId;
            this.featureNodeId = featureNodeId;
        }

		/// <summary>
		/// コマンドタイプ
		/// </summary>
		public override Command command {
			get {
				return Command.ChangeStage;
			}
			set {
			}
		}
	}
}
