/*
 * Result containers for feature quests that hold EP totals and next-reward data, parsed from JSON.
 * The JsonFx JsonName attributes map each C# field to a key with a different name. For example,
 * the retrieval clearEp reads explore_ep, and the buster normalEp reads monster_ep, the same key
 * that battleEp uses in the other two classes. Every numeric field starts at 0 and stays 0 when
 * its key is absent. nextReward stays null when its key is absent. FeatureQuestResult groups one
 * result per feature kind.
 */
using BonusContent = App.Model.BonusContent;

namespace BattleServer.Shared.Message
{
    /// 追加検証リザルト格納クラス
    public class FeatureQuestResult
    {
        /// <summary>
        /// Retrieval quest result; null unless filled.
        /// </summary>
        public RetrievalQuestResult retrieval;
        /// <summary>
        /// Maze quest result; it adds guild EP and guild rank, and has no explore EP.
        /// </summary>
        public MazeQuestResult maze;
        /// <summary>
        /// Buster quest result; it splits EP into normal monster EP and bonus monster EP.
        /// </summary>
        public BusterQuestResult buster;
    }

	/// <summary>
	/// 回収クエスト結果格納クラス
	/// </summary>
	public class RetrievalQuestResult
	{
		/// <summary>戦闘EP</summary>
		[JsonFx.JsonName(Name = "monster_ep")]
		public int battleEp = 0;

		/// <summary>ステージEP</summary>
		[JsonFx.JsonName(Name = "stage_ep")]
		public int stageEp = 0;

		/// <summary>宝箱EP</summary>
		[JsonFx.JsonName(Name = "treasure_ep")]
		public int treasureEp = 0;

        /// <summary>ブーストEP</summary>
        [JsonFx.JsonName(Name = "boost_ep")]
        public int boostEp = 0;

        /// <summary>探索EP</summary>
        [JsonFx.JsonName(Name = "explore_ep")]
        public int clearEp = 0;

        /// <summary>個人EP</summary>
        [JsonFx.JsonName(Name = "personal_ep")]
		public int personalEp = 0;

        /// <summary>個人EP順位</summary>
        [JsonFx.JsonName(Name = "personal_ep_rank")]
        public int personalEpRank = 0;

		/// <summary>次の報酬のらしいポイント</summary>
		[JsonFx.JsonName(Name = "next_reward_ep")]
		public int nextRewardEp = 0;

		/// <summary>次の報酬</summary>
		[JsonFx.JsonName(Name = "next_reward")]
		public BonusContent nextReward;
	}

	/// <summary>
	/// 迷路クエスト結果格納クラス
	/// </summary>
	public class MazeQuestResult
    {
		/// <summary>戦闘EP</summary>
		[JsonFx.JsonName(Name = "monster_ep")]
		public int battleEp = 0;

		/// <summary>ステージEP</summary>
		[JsonFx.JsonName(Name = "stage_ep")]
		public int stageEp = 0;

		/// <summary>宝箱EP</summary>
		[JsonFx.JsonName(Name = "treasure_ep")]
		public int treasureEp = 0;

        /// <summary>ブーストEP</summary>
        [JsonFx.JsonName(Name = "boost_ep")]
        public int boostEp = 0;

        /// <summary>個人EP</summary>
        [JsonFx.JsonName(Name = "personal_ep")]
		public int personalEp = 0;

        /// <summary>ギルトEP</summary>
        [JsonFx.JsonName(Name = "guild_ep")]
        public int guildEp = 0;

        /// <summary>ギルトEP順位</summary>
        [JsonFx.JsonName(Name = "guild_ep_rank")]
        public int guildEpRank = 0;

		/// <summary>次の報酬のらしいポイント</summary>
		[JsonFx.JsonName(Name = "next_reward_ep")]
		public int nextRewardEp = 0;

		/// <summary>次の報酬</summary>
		[JsonFx.JsonName(Name = "next_reward")]
		public BonusContent nextReward;
	}

	/// <summary>
	/// ジャンクチャレンジクエスト結果格納クラス
	/// </summary>
	public class BusterQuestResult
	{
		/// <summary>通常モンスター撃破によるEP</summary>
		[JsonFx.JsonName(Name = "monster_ep")]
		public int normalEp = 0;

        /// <summary>追加報酬に該当するモンスター印の撃破EP</summary>
        [JsonFx.JsonName(Name = "bonus_monster_ep")]
        public int bonusEp = 0;

        /// <summary>ブーストEP</summary>
        [JsonFx.JsonName(Name = "boost_ep")]
        public int boostEp = 0;

        /// <summary>個人EP</summary>
        [JsonFx.JsonName(Name = "personal_ep")]
		public int personalEp = 0;
	}
}
