/*
 * Shared player summary that guild event damage logs, stage markers and helper reports all refer
 * to. It maps the snake_case JSON keys job_id, job_sum_level and last_access_date onto its fields.
 * singleComment gives a one-line preview of comment.
 */
using System;

using App.Model.Chat;

namespace App.Model.Friend
{
    public class Profile : ModelBase
    {
        public string muid;     // muid
        public int cid;  // cid
        [JsonFx.JsonName(Name = "job_id")]
        public int jobId; // jobId
        public int level;        // level
        [JsonFx.JsonName(Name = "job_sum_level")]
        public int jobSumLevel; // job_sum_level
        public string name;        // name
        public Avatar avatar; // avatar
        public string comment; // comment
		public string guild_comment; // guild_comment
		public bool enable_invite;	//インバイト可能か
        [JsonFx.JsonName(Name = "last_access_date")]
        public System.DateTime lastAccessDate;//最終アクセス日時
		public FriendStatusType friendStatus;	//相手から見たFriendStatus
		public int chatUserStatus;				//コメント発言要求時、参加ユーザリストに表示するステータス


        /// <summary>
        /// A null or empty comment gives an empty string, a single line is returned unchanged, and
        /// anything else gives the first line plus "...". Example: "hi\nthere" gives "hi...".
        /// "hi\n" also gives "hi...", because Split yields a trailing empty part.
        /// </summary>
        public string singleComment
        {
            get
            {
                if (string.IsNullOrEmpty(comment))
                {
                    return string.Empty;
                }

                string[] strs = comment.Split('\n');
                if (strs.Length == 1)
                {
                    return comment;
                }
                else
                {
                    return string.Format("{0}...", strs[0]);
                }
            }
        }
    }
}
