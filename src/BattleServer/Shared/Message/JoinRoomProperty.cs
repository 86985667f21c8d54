using System;
using BattleServer.Shared.Message.Phase;

namespace BattleServer.Shared.Message
{
	/// <summary>
	/// Join時に必要な情報を保持しているもの
	/// </summary>
	[Serializable]
	public class JoinRoomProperty
	{
		/// <summary> Uid </summary>
		public int uid;

		/// <summary> Cid </summary>
		public int cid;

		/// <summary> 部屋のID </summary>
		public string roomId;

		/// <summary> クエストモード情報 </summary>
		public Model.QuestMode mode;

		/// <summary> ステージID </summary>
		public int stageId;

		/// <summary> Join人数 </summary>
		public int count;

		/// <summary> マップID </summary>
		public int mapId;

		/// <summary> クエストID </summary>
		public int questId;

        /// <summary> ヘルパーID </summary>
        public int[] helpers;

		/// <summary> ウェーブ番号 </summary>
		public int waveIndex;

        /// <summary> 実施フィーチャー最優先ID </summary>
        public int featureId;
        /// <summary> 実施フィーチャー地域ID </summary>
        public int featureAreaId;
        /// <summary> 実施フィーチャーノードID </summary>
        public int featureNodeId;

        /// <summary> クエストフェイズ </summary>
        public QuestStatePhase phase;

		/// <summary> 同期ステート </summary>
		public PartySyncState syncState;

		/// <summary> クエストに参加する動機 </summary>
		public Model.JoinMotivation motivation;
	}
}
