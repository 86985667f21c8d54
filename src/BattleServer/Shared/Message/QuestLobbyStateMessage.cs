using System;
using System.Collections.Generic;
using App.Model.Users;

namespace BattleServer.Shared.Message
{
	/// <summary>
	/// クエストロビーの状態が変更されたことを通知する状態
	/// メンバーが追加された場合などに送信される
	/// </summary>
	[Serializable]
	public class QuestLobbyStateMessage : QuestLobbyMessageBase
	{
		/// <summary>ステージID</summary>
		public int stageId;

        /// <summary>ユーザーID(今は使ってないかも)</summary>
        public int userId;

        /// <summary>
        /// リーダーがクエストを開始できるか
        /// 誰かが準備中ならfalse
        /// </summary>
        public bool canDepart;

        /// <summary>クエストロビーで表示するためのユーザーステータス</summary>
        public Dictionary<string, QuestLobbyUserStatus> users;

		/// <summary>
		/// コマンドタイプ
		/// </summary>
		public override Command command
		{
			get
			{
				return Command.QuestLobbyState;
			}
			set
			{
			}
		}
	}

	/// <summary>
	/// クエストロビーで表示するためのユーザーステータス
	/// </summary>
	public class QuestLobbyUserStatus
	{
		/// <summary>リーダーならtrue</summary>
		public bool is_leader;

		/// <summary>更新時刻</summary>
		public DateTime timestamp;

		/// <summary>ステータス</summary>
		public UserStatus status;
		
		/// <summary>マップID</summary>
		public int mapId;

		/// <summary>オンライン状態ならtrue</summary>
		public bool isOnline;

		/// <summary>準備OKならtrue 出撃時にクライアントだけしか見ない想定の為、送信しなくて良い</summary>
		[JsonFx.JsonIgnore]
		public bool is_ready;
    }

    /// <summary>
    /// クエストロビーで表示するためのNPCステータス
    /// </summary>
    public class QuestNpcStatus
    {
        /// <summary>更新時刻</summary>
        public DateTime timestamp;

        /// <summary> ユーザーID </summary>
        public int userId;

        /// <summary>NPC ID</summary>
        public int npcId;

        /// <summary>レベル</summary>
        public int level;
    }
}
