/*
 * Sent on departure from the lobby. It carries the quest, stage, waves, NPCs, lobby user statuses,
 * raid info and feature node, and has helpers that flatten the wave monster lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BattleServer.Shared.Message
{
	/// <summary>
	/// 出撃メッセージ
	/// </summary>
	[Serializable]
	public class DepartMessage : FixedCommandMassage
	{
		/// <summary>クエストID</summary>
		public int QuestId;

		/// <summary>ステージID</summary>
		public int StageId;

		/// <summary>クエストのWave</summary>
		public Model.Wave[] Waves;

        /// <summary>NPCリスト</summary>
        public List<QuestNpcStatus> Npcs;

        /// <summary>クエストロビーで表示するためのユーザーステータス</summary>
        public Dictionary<string, QuestLobbyUserStatus> users;

		/// <summary>クリア済みならtrue</summary>
		public bool IsCleared;

		/// <summary>レイド情報</summary>
		public Model.RaidInfo RaidInfo;

        /// <summary>
        /// Feature ids that say which feature node this departure is for; JoinRoomProperty has
        /// matching fields.
        /// </summary>
        public int FeatureId;
        public int FeatureAreaId;
        public int FeatureNodeId;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public DepartMessage() { }
		/// <summary>
		/// Only the sender is set here; every payload field is assigned afterwards.
		/// </summary>
		public DepartMessage(int userID)
		{
			this.senderUid = userID;
		}

		/// <summary>
		/// コマンドタイプ
		/// </summary>
		public override Command command {
			get
			{
				return Command.Depart;
			}
			set
			{
			}
		}

        /// <summary>
        /// Joins every wave's monsters into one array in wave order; a null Waves gives an empty
        /// array.
        /// </summary>
        public Model.WaveMonster[] GetAllWaveMonsters()
        {
            if( Waves == null )
            {
                return new Model.WaveMonster[]{};
            }

            List<Model.WaveMonster> monsters = new List<Model.WaveMonster>();
            foreach( var wave in Waves )
            {
                // Each wave's monsters array is appended as it stands.
                monsters.AddRange( wave.monsters );
            }

            return monsters.ToArray();
        }

        /// <summary>
        /// Monsters of one wave by zero-based index. With 3 waves, waveNo 3 returns an empty array
        /// instead of going out of range.
        /// </summary>
        public Model.WaveMonster[] GetWaveMonsters( int waveNo )
        {
            if( Waves == null || waveNo >= Waves.Length )
            {
                return new Model.WaveMonster[]{};
            }
            return Waves[waveNo].monsters;
        }


	}
}
