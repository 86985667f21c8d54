using System;
using System.Collections.Generic;
using BattleServer.Shared.Model;
using BattleServer.Shared.Message.SkillModule;

namespace BattleServer.Shared.Message
{
    /// <summary>
    /// HP更新通知クラス
    /// </summary>
    public class UpdateHpServerMessage : FixedCommandMassage
    {
        /// <summary>
        /// 攻撃元ユーザID
        /// </summary>
        public int sourceUserID;
        /// <summary>
        /// HPを更新するユーザID
        /// </summary>
        public int targetUserID;
        /// <summary>
        /// 与えるダメージ
        /// </summary>
        public int Damage;
        /// <summary>
        /// HPを更新するユーザーのHP
        /// </summary>
        public int Hp;

        /// <summary>
        /// 更新Ticks
        /// </summary>
        public long UpdateTicks;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UpdateHpServerMessage()
        {
            // UpdateTicks is stamped from the local clock when the message is built, so it records
            // creation time on this machine, not the time the HP change happened.
            this.UpdateTicks = DateTime.Now.Ticks;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UpdateHpServerMessage(int sourceUserID, int targetUserID, int damage, int hp)
            : this()
        {
            // The parameterised constructor chains to the default one first, so UpdateTicks is
            // always set before these fields are filled.
            this.sourceUserID = sourceUserID;
            this.targetUserID = targetUserID;
            this.Damage = damage;
            this.Hp = hp;
        }

        /// <summary>
        /// コマンド
        /// </summary>
        public override Command command
        {
            // The command is fixed by the type; the setter discards any value so a deserialised or
            // assigned command can never change which handler this message maps to.
            get { return Command.UpdateHpServer; }
            set {}
        }
    }
	
	/// <summary>
	/// ウェーブリザルトメッセージ
	/// </summary>
	public class WaveResultMessage : FixedCommandMassage
	{
		/// <summary>
		/// 更新Ticks
		/// </summary>
		public long UpdateTicks;
		
		/// <summary>
		/// Waveインデックス
		/// </summary>
		public int WaveIndex;
		
		/// <summary>
		/// 報酬
		/// </summary>
		public Dictionary<string, WaveReward> rewards;
		
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public WaveResultMessage()
		{
			// Stamped with local time at construction; a deserialised instance gets the receiving
			// side's construction time unless the field is overwritten afterwards.
			this.UpdateTicks = DateTime.Now.Ticks;
		}

		
		/// <summary>
		/// コマンド
		/// </summary>
		public override Command command
		{
			// Fixed command; the empty setter keeps assignment from altering the message kind.
			get { return Command.WaveResult; }
			set {}
		}
	}
	
	/// <summary>
	/// ウェーブ報酬クラス
	/// </summary>
	public class WaveReward
	{
		/// <summary>
		/// 取得経験値
		/// </summary>
		public int exp;
		
		/// <summary>
		/// 取得ルピ
		/// </summary>
		public int lupi;

        /// <summary>
        /// 獲得HP
        /// </summary>
        public int heal_hp;

        /// <summary>
        /// 獲得MP
        /// </summary>
        public int heal_mp;

        /// <summary>
        /// レベルアップしたかどうか
        /// </summary>
        public int level_up;
	}
	
	/// <summary>
	/// ウェーブスタートメッセージクラス
	/// </summary>
	public class WaveStartMessage : FixedCommandMassage
	{
		/// <summary>
		/// Waveインデックス
		/// </summary>
		public int WaveIndex;

        /// <summary>
        /// プレイヤーパラメータ
        /// </summary>
        public List<PlayerParameter> PlayerParameters;

        /// <summary>
        /// NPCパラメータ
        /// </summary>
        public List<MonsterParameter> NpcParameters;

		/// <summary>
		/// 敵パラメータ
		/// </summary>
		public List<MonsterParameter> EnemyMonsters;
        
        /// <summary>
        /// ステータスリスト
        /// </summary>
        public List<UserStatus> Statuses;

		/// <summary>
		/// the date time of now
		/// </summary>
		public DateTime Now;

		/// <summary>
		/// コマンド
		/// </summary>
		public override Command command
		{
			// WaveUpdateMessage inherits every field of this class and overrides only this
			// command, so both messages share one payload layout.
			get { return Command.WaveStart; }
			set {}
		}
        
        /// <summary>
        /// ユーザーステータスクラス
        /// </summary>
        public class UserStatus
        {
            /// <summary>
            /// ユーザーID
            /// </summary>
            public int userId;

            /// <summary>
            /// アビリティ
            /// </summary>
            public Abilities abilities;

			/// <summary>
			/// オートアタックのカウンタ初期値
			/// </summary>
			public float InitialAutoAttackCounter;
			
        }
		
	}

    /// <summary>
    /// 更新通知クラス
    /// </summary>
    public class WaveUpdateMessage : WaveStartMessage
    {
        /// <summary>
        /// コマンド
        /// </summary>
        public override Command command
        {
            // Same payload as WaveStartMessage; only the command differs, letting a receiver tell
            // a fresh wave from an update of the current one.
            get { return Command.WaveUpdate; }
            set {}
        }
    }

