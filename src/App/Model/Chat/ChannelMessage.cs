/*
 * Chat data models exchanged as JSON through JsonFx. A ChannelMessage carries a command, a sender,
 * text and party-invite details. It may also hold an InviteLimitation, which both formats the join
 * restriction for display and decides whether a given User may join. The short public field names
 * t, m, M and l are the names JsonFx reads and writes, and the JsonIgnore properties only give
 * them readable aliases, so renaming a field changes the JSON. Sender builds its Avatar lazily
 * from a string.
 */
namespace App.Model.Chat
{
    using System;

    [Serializable]
    public class InviteLimitation : ModelBase
    {
        //制限タイプ(0 = 制限なし,1 = レベル , 2 = 総戦闘力 , 3 = 合計レベル)
        public int t;
        //最低支持レベル
        public int m;
        //最高支持レベル
        public int M;

        public InviteLimitation(){ }

        [JsonFx.JsonIgnore]
        public int limitType{ get { return t; } set { t = value; } }
        [JsonFx.JsonIgnore]
        public int minLevel{ get { return m; } set { m = value; } }
        [JsonFx.JsonIgnore]
        public int maxLevel{ get { return M; } set { M = value; } }

        /// <summary>
        /// Picks the format by limitType, which must be 0 to 3 or the array index throws; types 0
        /// and 1 share the plain level text. Example: type 3 with 50 and 80 gives the total-level
        /// text filled with 50 and 80.
        /// </summary>
        public string LimitMessageFormat()
        {
            string[] message = new string[]{
                "(Lv{0}〜{1})",
                "(Lv{0}〜{1})",
				"(総戦闘力{0}〜{1})",
                "(合計Lv{0}〜{1})"
            };
            return string.Format( message[limitType] , minLevel , maxLevel );
        }
        /// <summary>
        /// Adds the stage id in front of the range. If the one-line text reaches 20 characters, it
        /// is rebuilt with the id and the range on separate lines. Example: stage "S1", type 1, 10
        /// to 20 gives "(S1, Lv10〜20)", which is 13 characters and stays on one line.
        /// </summary>
        public string LimitMessageFormat( string stage_id )
        {
            string[] message1 = new string[]{
                "({0}, Lv{1}〜{2})",
                "({0}, Lv{1}〜{2})",
				"({0}, 総戦闘力{1}〜{2})",
                "({0}, 合計Lv{1}〜{2})"
            };
            string[] message2 = new string[]{
                "({0})\n(Lv{1}〜{2})",
                "({0})\n(Lv{1}〜{2})",
				"({0})\n(総戦闘力{1}〜{2})",
                "({0})\n(合計Lv{1}〜{2})"
            };
            string str = string.Format( message1[limitType] , stage_id , minLevel , maxLevel );
            if(str.Length >= 20)
            {
                str = string.Format( message2[limitType] , stage_id , minLevel , maxLevel );
            }
            return str;
        }
        /// <summary>
        /// All four candidate values are read before limitType picks one, so user.CurrentJob and
        /// user.status must be usable even for type 0. The check includes both bounds: type 1 with
        /// range 10 to 20 admits a job level of 10, 15 or 20 but not 21. Type 0 tests the value 0,
        /// so it passes only when minLevel is at most 0 and maxLevel is at least 0.
        /// </summary>
        public bool EnableJoin( User user )
        {
            int[] levels = new int[]{
                0 , // 制限解除
                user.CurrentJob.level , // job
                user.CurrentJob.totalPower , // 総戦闘力
                user.status.GetLevelSum() //合計レベル
            };
            int chackParam = levels[limitType] ;
            if( minLevel <= chackParam && chackParam <= maxLevel ){ return true; }
            return false;
        }
    }
	
    /// <summary>
    /// The channel, read and isTimeStamp fields are JsonIgnore, so they exist only locally and are
    /// never part of the JSON.
    /// </summary>
    public class ChannelMessage : ModelBase
    {
        //メッセージ種類
        public ChannelMessageCommand command;
        //チャンネル名　出してこない
        [JsonFx.JsonIgnore]
		public Channel channel;
        //送信主
        public Sender sender;
        //送信時間
        public int ut; 
        public string text;
        //不適切表現かどうか
        public string ng;
        //参加申請のID
        public string request_id;
        //パーティ参加要請のときのルームID
        public string room_id;
        public int feature_area_id;
        public int feature_area_master_id;
        public string stage_id;
        //参加拒否専用　拒否したユーザのチャンネルIDが入る
        public string reject_channel_id;
        //退出時に強制退出するユーザのチャンネルIDが入る
        public string remove_channel_id;
        //参加制限条件
        public InviteLimitation l;

        //既読・未読（視認済・未確認）
        [JsonFx.JsonIgnore]
        public bool read;
        //タイムスタンプ
        [JsonFx.JsonIgnore]
        public bool isTimeStamp;

        //スタンプか
        public bool isStamp;

        public ChannelMessage(){}
        public ChannelMessage( Channel channel )
        {
            this.channel = channel;
        }

        [JsonFx.JsonIgnore]
        public InviteLimitation limit{ get{ return l; } set{ l = value; } }
    } 

    //---------------------------------------------------
    //↓種類および目的の分からないクラス
    //---------------------------------------------------
    public class ChatProfile : ModelBase
    {
        public string channel_id;
        /// <summary>
        /// The JSON key "params" is a C# keyword, so the field is named param and mapped to that
        /// key with JsonName.
        /// </summary>
        [JsonFx.JsonName("params")]
        public ChannelMessage param;
    }
    public class GuildChatProfile : ModelBase
    {
        public string guild_id;
        [JsonFx.JsonName("params")]
        public ChannelMessage param;
    }

    public class FixedPhrase : ModelBase
    {
        public string text;
        public FixedPhrase( string paramText ){ text = paramText; }
    }

    public class Message : ModelBase
    {
        public string message;
        public bool isAutoTalk;
        public Message( string message , bool isAutoTalk )
        {
            this.message = message;
            this.isAutoTalk = isAutoTalk;
        }
    }

    public class Sender : ModelBase
    {
        public string ai; // avatar info
        public Avatar avatar; // avatar
        public int cid{ get; set; } // cid
        public int job_id{ get; set; } // job_id
        public int level{ get; set; } // level
        public string name{ get; set; } // name
        public bool is_gm{ get; set; } //GMかどうか

        /// <summary>
        /// Builds the Avatar from ai on first read and caches it in avatar; returns null while both
        /// are unset. Once the Avatar is cached, later changes to ai are not reflected.
        /// </summary>
        public Avatar avatarInfo
        {
            get
            {
                if(avatar == null )
                {
                    if( string.IsNullOrEmpty(ai) ){ return null; }
                    avatar = new Avatar( ai );
                }
                return avatar;
            }
        }
    }
}
