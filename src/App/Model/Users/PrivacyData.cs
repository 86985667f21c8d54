/*
 * Per-user private data deserialized from JSON: currencies, AP, capacity limits, counters and
 * dates. Token coins are stored raw in tokenCoinValue and read back through token_coin, which caps
 * them at 99999999. addCommandSlot is excluded from JSON and is set only on the client.
 */
using System;
namespace App.Model.Users
{
    public class PrivacyData : ModelBase
    {
        private const int maxTokenCoin = 99999999;
        public enum Status
        {
            tmp, //未使用
            open,//使用中
        }
        public Status status;
        public int tutorial;
        public DateTime birthday;
        public int ap;
        public int ap_max;
        public int cost;

        public int lupi;

        public int slot_num;

        public int max_af_num;

        public int max_item_num;

        public int max_rune_num;

        public int orb;
        public int pay_orb;
        public int guild_coin;
        [JsonFx.JsonName(Name = "token_coin")]
        public int tokenCoinValue;

        public int gacha_mileage;

        public int sp;

        public int total_login_num;

        public DateTime last_payment_date, last_ap_date;

        public int last_access_stage_id;

        public int total_payment;

        public DateTime open_date;

        public string invite_code;

        public string friend_invite_code;

        public int total_party_member_num;
        public int quest_clear_num;

        public int quest_challenge_num;

        public int quest_continue_num;

        public bool contents_lock;

        public DateTime ins_date;

        //スキルボックス追加中
        [JsonFx.JsonIgnore]
        public bool addCommandSlot = false;
        /// <summary>
        /// Values above 99999999 read as 99999999; the raw value is kept in tokenCoinValue.
        /// </summary>
        public int token_coin
        {
            get { return tokenCoinValue > maxTokenCoin ? maxTokenCoin : tokenCoinValue; }
        }
    }
}
