/*
 * Guild holds one guild's profile as received from the server, wrapped in ResponseGuild. From it
 * Guild derives display values: experience progress, a shortened one-line description, a member
 * count label, and label keys for activity day, activity time and join condition. The label
 * getters return fixed strings for known codes and an empty string for any other value, including
 * 0. An id of 0 means the player has no guild.
 */
namespace App.Model
{
    using UnityEngine;
    using System;

    public class ResponseGuild
    {
        public Guild guild;
    }

    public class Guild : ModelBase
    {
        public int id;       // ギルドID
        public string leader_name;      // ギルド長名
        public string status;  // ギルド状態
        public int leader_cid;	     // ギルド長Cid
        public int[] sub_leader_cids;     // 副長CID
        public int[] member_cids; // メンバーのCID一覧
        public int join_condition; // 参加条件
        public string name;    // ギルド名
        public string description;   // 説明文
        public string slogan;  // 宣言文
        public int level;      // 現在のレベル
        public int exp;     // 現在のEXP
        public int current_exp;  // 現在のレベルに必要なEXP
        public int next_exp;  // 次のレベルに必要なEXP
        public int member_count;  // 現在のメンバー人数
        public int max_member_count;  // 参加可能な最大MAX人数
        public int active_day;  // 活動日のタイプ
        public int active_time;  // 活動時間のタイプ
        // 加盟理由
        public int[] member_type;
        // 特徴
        public int[] characteristic;
        public bool recommend;     // おすすめ部活の可否
        public DateTime open_date;      // ギルド解放日

        /// <summary>
        /// The difference of the two int fields, converted to float; it is 100 when exp is 400 and
        /// next_exp is 500.
        /// </summary>
        public float remainExp
        {
            get
            {
                return next_exp - exp;
            }
        }

        /// <summary>
        /// Progress through the current level, from 0 to 1: exp 150 with current_exp 100 and
        /// next_exp 200 gives 0.5. The division is done in float, so next_exp equal to current_exp
        /// yields Infinity or NaN instead of an exception.
        /// </summary>
        public float expBar
        {
            get
            {
                return (float)(this.exp - this.current_exp) / (this.next_exp - this.current_exp);
            }
        }

        /// <summary>
        /// Gives the first line of description, cut to 20 characters with "..." appended when it is
        /// longer. A 25-character single line gives its first 20 characters plus "...". A
        /// multi-line text reduces to its first line, with no "..." when that line fits. A null or
        /// empty description gives an empty string.
        /// </summary>
        public string singleDescription
        {
            get
            {
                if (string.IsNullOrEmpty(description))
                {
                    return string.Empty;
                }

                string[] strs = description.Split('\n');
                int max = 20;

                if (strs.Length == 1)
                {
                    if (description.Length > max)
                    {
                        return string.Format("{0}...", description.Substring(0, max));
                    }
                    else
                    {
                        return description;
                    }
                }
                else
                {
                    if (strs[0].Length > max)
                    {
                        return string.Format("{0}...", strs[0].Substring(0, max));
                    }
                    else
                    {
                        return strs[0];
                    }
                }
            }
        }

        /// <summary>
        /// A guild id of 0 is read as not belonging to any guild.
        /// </summary>
        public bool IsJoined
        {
            get
            {
                return id != 0;
            }
        }

        /// <summary>
        /// Matches the leader only; the cids in sub_leader_cids return false.
        /// </summary>
        public bool isLeader(int cid)
        {
            return cid == leader_cid;
        }

        /// <summary>
        /// Formats the counts as current/max, for example "12/30".
        /// </summary>
        public string memberCountLabel
        {
            get
            {
                return this.member_count.ToString() + "/" + this.max_member_count.ToString();
            }
        }

        /// <summary>
        /// Maps 1, 2 and 3 to fixed key strings; any other value gives an empty string.
        /// </summary>
        public string activeDayLabel
        {
            get
            {
                if (active_day == 1)
                {
                    return "GuildActiveDayEveryDay";
                }
                else if (active_day == 2)
                {
                    return "GuildActiveDayWeekDay";
                }
                else if (active_day == 3)
                {
                    return "GuildActiveDayWeekEnd";
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Maps 1 to 4 to fixed key strings; any other value gives an empty string.
        /// </summary>
        public string activeTimeLabel
        {
            get
            {
                if (active_time == 1)
                {
                    return "GuildActiveTimeEveryTime";
                }
                else if (active_time == 2)
                {
                    return "GuildActiveTimeMorning";
                }
                else if (active_time == 3)
                {
                    return "GuildActiveTimeAfternoon";
                }
                else if (active_time == 4)
                {
                    return "GuildActiveTimeNight";
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Maps 1 and 2 to fixed key strings; any other value gives an empty string.
        /// </summary>
        public string joinConditionLabel
        {
            get
            {
                if (join_condition == 1)
                {
                    return "GuildApproval";
                }
                else if (join_condition == 2)
                {
                    return "GuildNotApproval";
                }
                return string.Empty;
            }
        }

        [JsonFx.JsonName(Name = "last_access_date")]
        public System.DateTime lastAccessDate;//最終アクセス日時
    }
}