	/// <summary>
	/// ユーザーMPアップデートメッセージ
	/// </summary>
	public class UpdateMpServerMessage : FixedCommandMassage
	{
		/// <summary>
		/// 攻撃元ユーザID
		/// </summary>
		public int sourceUserID;
		/// <summary>
		/// MPを更新するユーザID
		/// </summary>
		public int targetUserID;
		/// <summary>
		/// 与えるダメージ
		/// </summary>
		public int Damage;
		/// <summary>
		/// MPを更新するユーザーのMP
		/// </summary>
		public int Mp;
		
		/// <summary>
		/// 更新Ticks
		/// </summary>
		public long UpdateTicks;
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public UpdateMpServerMessage()
		{
			// UpdateTicks comes from the local clock at construction, as with the HP message.
			this.UpdateTicks = DateTime.Now.Ticks;
		}
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public UpdateMpServerMessage(int sourceUserID, int targetUserID, int damage, int mp)
			:this()
		{
			// Runs after the chained default constructor, so UpdateTicks is already set here.
			this.sourceUserID = sourceUserID;
			this.targetUserID = targetUserID;
			this.Damage = damage;
			this.Mp = mp;
		}
		
		/// <summary>
		/// コマンド
		/// </summary>
		public override Command command
		{
			// Fixed command; assignments are ignored.
			get { return Command.UpdateMpServer; }
			set {}
		}
	}

    /// <summary>
    /// 最大パラメータ更新メッセージ
    /// </summary>
    public class UpdateMaxParamServerMessage : FixedCommandMassage
    {
        /// <summary>
        /// Carries both the new maximums and the current values together, so a receiver can apply
        /// them in one step without current briefly exceeding maximum.
        /// </summary>
        public int targetUserID;
        public int maxHp;
        public int maxMp;
        public int hp;
        public int mp;

        public long UpdateTicks;

        public UpdateMaxParamServerMessage()
        {
            // Stamped from the local clock at construction.
            this.UpdateTicks = DateTime.Now.Ticks;
        }

        public UpdateMaxParamServerMessage(int targetUserID, int maxHp, int maxMp, int hp, int mp)
            :this()
        {
            // Runs after this() has set UpdateTicks.
            this.targetUserID = targetUserID;
            this.maxHp = maxHp;
            this.maxMp = maxMp;
            this.hp = hp;
            this.mp = mp;
        }

        public override Command command
        {
            // Fixed command; the setter ignores assignment.
            get { return Command.UpdateMaxParamServer; }
            set { }
        }
    }

    /// <summary>
    /// スキルトークン更新メッセージ
    /// </summary>
    public class UpdateSkillTokenServerMessage : FixedCommandMassage
    {
        /// <summary>
        /// Index selects which token slot of the user changes and Value is the new content of that
        /// slot.
        /// </summary>
        public int UserID;
        public int Index;
        public int Value;

        public long UpdateTicks;

        public UpdateSkillTokenServerMessage()
        {
            // Stamped from the local clock at construction.
            this.UpdateTicks = DateTime.Now.Ticks;
        }

        public UpdateSkillTokenServerMessage(int userID, int index, int value)
            : this()
        {
            // Runs after this() has set UpdateTicks.
            UserID = userID;
            Index = index;
            Value = value;
        }

        public override Command command
        {
            // Fixed command; the setter ignores assignment.
            get { return Command.UpdateSkillTokenServer; }
            set { }
        }
    }

	/// <summary>
	/// ヘイト情報更新メッセージ
	/// </summary>
	public class UpdateHateMessage : FixedCommandMassage
	{
		/// <summary>
		/// ユーザーID
		/// </summary>
		public int UserId;
		
		/// <summary>
		/// ヘイトリスト
		/// </summary>
		public List<HateStatus> HateTargetList = new List<HateStatus>();
		
		/// <summary>
		/// コマンド
		/// </summary>
		public override Command command
		{
			// Fixed command; the setter ignores assignment. HateTargetList starts empty rather
			// than null, so a message with no entries still iterates safely.
			get { return Command.UpdateHate; }
			set {}
		}

		/// <summary>
		/// ヘイトステータス更新クラス
		/// </summary>
		public class HateStatus
		{
			/// <summary>
			/// ユーザーID
			/// </summary>
			public int UserId;
			
			/// <summary>
			/// ヘイト値
			/// </summary>
			public float Value;
		}

	}

    /// <summary>
    /// 全能力値更新メッセージ
    /// </summary>
    public class UpdateAbilityServerMessage : FixedCommandMassage
    {
        /// <summary>
        /// Identifies one ability change: the status type, its group and the new value, for the
        /// user given by UserID.
        /// </summary>
        public int UserID;
        public StatusType Type;
        public int groupId;
        public int value;

        public long UpdateTicks;

        public UpdateAbilityServerMessage()
        {
            // Stamped from the local clock at construction.
            this.UpdateTicks = DateTime.Now.Ticks;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UpdateAbilityServerMessage(int userID, StatusType type, int group, int value)
            :this()
        {
            // Runs after this() has set UpdateTicks.
            this.UserID = userID;
            this.Type = type;
            this.groupId = group;
            this.value = value;
        }

        /// <summary>
        /// コマンド
        /// </summary>
        public override Command command
        {
            // Fixed command; the setter ignores assignment.
            get { return Command.UpdateAbilityServer; }
            set {}
        }
    }
}
