using System;
using App.Util;
using BattleServer.Shared.Model;
using BattleServer.Shared.Util;
using JsonFx;

namespace App.Model.Master
{
	/// <summary>
	/// パッシブコンテンツマスターモデルクラス
	/// </summary>
	[Serializable]
	public class PassiveContent : ModelBase
	{
		/// <summary>
		/// 加算補正値情報
		/// </summary>
		public PassiveBoostStatus add;
		/// <summary>
		/// 乗算補正値情報
		/// </summary>
		public PassiveBoostStatus multi;
		/// <summary>
		/// スキル効果情報
		/// </summary>
		public int[] skills;
		public SkillBoost skill;
		/// <summary>
		/// 合成スキル数値情報
		/// </summary>
		[JsonName("change_skills")]
		public SkillChangeBoost[] changeSkills;
		/// <summary>
		/// 二刀流フラグ
		/// </summary>
		[JsonName("is_dual_weapon")]
		public bool isDualWeapon;

		//-------------------------------------------------------------
		/// <summary>
		/// 統合されたBasicStatusを返す
		/// </summary>
		/// <returns></returns>
		public BasicStatus GetBasicStatus()
		{
			// Both statuses start fresh, and only the multiplier half is filled from multi.
			var target  = new BasicStatus();
			var powBSEX = new BasicStatus();
			if (multi != null) powBSEX += multi.basic_status;
			// The multiplier is applied before add is added, so additive values are never scaled
			// by it.
			target += powBSEX * target;
			if(add != null) target += add.basic_status;
			return target;
		}

		/// <summary>
		/// 統合されたResistanceを返す
		/// </summary>
		/// <returns></returns>
		public Resistance GetResistance()
		{
			var target  = new Resistance();
			var powBSEX = new Resistance();
			// Unlike GetBasicStatus, the multiplier is folded in with *= here.
			if (multi != null) powBSEX *= multi.resistance;
			target += powBSEX * target;
			if (add != null) target += add.resistance;
			return target;
		}

		/// <summary>
		/// スキルラベルに表示する情報を取得する
		/// </summary>
		/// <returns></returns>
		public SkillLabelInfo skillLabelInfo {
			// Priority order is: percent label from the multiplier, then basic status before
			// resistance, then the flat values from add. The first non-null label wins.
			get {
				var target = new BasicStatus();
				var resistanceTarget = new Resistance();
				var powBSEX = new BasicStatus();
				var powBSEX_Resistance = new Resistance();
				if (multi != null)
				{
					powBSEX += multi.basic_status;
					powBSEX_Resistance += multi.resistance;
				}
				target += powBSEX * target;
				resistanceTarget += powBSEX_Resistance * resistanceTarget;

				var info = target.GetLabel("{0} +{1}%");
				if( info != null )
				{
					return info;
				}

				var infoResistance = resistanceTarget.GetLabel("{0} +{1}%");
				if (infoResistance != null)
				{
					return infoResistance;
				}

				// Flat bonuses are added only when no multiplier produced a label, so a passive
				// with both shows just the percentage.
				if (add != null)
				{
					target += add.basic_status;

					resistanceTarget += add.resistance;
				}

				info = target.GetLabel("{0} +{1}");
				if (info != null)
				{
					return info;
				}

				infoResistance = resistanceTarget.GetLabel("{0} +{1}");
				if (infoResistance != null)
				{
					return infoResistance;
				}

				// Null means no stat change is displayable.
				return null;
			}
		}

		/// <summary>
		/// パッシブの中に合成スキル情報があるかどうか
		/// </summary>
		public bool IsChangeSkill
		{
			get
			{
				// Null and empty arrays both count as having no combined skill.
				return changeSkills != null && changeSkills.Length > 0;
			}
		}
	}

	/// <summary>
	/// パッシブ補正値マスターモデルクラス
	/// </summary>
	[Serializable]
	public class PassiveBoostStatus : ModelBase
	{
		/// <summary>
		/// 基礎補正値情報
		/// </summary>
		[JsonName("bs")]
		public BasicStatus basic_status;
		/// <summary>
		/// 耐性補正値情報
		/// </summary>
		[JsonName("re")]
		public Resistance resistance;
		/// <summary>
		/// ドロップ率情報
		/// </summary>
		public DropProbability drop;
		/// <summary>
		/// クエスト得点情報
		/// </summary>
		public QuestResultBoost quest;
		/// <summary>
		/// 詠唱時間情報
		/// </summary>
		public CastTimeBoost cast_time;
		/// <summary>
		/// ウェーブ間回復情報
		/// </summary>
		public WaveHealBoost wave_heal;
		public float thrift;
		public float guts;
		/// <summary>
		/// ヘイト情報
		/// </summary>
		public HateBoost hate;
		/// <summary>
		/// プラズマ情報
		/// </summary>
		public PlasmaBoost plasma;
		/// <summary>
		/// ダメージ回復情報
		/// </summary>
		public DamageHealBoost damage_heal;
	}

