/*
 * Holds one combatant's battle stats and works out the numbers for hit and dodge rolls, attack
 * damage, healing and status infliction, along with the totals from passive skills. The
 * constructor clones a base parameter into fixedBaseParam, and UpdateParam restores the live stats
 * from that clone before abilities adjust them. The public GetAttackDamage first rolls accuracy
 * and dodge, then calls the inner overload, which applies defense, multipliers, resistances,
 * element and race bonuses, dual-wield scaling, target and hit counts and a random spread; after
 * that it applies the damage cap, critical hits and the metal rule. Each damage or heal call
 * overwrites IsCritical, LastCriticalProbability and LastWeakMagfication, and the damage path also
 * overwrites IsDodge, so callers must read these before the next call. InstantElement and
 * InstantRace are used up by the first attack that reads them.
 */
namespace BattleServer.Shared.Model
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using JsonFx;
	using App.Model.Artifact;
	using App.Model.Master;
	using BattleServer.Shared.Logic;
	using BattleServer.Shared.UnityWrap;
	using BattleServer.Shared.Util;
	using Random = BattleServer.Shared.Util.Random;

	/// <summary>
	/// 最終パラメータ
	/// </summary>
	public class FinalParameter : BasicParameter
	{
		#region 継続補正
		/// <summary>
		/// 次回だけLASTになるデバフ付加
		/// </summary>
		[JsonIgnore]
		public float PassiveGuts;
		/// <summary>
		/// プラズマチャージアップ
		/// </summary>
		[JsonIgnore]
		public float PassivePlasmaCharge;
		/// <summary>
		/// MP節約
		/// </summary>
		[JsonIgnore]
		public float PassiveThrift;
		/// <summary>
		/// 特定属性へ誘導しやすくなる状態
		/// </summary>
		[JsonIgnore]
		public ElementType InstantElement;
		/// <summary>
		/// 特定種族へ誘導しやすくなる状態
		/// </summary>
		[JsonIgnore]
		public RaceType InstantRace;

		/// <summary>
		/// デバッグスキルのID
		/// </summary>
		[JsonIgnore]
		public int DebugSkillId;

		/// <summary>
		/// 装備品の戦闘力ランク最大固定
		/// </summary>
		[JsonIgnore]
		public bool isLockMaxParamRounding;
		#endregion

		#region シリアライズ
		/// <summary>
		/// スキルID
		/// </summary>
		public int[] SkillIds = new int[]{};
		/// <summary>
		/// 必殺技ID
		/// </summary>
		public int[] SpecialSkillIds = new int[]{};
		/// <summary>
		/// ヘイト
		/// </summary>
		public int BaseHate = 10;
		/// <summary>
		/// パッシブスキルID
		/// </summary>
		public List<int> PassiveSkillIds = new List<int>();
		/// <summary>
		/// チェンジ型パッシブスキルID
		/// </summary>
		public List<int> SkillChangePassiveSkillIds = new List<int>();
		#endregion

		#region PassiveSkillBoost
		/// <summary>
		/// パッシブスキル保持
		/// </summary>
		[JsonIgnore]
		public List<Skill> PassiveSkills = new List<Skill>();
		/// <summary>
		/// WAVEドロップ強化小
		/// </summary>
		[JsonIgnore]
		public WaveHealBoost PassiveWaveHeal = new WaveHealBoost();
		/// <summary>
		/// WAVEドロップ強化大
		/// </summary>
		[JsonIgnore]
		public WaveHealBoost PassiveWaveHealAll = new WaveHealBoost();
		/// <summary>
		/// ヘイト増加パッシブ
		/// </summary>
		[JsonIgnore]
		public Dictionary<HateBoostTarget, float> PassiveHateAdd = new Dictionary<HateBoostTarget, float>();
		/// <summary>
		/// ヘイト増加率パッシブ
		/// </summary>
		[JsonIgnore]
		public Dictionary<HateBoostTarget, float> PassiveHateMul = new Dictionary<HateBoostTarget, float>();
		/// <summary>
		/// PP増加パッシブ
		/// </summary>
		[JsonIgnore]
		public Dictionary<PlasmaType, float> PassivePlasmaAdd = new Dictionary<PlasmaType, float>();
		/// <summary>
		/// PP増加率パッシブ
		/// </summary>
		[JsonIgnore]
		public Dictionary<PlasmaType, float> PassivePlasmaMul = new Dictionary<PlasmaType, float>();
		/// <summary>
		/// 回復量増幅パッシブ（加算）
		/// </summary>
		[JsonIgnore]
		public DamageHealBoost PassiveDamageHealAdd = new DamageHealBoost();
		/// <summary>
		/// 回復量増幅パッシブ（乗算）
		/// </summary>
		[JsonIgnore]
		public DamageHealBoost PassiveDamageHealMul = new DamageHealBoost();
		/// <summary>
		/// 属性増幅パッシブ効果値
		/// </summary>
		[JsonIgnore]
		public int[] BoostElementLevel = new int[9];
		/// <summary>
		/// 無属性用属性増幅パッシブ効果値
		/// </summary>
		[JsonIgnore]
		public int[] BoostNaturalElementLevel = new int[9];
		/// <summary>
		/// チェンジ型スキルの効果
		/// </summary>
		[JsonIgnore]
		public SkillChangeBoosts SkillChangeBoosts = new SkillChangeBoosts();
		#endregion

		public bool IsOnline = true;

		/// <summary>
		/// Stores a clone of the base in fixedBaseParam, which UpdateParam and the ResetMax*BySkill
		/// methods restore from. With a null base, fixedBaseParam stays null and those restores are
		/// skipped.
		/// </summary>
		public FinalParameter(BasicParameter baseParam)
		{
			if(baseParam != null)
			{
				this.fixedBaseParam = (BasicParameter)baseParam.Clone();
				UpdateByBasicParamater(this.fixedBaseParam);
			}
		}

		/// <summary>
		/// 通常攻撃
		/// </summary>
		[JsonIgnore]
		public Skill AttackSkill
		{
			// An id of 0 means no normal attack. Otherwise the skill is looked up once in the
			// master cache and kept in AttackSkill_ for later reads.
			get
			{
				if (AttackSkillId == 0) return null;
				if (AttackSkill_ == null)
				{
					AttackSkill_ = MasterCacher<SkillCacher, Skill>.Instance().FindMasterFromID(AttackSkillId);
				}
				return AttackSkill_;
			}
			set
			{
				// The setter never stores the given object. It only clears the cache when the id
				// changes or the value is null, so the next get looks the skill up again by id.
				if (value == null || value.id != AttackSkillId) AttackSkill_ = null;
				AttackSkillId = value == null ? 0 : value.id;
			}
		}
		[JsonIgnore]
		public List<Skill> SkillList
		{
			// Builds the list once from SkillIds, with each id 0 becoming a null entry, and keeps
			// it in SkillList_. Assigning SkillIds directly later does not rebuild the cached
			// list.
			get
			{
				if (SkillIds == null)
				{
					return null;
				}
				if (SkillList_ == null)
				{
					SkillList_ = (from skill_id in SkillIds
					    select skill_id == 0 ? null : MasterCacher<SkillCacher, Skill>.Instance().FindMasterFromID(skill_id)).ToList();
				}
				return SkillList_;
			}
			set
			{
				// A reference-equal list is ignored. Otherwise the null entries become id 0,
				// matching the getter, so the ids and the cache stay in step.
				if (SkillList_ == value) return;
				SkillIds = value == null ? null : (from skill in value select skill == null ? 0 : skill.id).ToArray();
				SkillList_ = value;
			}
		}
		[JsonIgnore]
		public List<Skill> SpecialSkillList
		{
			get
			{
				if (SpecialSkillIds == null)
				{
					return null;
				}
				if (SpecialSkillList_ == null)
				{
					SpecialSkillList_ = (from skill_id in SpecialSkillIds
					       select skill_id == 0 ? null : MasterCacher<SkillCacher, Skill>.Instance().FindMasterFromID(skill_id)).ToList();
				}
				return SpecialSkillList_;
			}
			set
			{
				// Same rule as SkillList: a reference-equal value returns early, and null entries
				// map to id 0 in SpecialSkillIds.
				if (SpecialSkillList_ == value) return;
				SpecialSkillIds = value == null ? null : (from skill in value select skill == null ? 0 : skill.id).ToArray();
				SpecialSkillList_ = value;
			}
		}
		/// <summary>
		/// セカンド装備SM
		/// </summary>
		[JsonIgnore]
		public Skill SubDualAttackSkill
		{
			get
			{
				// Same lazy master lookup as AttackSkill, keyed by SubDualAttackSkillId, where 0
				// means no second weapon.
				if (SubDualAttackSkillId == 0) return null;
				if (SubDualAttackSkill_ == null)
				{
					SubDualAttackSkill_ = MasterCacher<SkillCacher, Skill>.Instance().FindMasterFromID(SubDualAttackSkillId);
				}
				return SubDualAttackSkill_;
			}

			set
			{
				if (value == null || value.id != SubDualAttackSkillId) SubDualAttackSkill_ = null;
				SubDualAttackSkillId = value == null ? 0 : value.id;
			}
		}
		/// <summary>
		/// 通常攻撃二刀流ならtrue
		/// </summary>
		[JsonIgnore]
		public bool HasDualWeapon
		{
			// True only when SubDualAttackSkillId is nonzero and the master lookup finds a skill.
			get { return SubDualAttackSkill != null; }
		}

		/// <summary>
		/// アニマかどうか
		/// </summary>
		[JsonIgnore]
		public virtual bool IsAnima { get { return false; } }
		/// <summary>
		/// アニマがステルスが使えるかどうか
		/// </summary>
		[JsonIgnore]
		public virtual bool IsAnimaStealth { get { return true; } }
		/// <summary>
		/// These four values hold the outcome of the most recent GetAttackDamage or GetHealPoint
		/// call on this instance.
		/// </summary>
		public bool IsCritical { get; protected set; }
		public bool IsDodge { get; protected set; }
		public float LastCriticalProbability { get; protected set; }
		public float LastWeakMagfication { get; protected set; }

		/// <summary>
		/// HP満タンならｔｒｕｅ
		/// </summary>
		public bool IsHPFull { get { return Hp == MaxHp; } }
		public virtual int ReviveSkillCount { get { return 0; } }
		public virtual int ReviveSkillUseCount
		{
			get { return 0; }
			set { }
		}
		/// <summary>
		/// プレイヤー
		/// </summary>
		public virtual bool IsPlayer { get { return false; } }
		public virtual RarityType DropRarity { get { return RarityType.none; } }
		public virtual bool IsMetal { get { return false; } }

		public float criticalProbability
		{
			get
			{
				// Critical chance grows with the square root of Crit. For example, Crit 100 gives
				// (9.6895 × 10 − 6.2547) / 1000 ≈ 0.0906, while Crit 0 gives a slightly negative
				// value.
				return (9.6895f * (float)Math.Pow(Crit, 0.5f) - 6.2547f) / 1000f;
			}
		}
		public virtual bool IsBigModel { get { return false; } }


		public virtual int GetSize() { return 0; }
		public virtual float GetScale() { return 1f; }

		/// <summary>
		/// UpdateParam must run first so that MaxHp and MaxMp are final before the current HP and
		/// MP are filled to them. No abilities are applied here.
		/// </summary>
		public virtual void InitParam()
		{
			UpdateParam(null);

			Hp = MaxHp;
			Mp = MaxMp;
		}

		/// <summary>
		/// Returns 0 on every path. When fixedBaseParam is set, the core stats and both resist
		/// arrays are reset to its values, which assumes its arrays are at least as long as
		/// StatusResist.
		/// </summary>
		public virtual int UpdateParam(Abilities abilities)
		{
			if(fixedBaseParam != null)
			{
				MaxHp = fixedBaseParam.MaxHp;
				MaxMp = fixedBaseParam.MaxMp;
				Atk = fixedBaseParam.Atk;
				MAtk = fixedBaseParam.MAtk;
				Def = fixedBaseParam.Def;
				MDef = fixedBaseParam.MDef;
				MHeal = fixedBaseParam.MHeal;
				Speed = fixedBaseParam.Speed;
				Dodge = fixedBaseParam.Dodge;
				Accu = fixedBaseParam.Accu;
				Crit = fixedBaseParam.Crit;
				for(int i = 0; i < StatusResist.Length; i++)
				{
					StatusResist[i] = fixedBaseParam.StatusResist[i];
					StatusResistNeutral[i] = fixedBaseParam.StatusResistNeutral[i];
				}
			}

			//【Edit】属性上昇の効果を解除
			for(int i = 0; i < BoostElementLevel.Length; i++) BoostElementLevel[i] = 0;
			// Both element-boost tables are zeroed before abilities run, so values written on an
			// earlier call do not carry over.
			for(int i = 0; i < BoostNaturalElementLevel.Length; i++) BoostNaturalElementLevel[i] = 0;

			if(abilities != null)
				abilities.OnUpdateParam(this);

			//【Edit】状態異常耐性を統合
			StatusResist[1] = StatusResist[34] + StatusResistNeutral[34];
			// Several status slots are overwritten with the sum of the regular and neutral values
			// of one shared slot in the 34–44 range. For example, slots 3 and 4 both take
			// StatusResist[35] + StatusResistNeutral[35]. This runs after abilities, so it sees
			// their changes.
			StatusResist[3] = StatusResist[4] = StatusResist[35] + StatusResistNeutral[35];
			StatusResist[5] = StatusResist[36] + StatusResistNeutral[36];
			StatusResist[9] = StatusResist[6] = StatusResist[8] = StatusResist[15] = StatusResist[37] + StatusResistNeutral[37];
			StatusResist[7] = StatusResist[38] + StatusResistNeutral[38];
			StatusResist[10] = StatusResist[40] + StatusResistNeutral[40];
			StatusResist[11] = StatusResist[41] + StatusResistNeutral[41];
			StatusResist[12] = StatusResist[42] + StatusResistNeutral[42];
			StatusResist[13] = StatusResist[43] + StatusResistNeutral[43];
			StatusResist[14] = StatusResist[44] + StatusResistNeutral[44];
			return 0;
		}
		/// <summary>
		/// エレメント耐性の上昇率を取得
		/// </summary>
		/// <returns>The resist value.</returns>
		/// <param name="element">Element.</param>
		/// <param name="statusResist">Status resist.</param>
		private float getResistValue(ElementType element, float[] statusResist)
		{
			// Picks the resist slot for the element. None, or any element not listed, keeps the
			// value at 0 before clamping.
			var conf = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config;
			var value = 0f;
			switch(element)
			{
			case ElementType.Fire:
				value = statusResist[(int)StatusType.ResFire];
				break;
			case ElementType.Water:
				value = statusResist[(int)StatusType.ResWater];
				break;
			case ElementType.Earth:
				value = statusResist[(int)StatusType.ResEarth];
				break;
			case ElementType.Wind:
				value = statusResist[(int)StatusType.ResWind];
				break;
			case ElementType.Cold:
				value = statusResist[(int)StatusType.ResCold];
				break;
			case ElementType.Thunder:
				value = statusResist[(int)StatusType.ResThunder];
				break;
			case ElementType.Light:
				value = statusResist[(int)StatusType.ResLight];
				break;
			case ElementType.Dark:
				value = statusResist[(int)StatusType.ResDark];
				break;
			}

			// The result is clamped into the configured min/max pair chosen by IsPlayer. For
			// example, with a max of 0.75, a resist of 0.9 becomes 0.75.
			var limit = IsPlayer ? conf.correctValue.elementResist.Monster : conf.correctValue.elementResist.Player;
			value = Math.Max(limit.min, value);
			value = Math.Min(limit.max, value);
			return value;
		}

		//Edit この関数でスキルダメージの計算
		//targetCount,attackCountはクライアントから伝える。
		public virtual int GetAttackDamage(bool isMagic, SkillModule.ReferencedParameterType sourceParam, int addDamage, float mulDamage, int fixedDamageType, float fixedAddDamage, int maxDamage,
			ElementType element, int elementLevel, RaceType race, int raceLevel,
			int targetCount, int attackCount, float mulAccuracy, float mulCritical, float rand, 
			bool isIgnoreDefense, bool isIgnoreDodge, int metalAdd, Abilities atkAbilities, FinalParameter defParam, Abilities defAbilities,int skillId, 
			bool isFirstAttack, List<SkillLogContents> logs)
		{
			// Both flags are reset on every call, so a miss leaves IsCritical false.
			IsDodge = false;
			IsCritical = false;
			var config = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config;
			// Hit chance is a·Accu^n + b per mille. For example, with a=10, n=0.5 and b=900, Accu
			// 100 gives (100 + 900) / 1000 = 1.0.
			float hit = (config.AccuracyRatioConfig.a * (float)Math.Pow(Accu, config.AccuracyRatioConfig.n) + config.AccuracyRatioConfig.b) / 1000f;

			SkillLogManager.Write(logs, "HitRate1", hit, isIgnoreDodge);

			// A multiplier of 0 leaves the hit chance unchanged rather than zeroing it.
			if (mulAccuracy != 0)
			{
				hit *= mulAccuracy;
				SkillLogManager.Write(logs, "HitRate2", hit, mulAccuracy);
			}

			hit = atkAbilities.OnCalcHitProbability(hit);
			// A zero hit chance is only logged along with the attacker's abilities; the roll below
			// still runs and then misses.
			if (hit == 0)
			{
				string message = "hit is Zero. Abilities => ";
				atkAbilities.AbilityList.ForEach((a) =>
				{
					message += a.NameStringKey + "[" + a.GroupId + "], ";
				});
				DebugWrap.LogError(message);
				SkillLogManager.Write(logs, "HitRate3", hit);
			}

			float d = Random.Value;
			// An accuracy miss returns 0 and sets IsDodge, skipping critical and metal handling.
			if (hit < d)
			{
				SkillLogManager.Write(logs, "HitRate4", hit, d);
				IsDodge = true;
				return 0;
			}
			// isIgnoreDodge skips only this second roll on the defender's Dodge, which uses the
			// same formula shape with its own config. The accuracy roll above still applies.
			if (!isIgnoreDodge)
			{
			    float dodge = (config.DodgeRatioConfig.a * (float)Math.Pow(defParam.Dodge, config.DodgeRatioConfig.n) + config.DodgeRatioConfig.b) / 1000f;
				float r = Random.Value;
				if (dodge >= r)
				{
					SkillLogManager.Write(logs, "HitRate5", dodge, r, isIgnoreDodge);
					IsDodge = true;
					return 0;
				}
			}
			// ダメージ計算
			float damage = GetAttackDamage(isMagic, sourceParam, addDamage, mulDamage, fixedDamageType, fixedAddDamage, 
				element, elementLevel, race, raceLevel, targetCount, attackCount, rand, 
				isIgnoreDefense, defParam, skillId, isFirstAttack, logs);

			// The cap applies only when maxDamage is positive, and it runs before the critical
			// multiplier, so a critical hit can exceed maxDamage.
			if(maxDamage > 0 && damage > maxDamage)
			{
				damage = (float)maxDamage;
				SkillLogManager.Write(logs, "Damage16", damage, maxDamage);
			}

			// クリティカル計算
			LastCriticalProbability = criticalProbability * mulCritical;
			LastCriticalProbability = atkAbilities.OnCalcCriticalProbability(LastCriticalProbability);
			if(LastCriticalProbability > Random.Value)
			{
				damage *= config.correctValue.crt;
				IsCritical = true;
				SkillLogManager.Write(logs, "Damage17", damage, config.correctValue.crt);

			}

			// Against a metal defender, any non-critical hit of at least 1 becomes 1 + metalAdd.
			// Critical hits and damage below 1 keep their value.
			if(defParam.IsMetal && !IsCritical && damage >= 1.0f)
			{
				damage = 1f + metalAdd;
				SkillLogManager.Write(logs, "Damage18", damage, metalAdd);
			}

			// The cast truncates toward zero, so for example 12.9 becomes 12.
			return (int)damage;
		}
		/// <summary>
		/// Gets the attack damage.
		/// </summary>
		/// <returns>The attack damage.</returns>

		public virtual int GetAttackDamage(
			bool isMagic, SkillModule.ReferencedParameterType sourceParam, int addDamage, float mulDamage, int fixedDamageType, float fixedAddDamage, 
			ElementType element, int elementLevel, RaceType race, int raceLevel, int targetCount, int attackCount, 
			float rand, bool isIgnoreDefense, FinalParameter defParam, int skillId, bool isFirstAttack,
			List<SkillLogContents> logs)
		{
			bool isInverseDamage = false;
			//【EDIT】 装備弱点補正をプロパティに記録
			LastWeakMagfication = 1;

			bool isAttackAppliedByAutoAttack = skillId == AttackSkillId;
			// The && keeps SubDualAttackSkill.id from being read when there is no second weapon.
			bool isAttackAppliedBySubDualAutoAttack = HasDualWeapon && skillId == SubDualAttackSkill.id;

			var config = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config;
			float damage = 0;

			// 「魔法遠隔」等のsourceparamはこの方法にお願いします
			// パラメータ種別が指定されていない場合はmagic_atk or phy_atkと認識する
			damage = GetParam(sourceParam, isMagic);

			SkillLogManager.Write(logs, "Damage1", damage, isMagic, sourceParam);
			if (HasDualWeapon)
			{
				// 通常攻撃二刀流の場合
				// パラメータの半分でダメージ計算を行う
				damage = GetParamForDualAutoAttack(damage, sourceParam, isMagic);
				SkillLogManager.Write(logs, "Damage2", damage, isMagic, sourceParam, HasDualWeapon);
			}

			float downParameter = 0f;
			if (!isIgnoreDefense)
			{
				// Magic attacks use the defender's MDef and others use Def, scaled by the config
				// def factor.
				downParameter = isMagic ? defParam.MDef : defParam.Def;
				downParameter = downParameter * config.correctValue.def;
			}
			damage -= downParameter;
			SkillLogManager.Write(logs, "Damage3", damage, downParameter, isIgnoreDefense);

			// The flat bonus is added before clamping. For example, −50 + 30 gives −20, which
			// becomes 0.
			damage += addDamage;

			if (damage <= 0)
			{
				damage = 0;
			}
			SkillLogManager.Write(logs, "Damage4", damage, addDamage);

			// The side factor depends on whether this attacker is a player.
			float player = IsPlayer ? config.correctValue.dmg.player : config.correctValue.dmg.enemy;
			damage *= player;

			SkillLogManager.Write(logs, "Damage5", damage, player);

			damage *= mulDamage;
			SkillLogManager.Write(logs, "Damage6", damage, mulDamage);

			// Type 0 adds fixedAddDamage as is, and types 1–4 treat it as a fraction of the
			// defender's max or current HP or MP. For example, 0.1 × MaxHp 5000 adds 500. Any
			// other type adds nothing. This is added after mulDamage, so it is not scaled by it,
			// but the later factors do scale it.
			float fxAddDmg = 0f;
			switch (fixedDamageType)
			{
				case 0: // なし
					fxAddDmg += fixedAddDamage;
					break;
				case 1: // 最大HPの割合
					fxAddDmg += fixedAddDamage * defParam.MaxHp;
					break;
				case 2: // 現在HPの割合
					fxAddDmg += fixedAddDamage * defParam.Hp;
					break;
				case 3: // 最大MPの割合
					fxAddDmg += fixedAddDamage * defParam.MaxMp;
					break;
				case 4: // 現在MPの割合
					fxAddDmg += fixedAddDamage * defParam.Mp;
					break;
			}

			//Edit add fixed damage
			damage += fxAddDmg;
			SkillLogManager.Write(logs, "Damage7", damage, fxAddDmg, fixedDamageType, fixedAddDamage);

			float mphys = 0f;
			float mmag = 0f;
			if (isMagic)
			{
				mphys = defParam.StatusResist[(int)StatusType.ResMag];
				mmag = defParam.StatusResistNeutral[(int)StatusType.ResMag];
			}
			else
			{
				mphys = defParam.StatusResist[(int)StatusType.ResPhy];
				mmag = defParam.StatusResistNeutral[(int)StatusType.ResPhy];
			}
			// The regular and neutral resists combine multiplicatively. For example, 0.2 and 0.1
			// give 0.8 × 0.9 = 0.72.
			mphys = 1f - mphys;
			mmag = 1f - mmag;

			damage = damage * mphys * mmag;
			LastWeakMagfication *= mphys * mmag;

			SkillLogManager.Write(logs, "Damage8", damage, LastWeakMagfication, isMagic, mphys, mmag);

			// 指定属性の場合上書き
			if (InstantElement != ElementType.None && isFirstAttack)
			{
				if (element == InstantElement)
				{
					elementLevel += 1;
				}
				else
				{
					elementLevel = 1;
				}
				element = InstantElement;
				InstantElement = ElementType.None;
			}

			// 属性耐性と属性倍率による独自補正
			var elementValue = getResistValue(element, defParam.StatusResist);
			var elementValueNeutral = getResistValue(element, defParam.StatusResistNeutral);
			var fElement = elementValue;
			var fElementNeutral = elementValueNeutral;
			elementValue = 1f - elementValue;
			elementValueNeutral = 1f - elementValueNeutral; // 無属性用
			elementValue *= elementValueNeutral;

			int pair = 0;
			if (element != ElementType.None)
			{
				// The level, plus this attacker's boost for that element, selects an entry in the
				// elements table, capped at its last index. For example, with 5 entries, level 2
				// uses index 1 and level 7 uses index 4. Levels of 0 or below skip the table.
				elementLevel = elementLevel + BoostElementLevel[(int)element]; // 【Edit】属性上昇の効果を適用
				var count = elementLevel <= config.correctValue.elements.Length ? elementLevel - 1 : config.correctValue.elements.Length - 1;
				if (count >= 0)
				{
					elementValue *= config.correctValue.elements[count];
				}

				// The neutral boost level picks from elements_neutral by the same rule. The level
				// is logged as pair.
				pair = BoostNaturalElementLevel[(int)element]; // 【Edit】無属性用属性上昇の効果を適用
				count = pair <= config.correctValue.elements_neutral.Length ? pair - 1 : config.correctValue.elements_neutral.Length - 1;
				if (count >= 0)
				{
					elementValue *= config.correctValue.elements_neutral[count];
				}
			}
			damage = damage * elementValue;
			LastWeakMagfication *= elementValue;
			SkillLogManager.Write(logs, "Damage9", damage, LastWeakMagfication, element, fElement, elementLevel, fElementNeutral, pair);

			// AttackSkill must resolve here; with AttackSkillId 0 it is null and .module cannot be
			// read. Only skill attacks made while dual-wielding add the second weapon's modules.
			var modules = AttackSkill.module.ToList();
			if (HasDualWeapon && !isAttackAppliedByAutoAttack && !isAttackAppliedBySubDualAutoAttack)
			{
				modules.AddRange(SubDualAttackSkill.module);
			}
			// Sums the module race levels whose race mask overlaps the defender's race.
			int totalRaceLevel = GetAttackSkillModuleTotalRaceLevelByRace(defParam.Race, modules);
			// 指定種族の場合上書き
			if (InstantRace != RaceType.None && isFirstAttack)
			{
				if ((race & InstantRace) != 0)
				{
					raceLevel += 1;
				}
				else
				{
					raceLevel = 1;
				}
				race |= InstantRace;
				InstantRace = RaceType.None;
			}

			// The race bonus runs when the masks overlap (unless the debug switch turns it off) or
			// when the modules carry race levels.
			if ((!BattleDebug.IsRaceOff && (defParam.Race & race) != 0) || totalRaceLevel != 0)
			{
				// The base raceLevel counts only when the masks overlap, and module levels are
				// added only for non-auto attacks. For example, raceLevel 2 plus a module level of
				// 1 gives count 3 and uses races[2]. An auto attack with module levels but no
				// overlap gets count 0 and no bonus.
				var count = (defParam.Race & race) == RaceType.None ? 0 : raceLevel;
				if (!isAttackAppliedByAutoAttack && 					// スキル攻撃
					!isAttackAppliedBySubDualAutoAttack &&				// セカンド装備でのスキル攻撃
					totalRaceLevel != 0)								// スキルが効果を持っているか？
				{
					count += totalRaceLevel;
				}
				if (count > 0)
				{
					var tmp = count <= config.correctValue.races.Length ? count - 1 : config.correctValue.races.Length - 1;
					if (tmp >= 0)
					{
						damage *= config.correctValue.races[tmp];
						LastWeakMagfication *= config.correctValue.races[tmp];
						SkillLogManager.Write(logs, "Damage10", damage, LastWeakMagfication, count, totalRaceLevel, defParam.Race, (int)defParam.Race);
					}
				}
			}

			if (Race != RaceType.None)
			{
				// For each race this attacker belongs to, the defender's matching race resist
				// reduces damage as (1 − regular) × (1 − neutral). Slots out of range or None are
				// filtered out first.
				var races = GetRaceTypes();	// 分割したrace
				var raceTypes = races
					.Where(r => (r & this.Race) != RaceType.None)                          // 自身が持っている種族を抽出
					.Select(r => GetStatusTypeByRaceType(r))                               // 種族耐性の StatusType を取得
					.Where(t => t != StatusType.None && (int)t < defParam.StatusResist.Length).ToArray();

				foreach (var rt in raceTypes)
				{
					damage *= (1f - defParam.StatusResist[(int)rt]) * (1f - defParam.StatusResistNeutral[(int)rt]);
					LastWeakMagfication *= (1f - defParam.StatusResist[(int)rt]) * (1f - defParam.StatusResistNeutral[(int)rt]);
					SkillLogManager.Write(logs, "Damage11", damage, LastWeakMagfication, rt, defParam.StatusResist[(int)rt], defParam.StatusResistNeutral[(int)rt]);
				}
			}

			// 通常攻撃二刀流の場合、ダメージ調整を行う
			if (HasDualWeapon)
			{
				// The main auto attack uses First. The second weapon's auto attack uses Second
				// only when it is not the first attack, and everything else uses Other.
				var attackSkillType = AttackSkillType.Other;
				if (isAttackAppliedByAutoAttack)
				{
					attackSkillType = AttackSkillType.First;
				}
				if (isAttackAppliedBySubDualAutoAttack && !isFirstAttack)
				{
					attackSkillType = AttackSkillType.Second;
				}

				damage = CalcDamageForDualAutoAttack(damage, sourceParam, attackSkillType);
				// Logs 1 for First and 2 otherwise.
				SkillLogManager.Write(logs, "Damage12", damage, sourceParam, (int)attackSkillType == 0 ? 1 : 2);
			}

			// 0未満は0にする
			if (damage < 0)
			{
				damage = 0;
			}

			// 全体攻撃数ダメージを修正する
			if (targetCount > 0 && config.correctValue.whole != null)
			{
				damage *= config.correctValue.whole[Math.Min(targetCount - 1, config.correctValue.whole.Length - 1)];
				SkillLogManager.Write(logs, "Damage13", damage, config.correctValue.whole[Math.Min(targetCount - 1, config.correctValue.whole.Length - 1)]);
			}

			// 攻撃回数ダメージを修正する
			if (attackCount > 0 && config.correctValue.multi != null)
			{
				// Hit-count scaling uses the multi table by the same index rule.
				damage *= config.correctValue.multi[Math.Min(attackCount - 1, config.correctValue.multi.Length - 1)];
				SkillLogManager.Write(logs, "Damage14", damage, config.correctValue.multi[Math.Min(attackCount - 1, config.correctValue.multi.Length - 1)]);
			}

			// 乱数を修正する
			if (rand > 0)
			{
				// The spread is symmetric: a coin flip adds or subtracts damage × roll × rand,
				// with a floor of 0. For example, damage 100, rand 0.1 and a roll of 0.5 give 105
				// or 95.
				var damRand = damage * (Random.Value * rand);
				if (Random.Value >= 0.5f)
				{
					damage += damRand;
				}
				else
				{
					damage = Math.Max(0f, damage - damRand);
				}
				SkillLogManager.Write(logs, "Damage15", damage, rand);
			}

			if (isInverseDamage)
			{
				damage = -damage;
			}

			SkillLogManager.WriteSummary(logs, "DamageSummary", damage, element, race, isMagic, sourceParam);

			// The cast truncates toward zero.
			return (int)damage;
		}

		/// <summary>
		/// 与えられた RaceType が含まれているものだけのレベルを集計
		/// </summary>
		/// <returns>The attack skill module total level by race.</returns>
		/// <param name="race">Race.</param>
		/// <param name="modules">Modules.</param>
		private int GetAttackSkillModuleTotalRaceLevelByRace(RaceType race, List<SkillModule> modules)
		{
			var total = 0;
			// A module counts only if its race bits overlap the given mask, so modules with race 0
			// never contribute.
			foreach (var m in modules.Where(a => (((int)race & a.Race) != 0)))
			{
				total += m.RaceLevel;
			}

			return total;
		}

		/// <summary>
		/// Gets the heal point.
		/// </summary>
		/// <returns>The heal point.</returns>
		public virtual int GetHealPoint(int add, float mul, int fixedAdd, float mulCritical, float rand, Abilities atkAbilities)
		{
			// IsDodge is not touched here, only IsCritical.
			IsCritical = false;

			float damage;
			// The base amount is (MHeal + add) × mul × the config heal factor, and fixedAdd is
			// added after the multipliers. For example, (200 + 50) × 1.5 × 1 + 20 = 395.
			damage = MHeal + add;
			damage *= mul;
			damage *= SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.correctValue.heal;
			damage = damage + fixedAdd;

			LastCriticalProbability = criticalProbability * mulCritical;
			LastCriticalProbability = atkAbilities.OnCalcCriticalProbability(LastCriticalProbability);
			// The critical roll is the same as for damage and multiplies by the same crt factor.
			if(LastCriticalProbability > Random.Value)
			{
				damage *= SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.correctValue.crt;
				IsCritical = true;
			}
			// 乱数修正

			if (rand > 0)
			{
				// The random spread works as in damage: a coin flip adds or subtracts, with a
				// floor of 0.
				var healRand = damage * (Random.Value * rand);
				if (Random.Value >= 0.5f)
				{
					damage += healRand;
				}
				else
				{
					damage = Math.Max(0f, damage - healRand);
				}
			}
			return (int)damage;
		}
		/// <summary>
		/// 参照パラメータの値を取得
		/// </summary>
		/// <returns>The parameter.</returns>
		/// <param name="type">Referenced parameter type.</param>
		/// <param name="isMagic">Default の場合に魔法攻撃力を使うか</param>
		public float GetParam(SkillModule.ReferencedParameterType type, bool isMagic = false)
		{
			// Default resolves to MAtk or Atk depending on isMagic. Accu, Dodge and Crit are
			// truncated to int, and unknown types return 0.
			switch (type)
			{
				case SkillModule.ReferencedParameterType.Default:
					return isMagic ? MAtk : Atk;

				case SkillModule.ReferencedParameterType.PhyAtk:
					return Atk;

				case SkillModule.ReferencedParameterType.MagAtk:
					return MAtk;

				case SkillModule.ReferencedParameterType.PhyDef:
					return Def;

				case SkillModule.ReferencedParameterType.MagDef:
					return MDef;

				case SkillModule.ReferencedParameterType.Heal:
					return MHeal;

				case SkillModule.ReferencedParameterType.Accu:
					return (int)Accu;

				case SkillModule.ReferencedParameterType.Dodge:
					return (int)Dodge;

				case SkillModule.ReferencedParameterType.Crit:
					return (int)Crit;

				case SkillModule.ReferencedParameterType.Speed:
					return Speed;

				default:
					return 0;
			}
		}

		/// <summary>
		/// 通常攻撃二刀流のパラメータ取得
		/// </summary>
		/// <param name="damage"></param>
		/// <param name="type"></param>
		/// <param name="isMagic"></param>
		/// <returns></returns>
		private float GetParamForDualAutoAttack(float damage, SkillModule.ReferencedParameterType type, bool isMagic = false)
		{
			var config = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config;
			// Default is first mapped to MagAtk or PhyAtk, so it also receives the weapon-average
			// deduction. Other types return damage unchanged.
			if (type == SkillModule.ReferencedParameterType.Default)
			{
				type = isMagic ? SkillModule.ReferencedParameterType.MagAtk : SkillModule.ReferencedParameterType.PhyAtk;
			}
			// 通常攻撃二刀流のみの特殊補正
			switch (type)
			{
				// 物理，魔法のみ
				case SkillModule.ReferencedParameterType.PhyAtk:
					damage = damage - ((this.FirstAtk + this.SecondAtk) / 2f);
					break;
				case SkillModule.ReferencedParameterType.MagAtk:
					damage = damage - ((this.FirstMAtk + this.SecondMAtk) / 2f);
					break;
			}

			return damage;
		}

		/// <summary>
		/// 通常攻撃二刀流のダメージ算出
		/// </summary>
		/// <param name="damage"></param>
		/// <param name="type"></param>
		/// <param name="attackSkillType"></param>
		/// <returns></returns>
		private float CalcDamageForDualAutoAttack(float damage, SkillModule.ReferencedParameterType type, AttackSkillType attackSkillType)
		{
			var config = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config;
			var coefficient = 1f;
			// Picks the dual-wield coefficient for the attack kind.
			switch (attackSkillType)
			{
				case AttackSkillType.First:
					coefficient = config.correctValue.dual.firstAttack;
					break;

				case AttackSkillType.Second:
					coefficient = config.correctValue.dual.secondAttack;
					break;

				case AttackSkillType.Other:
					coefficient = config.correctValue.dual.other;
					break;
			}

			// The coefficient scales only the attack-based sources (Default, PhyAtk, MagAtk).
			// Damage based on defense, heal or other stats passes through unchanged.
			switch (type)
			{
				// 攻撃
				case SkillModule.ReferencedParameterType.Default:
				case SkillModule.ReferencedParameterType.PhyAtk:
				case SkillModule.ReferencedParameterType.MagAtk:
					return damage = damage * coefficient;

				default:
					return damage;
			}
		}

		/// <summary>
		/// 状態異常命中・耐性の確率を計算する
		/// </summary>
		public float CalcStatusProbability(SkillModule.ReferencedParameterType type, float a, float b, float n)
		{
			// GetParam is called without isMagic, so Default reads Atk. The result uses the same
			// per-mille a·x^n + b shape as hit and dodge.
			var param = GetParam(type);
			return (float)(a * Math.Pow(param, n) + b) / 1000f;
		}

		/// <summary>
		/// 状態異常を付加できるかチェック
		/// </summary>
		public virtual bool JudgeStatus(StatusType resistType, float hitRate, bool isIgnoreResist, Abilities defAbilities, FinalParameter defParam)
		{
			if (!isIgnoreResist)
			{
				var resist = 0f;
				switch (resistType)
				{
					default:
						// Status slots subtract the plain sum of the regular and neutral resists.
						resist = defParam.StatusResist[(int)resistType] + defParam.StatusResistNeutral[(int)resistType];
						break;
					case StatusType.ResFire:
					case StatusType.ResWater:
					case StatusType.ResEarth:
					case StatusType.ResWind:
					case StatusType.ResCold:
					case StatusType.ResThunder:
					case StatusType.ResLight:
					case StatusType.ResDark:
					case StatusType.ResPhy:
					case StatusType.ResMag:
						// For element, physical and magic slots, the two resists combine
						// multiplicatively. For example, 0.2 and 0.5 give 1 − 0.8 × 0.5 = 0.6,
						// where the plain sum would give 0.7.
						resist = 1f - (1f - defParam.StatusResist[(int)resistType]) * (1f - defParam.StatusResistNeutral[(int)resistType]);
						break;
				}

				hitRate -= resist;
			}

			// The defender's abilities act on the failure chance 1 − hitRate, and the result is
			// turned back into a hit chance.
			if (defAbilities != null)
			{
				// 状態異常付加側で付加しにくくする能力がある
				hitRate = 1f - defAbilities.OnCalcResistProbability(1f - hitRate);
			}

			// Uses a strict comparison, so a hitRate of 0 or below can succeed only if
			// Random.Value falls below it.
			if (Random.Value < hitRate)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// パッシブスキル計算
		/// </summary>
		public void SetPassiveSkills(List<Skill> skills, Dictionary<string, App.Model.Artifact.Artifact> artifacts, int jobId)
		{
			// 装備可能なスキルのみを対象とする
			PassiveSkills = new List<Skill>();
			// The list is rebuilt from scratch. With null skills it stays empty, and the totals
			// are still reset by CalcPassiveSkills.
			if (skills != null)
			{
				foreach (var a in skills)
				{
					// Only skills that CanPassiveSkill accepts for the given artifacts and job are
					// kept.
					if (a.CanPassiveSkill(artifacts, jobId))
					{
						PassiveSkills.Add(a);
					}
				}
			}
			// The totals must be recomputed after PassiveSkills is replaced. The ids are then
			// taken from the accepted skills only, so rejected skills never reach PassiveSkillIds.
			CalcPassiveSkills();
			// サーバへの送信用に id を格納
			PassiveSkillIds = PassiveSkills.ConvertAll(a => a.id);
		}

		public void SetSkillChangeBoosts(List<Skill> skills)
		{
			// A null skills list makes Where throw. Effects are appended to the existing
			// SkillChangeBoosts without clearing it, so calling this twice adds every effect
			// twice.
			var changeSkillEffects = skills
				.Where(a => a.IsChangeSkill)
				.SelectMany(a => a.passive_content.changeSkills);

			if (changeSkillEffects == null)
			{
				return;
			}

			foreach (var effect in changeSkillEffects)
			{
				SkillChangeBoosts.Add(effect);
			}
		}

		public void SetSkillChangePassiveSkillIds(List<Skill> skills)
		{
			// Appends without clearing, so repeated calls leave duplicate ids.
			SkillChangePassiveSkillIds.AddRange(skills
				.Where(a => a.IsChangeSkill)
				.Select(a => a.id).ToArray());
		}

		/// <summary>
		/// パッシブスキルによるパラメータ上昇をこの関数で行う
		/// </summary>
		private void CalcPassiveSkills()
		{
			// 値をリセット
			PassiveWaveHeal = new WaveHealBoost();
			// Every total returns to its neutral value: 0 for additive entries and 1 for
			// multiplicative ones. Every enum key is written, so the indexer updates below always
			// find their key.
			PassiveWaveHealAll = new WaveHealBoost();
			PassiveGuts = 0f;
			PassiveThrift = 0f;
			PassivePlasmaCharge = 0f;
			PassiveDamageHealAdd = new DamageHealBoost();
			PassiveDamageHealMul = new DamageHealBoost();
			foreach (HateBoostTarget ht in Enum.GetValues(typeof(HateBoostTarget)))
			{
				PassiveHateAdd[ht] = 0;
				PassiveHateMul[ht] = 1;
			}
			foreach (PlasmaType pt in Enum.GetValues(typeof(PlasmaType)))
			{
				PassivePlasmaAdd[pt] = 0;
				PassivePlasmaMul[pt] = 1;
			}

			if (PassiveSkills == null)
			{
				return;
			}

			foreach (var skill in PassiveSkills)
			{
				var boost = skill.passive_content;
				// スキルパッシブ効果量
				if (boost == null)
				{
					// Skills without passive_content are skipped.
					continue;
				}

				// 加算効果
				if (boost.add != null)
				{
					// wave_heal
					WaveHealBoost wh = boost.add.wave_heal;
					if (wh != null)
					{
						if (wh.all)
						{
							// Boosts flagged all collect separately in PassiveWaveHealAll.
							PassiveWaveHealAll += wh;
						}
						else
						{
							PassiveWaveHeal += wh;
						}
					}
					// guts
					PassiveGuts += boost.add.guts;
					// thrift
					PassiveThrift += boost.add.thrift;
					// hate
					if (boost.add.hate != null)
					{
						// Additive hate power accumulates per target, including the all target.
						PassiveHateAdd[boost.add.hate.target] += boost.add.hate.pow;
					}
					// plasma
					if (boost.add.plasma != null)
					{
						// Plasma charge sums across skills, while the power is kept per plasma
						// type.
						PassivePlasmaCharge += boost.add.plasma.charge;
						PassivePlasmaAdd[boost.add.plasma.type] += boost.add.plasma.pow;
					}
					// dmg_heal
					if (boost.add.damage_heal != null)
					{
						PassiveDamageHealAdd.pow += boost.add.damage_heal.pow;
						PassiveDamageHealAdd.change += boost.add.damage_heal.change;
					}
				}

				// 乗算効果
				if (boost.multi != null)
				{
					// hate
					if (boost.multi.hate != null)
					{
						// おなじターゲットに上昇する場合は足し算で可能
						PassiveHateMul[boost.multi.hate.target] += boost.multi.hate.pow;
					}
					// guts
					PassiveGuts += boost.multi.guts;
					// thrift
					PassiveThrift += boost.multi.thrift;
					// plasma
					if (boost.multi.plasma != null)
					{
						// Multiplier powers are added onto the base of 1 rather than multiplied.
						// For example, 0.2 and 0.3 give 1.5.
						PassivePlasmaMul[boost.multi.plasma.type] += boost.multi.plasma.pow;
					}
					// dmg_heal
					if (boost.multi.damage_heal != null)
					{
						PassiveDamageHealMul.pow += boost.multi.damage_heal.pow;
						PassiveDamageHealMul.change += boost.multi.damage_heal.change;
					}
				}
			}

			// targetがallのときhateについては複数影響可能
			foreach (HateBoostTarget ht in Enum.GetValues(typeof(HateBoostTarget)))
			{
				// The all entry acts as a shared bonus and is not added to itself.
				if (ht == HateBoostTarget.all)
				{
					// all 自身には加算しない
					continue;
				}

				PassiveHateAdd[ht] += PassiveHateAdd[HateBoostTarget.all];
				// Only the all multiplier's excess over 1 is added. For example, all 1.2 and a
				// target at 1.1 give 1.3.
				PassiveHateMul[ht] += PassiveHateMul[HateBoostTarget.all] - 1; // 基準が1のため
			}
		}

		/// <summary>
		/// 詠唱時間スキル効果の倍率取得
		/// </summary>
		/// <param name="skill"></param>
		/// <returns></returns>
		public float CalcPassiveCastTimeSavingRate(Skill skill)
		{
			// Returns the product of the pow values of matching passives. For example, 0.9 and 0.8
			// give 0.72, and with no match it returns 1.
			float rate = 1f;

			foreach (var passiveSkill in PassiveSkills)
			{
				if (passiveSkill.passive_content == null
				    || passiveSkill.passive_content.multi == null)
				{
					continue;
				}

				var cast_time = passiveSkill.passive_content.multi.cast_time;
				// A pow of 0 is skipped, so no single passive can zero the rate.
				if (cast_time == null || cast_time.pow == 0)
				{
					continue;
				}

				// Pysical skill
				if (cast_time.target == CastTimeTargetType.phy &&
				    skill.damage_type != Skill.SkillDamageType.phy)
				{
					continue;
				}

				// Magical skill
				if (cast_time.target == CastTimeTargetType.mag &&
				    skill.damage_type != Skill.SkillDamageType.mag)
				{
					continue;
				}

				// Specific skill
				if (cast_time.target == CastTimeTargetType.specific &&
				    System.Array.IndexOf(cast_time.skills, skill.id) < 0)
				{
					continue;
				}

				// Targets other than phy, mag and specific are not filtered, so they apply to
				// every skill.
				rate *= cast_time.pow;
			}

			return rate;
		}

		#region スキルによる能力変動
		/// <summary>
		/// 最大HPを変動する
		/// </summary>
		/// <returns>The max hp by skill.</returns>
		/// <param name="value">Value.</param>
		/// <param name="isNoLimit">If set to <c>true</c> is no limit.</param>
		public bool SetMaxHpBySkill(int value, bool isNoLimit = false)
		{
			// Returns true only when the current HP had to be lowered to the new maximum. With
			// isNoLimit, HP may stay above MaxHp.
			MaxHp = value;
			// MaxHP制限付きの場合、現在のHPを下げる
			if (Hp > MaxHp && !isNoLimit)
			{
				Hp = MaxHp;
				return true;
			}
			return false;
		}

		public bool SetMaxMpBySkill(int value, bool isNoLimit = false)
		{
			// Same rule as SetMaxHpBySkill, applied to MP.
			MaxMp = value;
			// MaxMP制限付きの場合、現在のMPを下げる
			if (Mp > MaxMp && !isNoLimit)
			{
				Mp = MaxMp;
				return true;
			}
			return false;
		}

		/// <summary>
		/// 最大HPをもとに戻す
		/// </summary>
		public void ResetMaxHpBySkill()
		{
			// Nothing happens without a base, or when the base maximum is 0 or below. Otherwise
			// MaxHp is restored and the current HP is clipped to it.
			if (fixedBaseParam == null || fixedBaseParam.MaxHp <= 0)
			{
				return;
			}
			MaxHp = fixedBaseParam.MaxHp;

			if (Hp > MaxHp)
			{
				Hp = MaxHp;
			}
		}

		public void ResetMaxMpBySkill()
		{
			// Same rule as ResetMaxHpBySkill, applied to MP.
			if (fixedBaseParam == null || fixedBaseParam.MaxMp <= 0)
			{
				return;
			}
			MaxMp = fixedBaseParam.MaxMp;

			if (Mp > MaxMp)
			{
				Mp = MaxMp;
			}
		}
		#endregion スキルによる能力変動

		/// <summary>
		/// 自身が所有しているパッシブスキルの反映
		/// 各パッシブスキル毎に設定したIDを基にパッシブスキルの情報や
		/// 伝承やジョブよる効果が反映されているパッシブスキルであるかを
		/// サーバサイドですべて行う（クライアントの値がおかしくても問題なく戦闘ができるため）
		/// </summary>
		public void SetupPassiveSkills()
		{
			// Rebuilds PassiveSkills straight from the serialized ids without the CanPassiveSkill
			// filter, and does not recompute the passive totals. Change-skill effects are appended
			// through SetSkillChangeBoosts.
			PassiveSkills = PassiveSkillIds.ConvertAll(a => MasterCacher<SkillCacher, Skill>.Instance().FindMasterFromID(a));
			SetSkillChangeBoosts(SkillChangePassiveSkillIds.ConvertAll(a => MasterCacher<SkillCacher, Skill>.Instance().FindMasterFromID(a)));
		}


		/// <summary>
		/// Lazy cache for AttackSkill. It is cleared by that property's setter when the id changes.
		/// </summary>
		[JsonIgnore]
		private Skill AttackSkill_;

		[JsonIgnore]
		private List<Skill> SkillList_;

		[JsonIgnore]
		private List<Skill> SpecialSkillList_;

		[JsonIgnore]
		private Skill SubDualAttackSkill_;

		/// <summary>
		/// A value of 0 means no second weapon. It is read by SubDualAttackSkill and, through it,
		/// by HasDualWeapon.
		/// </summary>
		public int SubDualAttackSkillId;

		/// <summary>
		/// A value of 0 means no normal attack. It is also compared with skillId to spot auto
		/// attacks in damage calculation.
		/// </summary>
		public int AttackSkillId;

		/// <summary>
		/// The unchanged base that UpdateParam and the max HP/MP resets restore from. It is null if
		/// the constructor received null.
		/// </summary>
		public BasicParameter fixedBaseParam;

		/// <summary>
		/// UpdateParam does not reset this; InitParam fills it to MaxHp, and the max HP setters and
		/// reset only lower it to the new maximum when needed.
		/// </summary>
		public int Hp;

		public int Mp;

		/// <summary>
		/// 通常攻撃二刀流における攻撃の種類
		/// </summary>
		[JsonIgnore]
		private enum AttackSkillType : int
		{
			/// <summary>
			/// First is 0, which the dual-wield log line relies on to write 1 for the main weapon.
			/// </summary>
			First,
			Second,
			Other,
		}
	}
}
