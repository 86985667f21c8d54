/*
 * Holds the client-wide settings read from master data, mapping each field to a short JSON key
 * through JsonName. Nested settings objects such as autoPlaySpeed, continueConfig, dropConfig and
 * guildConfig start as new instances, so they hold an object unless deserialization replaces them.
 * questConfig, battleWait, resistance, abnormalState and the other uninitialized references start
 * null, and readers must check them. Scalar fields carry defaults such as a target frame rate of
 * 20 and revive skill 10050.
 */
using System;
using JsonFx;

namespace App.Model.Master
{
	/// <summary>
	/// クライアント設定ファイルモデル
	/// </summary>
	[Serializable]
	public class ClientConfig : ModelBase
	{
		/// <summary>
		/// The JsonName keys are the wire format: renaming a C# field is harmless, but changing a
		/// key string stops that value from being read.
		/// </summary>
		[JsonName("as")]
		public AutoPlaySpeed autoPlaySpeed = new AutoPlaySpeed();	// オートプレイ関連の速度比率

		[JsonName("que")]
		public QuestConfig questConfig;								// クエスト関連の設定
		[JsonName("ac")]
		public ArtifactConfig artifactConfig;						// アーティファクト関連の比率設定
		[JsonName("wait")]
		public BattleWaitConfig battleWait;							// バトル終了後の、演出や遷移に使われる待ち時間
		[JsonName("bcc")]
		public ContinueConfig continueConfig = new ContinueConfig();// バトルコンティニュー設定
		[JsonName("frate")]
		public int targetFrameRate = 20;							// ターゲットフレームレート
		[JsonName("re")]
		public ResistanceConfig resistance;							// 耐性補正倍率関連設定
		[JsonName("bs")]
		public BattleStatusConfig battleStatus;						// バトルステータス補正倍率関連設定

		/// <summary>
		/// reviveOrbCount has no initializer, so it is 0 unless the data sets it, while
		/// reviveSkillId, reviveItemID and raidBossEscapeSkillId keep their literal defaults in the
		/// same case.
		/// </summary>
		[JsonName("roc")]
		public int reviveOrbCount;									// 復活に必要なオーブの数
		[JsonName("rsi")]
		public int reviveSkillId = 10050;							// 復活スキルのマスターID
		[JsonName("rii")]
		public int reviveItemID = 1050;								// 復活アイテムのマスターID
		[JsonName("rbes")]
		public int raidBossEscapeSkillId = 50004001;				// レイドボスから逃げるために使うスキル

		[JsonName("ab")]
		public AbnormalStateConfig abnormalState;					// 状態異常関連設定

		[JsonName("ml")]
		public MultiLinkConfig multiLinkConfig = new MultiLinkConfig();		// マルチリンク設定
		[JsonName("d")]
		public DropConfig dropConfig = new DropConfig();			// ドロップ設定
		[JsonName("bc")]
		public BattleConnectionConfig battleConnection = new BattleConnectionConfig();	// バトル時の通信設定
		[JsonName("bcd")]
		public BattleConditionConfig battleCondition = new BattleConditionConfig();		// バトル時の条件分岐設定
		[JsonName("cm")]
		public CommandIntervalConfig commandInterval;				// コマンドのインターバル設定
		[JsonName("rs")]
		public RuneSuccessConfig runeSuccess;						// ルーン作成SUCCESSの倍率をマイページマスター以外から参照できるようにするため

		[JsonName("cv")]
		public CorrectValueConfig correctValue;						// 補正値関連
		[JsonName("co")]
		public Constant constant;									// オーバーラン風条件式用の定数

		[JsonName("gnt")]
		public int gachaNewTtl;										// ガチャ新アイテムTTL

		[JsonName("sc")]
		public StageConditionConfig stageCondition = new StageConditionConfig();

		[JsonName("ns")]
		public int newsShow = 1;									// お知らせのデフォルト表示設定(1なら、初回起動時にお知らせを表示)
		// 命中・回避
		[JsonName("ar")]
		public RatioConfig AccuracyRatioConfig;
		[JsonName("dr")]
		public RatioConfig DodgeRatioConfig;

		// 最大拡張関連設定
		[JsonName("me")]
		public MaxExpansionConfig maxExpansionConfig;
		
		[JsonName("ca")]
		public CacheConfig cacheConfig = new CacheConfig();	// キャッシュの上限

		[JsonName("gc")]
		public GuildConfig guildConfig = new GuildConfig(); // ギルド関連設定

		// 統合
		[JsonName("sa")]
		public EvolveArtifacts synthesizeArtifacts = new EvolveArtifacts();
		/// <summary>
		/// synthesizeArtifacts and evolveArtifacts share the EvolveArtifacts type but are separate
		/// instances, read from the "sa" and "ea" keys.
		/// </summary>
		[JsonName("ea")]
		public EvolveArtifacts evolveArtifacts = new EvolveArtifacts();

		// BattleServer
		[JsonName("bsc")]
		public BattleServerConfig battleServerConfig = new BattleServerConfig();

		// [FEV-000061] スキルトークン関連設定
		[JsonName("st")]
		public SkillTokenConfig skillTokenConfig = new SkillTokenConfig();

		/// <summary>
		/// Marked Obsolete, so any code that reads it gets a warning pointing at
		/// TagEventSendingLevel; the field still maps to "gpte".
		/// </summary>
		[Obsolete("Use TagEventSendingLevel instead")]
		[JsonName("gpte")]
		public bool GrowthPushTagEnable; // [FEV-000722] CR に育成チュートリアルイベントを送信するかどうか (UNUSED)
		[JsonName("tesl")]
		public int TagEventSendingLevel; // TAGタグ発行設定

		[JsonName("sjexp")]
		public int subJobExp = 0;	// サブロール獲得経験値
	}
}
