using System;
using App.Model.Friend;

namespace App.Model.Feature 
{
    /// <summary>
    /// 与ダメログ
    /// </summary>
    public class GuildEventDamageLog : ModelBase
    {
        public GuildEventDamage[] damages;
    }

    /// <summary>
    /// 与ダメ情報
    /// </summary>
    public class GuildEventDamage : ModelBase
    {
        /// <summary>
        /// PT長
        /// </summary>
        public Profile leader;

        /// <summary>
        /// ダメージ
        /// </summary>
        public int damage;

        /// <summary>
        /// 日付
        /// </summary>
        [JsonFx.JsonName(Name = "ins_date")]
        public DateTime insDate;
    }
}
