/*
 * Models the guild event map. GuildEventWorld lists the areas along with the player's points and
 * rank, map images and road points. Each GuildEventArea carries its key and treasure counts, boss
 * state, rewards, stages and deadlines. The time-based properties compare closeDate with
 * HttpClient.ServerTimeNow, so they change as server time moves on and are recomputed on every
 * read.
 */
using System;
using System.Collections.Generic;
using App.Service;

// 地力攻略採掘のワールド情報
namespace App.Model.Feature 
{
    /// <summary>
    /// エリア一覧の情報
    /// </summary>
    public class GuildEventWorld : ModelBase
    {
        // 獲得EP
        public int ep;

        // 自分の順位
        public int rank;

        [JsonFx.JsonName(Name = "world_img")]
        public string worldImg;

        [JsonFx.JsonName(Name = "bg_img")]
        public string bgImg;

        [JsonFx.JsonName(Name = "screen_width")]
        public float screenWidth;

        [JsonFx.JsonName(Name = "road_points")]
        public GuildEventRoadPoint[] roadPoints;

        public List<GuildEventArea> areas { get; set; }
    }
    
    /// <summary>
    /// エリア情報1つ分
    /// </summary>
    public class GuildEventArea : ModelBase
    {
        // エリア情報
        [JsonFx.JsonName(Name="area_id")]
        public int areaId;
        public int id;
        public string name;
        public int pos_x;
        public int pos_y;

        // 宝箱の数
        public int treasure;

        // 小鍵の数
        public int silver_key;
        // 大鍵の数
        public int gold_key;
        // 青銅の鍵
        public int bronze_key;

        /// <summary>
        /// Width of the area's own screen, read from the JSON key screen_width just like the
        /// world-level value.
        /// </summary>
        [JsonFx.JsonName(Name = "screen_width")]
        public float screenWidth;

        [JsonFx.JsonName(Name = "is_new")]
        public bool isNew;

        [JsonFx.JsonName(Name = "icon_img")]
        public string iconImg;

        [JsonFx.JsonName(Name = "challenge_num")]
        public int challengeNum;
        // ボス出現タイマー終了
        [JsonFx.JsonName(Name = "boss_close_date")]
        public DateTime bossCloseDate;

        [JsonFx.JsonName(Name = "close_date")]
        public DateTime closeDate;

        // ボス後のパラメータ
        // 貢献度
        public int contribution;
        // 累積レベル
        public int level;
        // 抽出したP
        public int point;
        public bool boss;
        [JsonFx.JsonName(Name = "boss_current_hp")]
        public int bossCurrentHp;
        [JsonFx.JsonName(Name = "boss_max_hp")]
        public int bossMaxHp;

        [JsonFx.JsonName(Name = "boss_icon_img")]
        public string bossIconImg;
        [JsonFx.JsonName(Name = "boss_big_img")]
        public string bossBigImg;
        [JsonFx.JsonName(Name = "unlock_area_ids")]
        public int[] unlockAreaIds;

        [JsonFx.JsonName(Name = "road_points")]
        public GuildEventRoadPoint[] roadPoints;

        [JsonFx.JsonName(Name = "boss_id")]
        public int bossId;

        public AreaStatus status;

        /// <summary>
        /// The stage markers inside this area; each one's canOpen reads this area's key counts.
        /// </summary>
        public List<GuildEventStage> stages { get; set; }

        // 初クリアか
        public bool first_clear;
        // 初介クリア報酬
        [JsonFx.JsonName(Name = "first_rewards")]
        public BonusContent[] firstRewards;

        // ボス報酬
        [JsonFx.JsonName(Name = "boss_rewards")]
        public BonusContent[] bossRewards;
        [JsonFx.JsonName(Name = "boss_bonus_rewards")]
        public BonusContent[] bossBonusRewards;

        [JsonFx.JsonName(Name = "bg_img")]
        public string bgImg;

        // ボス時間終了まで何分か
        public double RemainMinutes
        {
            // Minutes from server time until closeDate, clamped at 0. A close time of 12:30 with a
            // server time of 12:00 gives 30, and any closeDate already passed gives 0. It reads
            // closeDate, not bossCloseDate.
            get
            {
                TimeSpan t = closeDate - HttpClient.ServerTimeNow;
                if (t.TotalMinutes > 0)
                {
                    return t.TotalMinutes;
                }
                return 0;
            }
        }

        /// <summary>
        /// Keeps its initial text when the JSON has no boss_name.
        /// </summary>
        [JsonFx.JsonName(Name = "boss_name")]
        public string bossName = "ボス名";

        /// <summary>
        /// Only the clear status counts; open, locked, unlocked and expire areas are all not clear.
        /// </summary>
        public bool isClear
        {
            get
            {
                return status == AreaStatus.clear;
            }
        }
        /// <summary>
        /// True while closeDate is still ahead of server time, as measured by RemainMinutes.
        /// </summary>
        public bool isBoss
        {
            get
            {
                return RemainMinutes > 0;
            }
        }

        /// <summary>
        /// エリアのステータス
        /// </summary>
        public enum AreaStatus
        {
            /// <summary>
            /// 開放
            /// </summary>
            open,
            /// <summary>
            /// 検索中
            /// </summary>
            locked,
            /// <summary>
            /// 調査中
            /// </summary>
            unlocked,
            /// <summary>
            /// 完了
            /// </summary>
            clear,
            /// <summary>
            /// エリア終了
            /// </summary>
            expire,
        }
    }
}