	/// <summary>
	/// ドロップ率マスターモデルクラス
	/// </summary>
	[Serializable]
	public class DropProbability : ModelBase
	{
		public float normal;
		public float rare;
	}

	/// <summary>
	/// クエスト報酬加算マスターモデルクラス
	/// </summary>
	[Serializable]
	public class QuestResultBoost : ModelBase
	{
		public QuestExpBoost exp;
		public QuestRupiBoost rupi;
	}

	/// <summary>
	/// クエスト報酬経験値加算マスターモデルクラス
	/// </summary>
	[Serializable]
	public class QuestExpBoost : ModelBase
	{
		public float pow;
		public string target;
	}

	/// <summary>
	/// クエスト報酬加算マスターモデルクラス
	/// </summary>
	[Serializable]
	public class QuestRupiBoost : ModelBase
	{
		public float pow;
		public string target;
	}

	/// <summary>
	/// 詠唱時間加算マスターモデルクラス
	/// </summary>
	[Serializable]
	public class CastTimeBoost : ModelBase
	{
		public float pow;
		public CastTimeTargetType target;
		public int[] skills;
	}

	/// <summary>
	/// ウェーブ間回復マスターモデルクラス
	/// </summary>
	[Serializable]
	public class WaveHealBoost : ModelBase
	{
		public bool all;
		public HealBoost hp = new HealBoost();
		public HealBoost mp = new HealBoost();

		/// <summary>
		/// +演算子のオーバーロード
		/// </summary>
		public static WaveHealBoost operator +(WaveHealBoost hb1, WaveHealBoost hb2)
		{
			// HealBoost's + also mutates hb1.hp, so the sum stays on the left operand's objects.
			hb1.hp += hb2.hp;
			hb1.mp += hb2.mp;
			return hb1;
		}
	}

	/// <summary>
	/// 回復量マスターモデルクラス
	/// </summary>
	[Serializable]
	public class HealBoost : ModelBase
	{
		public int min;
		public int max;

		/// <summary>
		/// +演算子のオーバーロード
		/// </summary>
		public static HealBoost operator +(HealBoost hb1, HealBoost hb2)
		{
			hb1.min += hb2.min;
			hb1.max += hb2.max;
			return hb1;
		}
	}

	/// <summary>
	/// スキル効果（補正）マスターモデルクラス
	/// </summary>
	[Serializable]
	public class SkillBoost : ModelBase
	{
		public int[] skill_ids;
		public float probability;
		public SkillBoostType type;
	}

	/// <summary>
	/// ヘイト加算マスターモデルクラス
	/// </summary>
	[Serializable]
	public class HateBoost : ModelBase
	{
		public float pow;
		public HateBoostTarget target;
	}

	[Serializable]
	public class PlasmaBoost
	{
		public float charge;
		public PlasmaType type;
		public float pow;
	}

	[Serializable]
	public class DamageHealBoost
	{
		public float pow;
		public float change;
	}

	/// <summary>
	/// スキル合成マスターモデルクラス
	/// </summary>
	[Serializable]
	public class SkillChangeBoost
	{
		/// <summary>
		/// 合成先スキルID
		/// </summary>
		[JsonName("skill_ids")]
		public int[] skillIds;

		/// <summary>
		/// 合成する属性
		/// </summary>
		[JsonName("element")]
		public int element;

		/// <summary>
		/// 属性レベル
		/// </summary>
		[JsonName("element_level")]
		public int elementLevel = 1;

		/// <summary>
		/// 追加モジュール
		/// </summary>
		[JsonName("add_module")]
		public SkillModule[] addModule;

		/// <summary>
		/// 置き換えモジュール
		/// </summary>
		[JsonName("replace_module")]
		public SkillModule[] replaceModule;

		/// <summary>
		/// 合成する種族
		/// </summary>
		[JsonName("race")]
		public int race;

		/// <summary>
		/// 種族レベル
		/// </summary>
		[JsonName("race_level")]
		public int raceLevel = 1;

		/// <summary>
		/// 置き換え属性
		/// </summary>
		[JsonName("replace_element")]
		public int replaceElement = -1;

		/// <summary>
		/// 攻撃属性
		/// </summary>
		[JsonName("damage_type")]
		public Skill.SkillDamageType damageType;

		/// <summary>
		/// 倍率
		/// </summary>
		[JsonName("damage")]
		public float damage = 1.0f;
	}
}
