/*
 * Revive notice for a user along with their continue count. The file also defines the reward
 * classes: QuestReward collects EXP and lupi by source (battle, stage, leader, premium, beginner),
 * reward item arrays, EP, chest and treasure ids, and key grants. KeyContent pairs a key type with
 * a count.
 */
using System;

namespace BattleServer.Shared.Message
{
	/// <summary>
	/// クエスト復活関係通知 
	/// </summary>
	[Serializable]
	public class QuestReviveMessage : FixedCommandMassage
	{ 
		/// <summary>復活するユーザーのID</summary>
		public int UserID;

		/// <summary>続行回数</summary>
		public int ContinueCount;

		/// <summary>
		/// コマンドタイプ
		/// </summary>
		public override Command command {
			get {
				// Fixed to QuestRevive, the value Commands.Cast switches on.
				return Command.QuestRevive;
			}
			set {
			}
		}
	}

	/// <summary>
	/// 報酬格納クラス
	/// </summary>
	public class QuestReward
	{
		/// <summary>職業ID</summary>
		public int job_id;

		/// <summary>戦闘時に入手できたEXP（レベルアップ前</summary>
		public int battle_exp;

		/// <summary>戦闘時に入手したルピ（レベルアップ前</summary>
		public int battle_lupi;

		/// <summary>ステージクリアで入手したEXP</summary>
		public int stage_exp;

		/// <summary>ステージクリアで入手したルピ</summary>
		public int stage_lupi;

		/// <summary>リーダー時に入手したEXP</summary>
		public int leader_exp;

		/// <summary>リーダー時に入手したルピ</summary>
		public int leader_lupi;

		/// <summary>プレミアム時に入手したEXP</summary>
		public int premium_exp;

		/// <summary>プレミアム時に入手したルピ</summary>
		public int premium_lupi;

        /// <summary>初心者ボーナスEXP</summary>
        public int beginner_exp;

		/// <summary>戦闘報酬</summary>
		public App.Model.QuestRewardItem[] battle_reward;

		/// <summary>初回報酬</summary>
		public App.Model.QuestRewardItem[] first_clear_reward;

		/// <summary>指定探索クリア報酬</summary>
		public App.Model.QuestRewardItem[] explore_mission_reward;

		/// <summary>獲得EPリザルト</summary>
		public int ep_reward;

		/// <summary>宝箱ID</summary>
		public int chest_id;

		/// <summary>開封対象の宝箱ID</summary>
		public int treasure_id;

		/// <summary>もらった鍵を更新するためにデータを保持するやつ</summary>
		public KeyContent[] keys;
	}

	/// <summary>
	/// One key grant inside QuestReward.keys.
	/// </summary>
	public class KeyContent
	{
		/// <summary>
		/// Kind of key granted.
		/// </summary>
		public App.Model.KeyType type;
		/// <summary>
		/// Number of keys of that kind.
		/// </summary>
		public int count;
	}
}
