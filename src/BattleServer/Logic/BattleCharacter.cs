/*
 * Holds one combatant's battle state, built either from player parameters or from monster master
 * data. Every HP, MP, status, hate and skill change goes through its ability collection, the
 * optional logger and the callback delegates set by the owner. Each BattleSkill made in the
 * constructors reports a finished cast to SkillCastCallback, which checks MP and token costs and
 * forwards the result to OnSkillCast. UseSkill starts a skill and stores it as the cast in
 * progress, so damage past its armor, or a status with an action-wait cancel, can interrupt it
 * through SkillCancel. Update is the per-tick driver: it advances the model, tokens, abilities,
 * slip effects, auto attacks, skills, the AI and the plasma pass, in that order. The *Send methods
 * wrap the plain Exec methods and also fire the HP or MP callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Model.Master;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Model;
using BattleServer.Shared.Message;
using BattleServer.Shared.Message.SkillModule;
using BattleServer.Shared.UnityWrap;
using BattleServer.Shared.Util;
using Random = BattleServer.Shared.Util.Random;

namespace BattleServer.Logic
{
	public class BattleCharacter
	{
		/// <summary>
		/// One passive trigger. Its skill is fired straight through OnSkillCast after a probability
		/// roll; boostType picks which Exec*PassiveSkills call fires it, and the first ai entry
		/// supplies wave conditions.
		/// </summary>
		protected class PassiveSkill
		{
			public BattleSkill battleSkill;

			public float Probability;

			public SkillBoostType boostType;

			public SkillAi[] ai;
		}

		public const int GROUP_PLAYER = Const.PlayerGroupID;

		public const int GROUP_ENEMY = Const.MonsterGroupID;

		/// <summary>
		/// Seconds between plasma-pass attempts made by the offline AI in PlasmaPassAi.
		/// </summary>
		private const float plasmaAiInterval = 3f;

		public BattleCharacterModel Model;

		public Action<BattleCharacter, BattleSkill> OnSkillUse;

		/// <summary>
		/// Invoked without a null check by SkillCastCallback, ExecDamage, the Exec*Status methods
		/// and the passive runners, so it must be assigned before any of them runs.
		/// </summary>
		public Action<BattleCharacter, BattleSkill, SkillModuleErrorType> OnSkillCast;

		/// <summary>
		/// Arguments are source, target, signed amount and resulting HP. Damage is passed positive,
		/// while ExecHealSend passes healing negated. It is invoked without a null check.
		/// </summary>
		public Action<BattleCharacter, BattleCharacter, int, int> OnUpdateHp;

		public Action<BattleCharacter, BattleCharacter, int, int> OnUpdateMp;

		public Action<BattleCharacter, StatusType, int, int> OnSendAbility;

		public Action<BattleCharacter, BattleCharacter> OnChangeTarget;

		public Action<BattleCharacter, BattleCharacter> OnPassPlasma;

		/// <summary>
		/// Invoked without a null check by ExecUpdateMaxParamSend, which Revive calls.
		/// </summary>
		public Action<BattleCharacter> OnUpdateMaxParam;

		public Action<BattleCharacter, int> OnDeathSkillToken;

		public bool AutoAttackEnabled;

		public QuestLogManager Logger;

		public bool DevBigDamage;

		/// <summary>
		/// When set, ExecDamage zeroes damage after abilities have modified it, so no HP is lost.
		/// </summary>
		public bool DevNoDamage;

		private float monsterDebugTimer;

		/// <summary>
		/// Cast in progress. It is set only for skills whose cast time is above 0, and cleared when
		/// that skill casts or is cancelled.
		/// </summary>
		private BattleSkill usingSkill;

		/// <summary>
		/// Damage the in-progress cast can still absorb. When it drops to 0 or below, ExecDamage
		/// cancels the cast with ArmorBreak; 0 means the cast has no armor.
		/// </summary>
		private int actionWaitArmor;

		/// <summary>
		/// Hate per opposing character. HateAdd and HateCalc ignore characters of this character's
		/// own group.
		/// </summary>
		private Dictionary<BattleCharacter, float> hateList = new Dictionary<BattleCharacter, float>();

		protected List<PassiveSkill> PassiveSkillList = new List<PassiveSkill>();

		public int PhyDamageMax;

		public int MagDamageMax;

		public int PhyDamageTotal;

		public int MagDamageTotal;

		public int HealMax;

		public int PlasmaPassCount;

		public int PlasmaPassedCount;

		private float plasmaAiTimeCounter;

		public BattleCharacter TargetingCharacter { get; protected set; }

		public List<BattleSkill> SkillList { get; protected set; }

		public BattleSkill AttackSkill { get; protected set; }

		public AbilityCollection AbilityCollection { get; protected set; }

		public BattleAiBase Ai { get; protected set; }

		public Dictionary<int, int> itemResults
		{
			get
			{
				// Empty slots and skills without model data are dropped first, so the lookups
				// below never touch a null.
				List<BattleSkill> validSkills = SkillList.FindAll((BattleSkill skill) => skill != null && skill.Model != null && skill.Model.Data != null);
				List<BattleSkill> usedItemSkills = validSkills.FindAll((BattleSkill skill) => skill.Model.Data.isItem && skill.Model.UseCount > 0);
				// Maps each used item skill back to its item through master data, keyed by item
				// id. ToDictionary needs every used item skill to resolve to a distinct item id.
				Dictionary<int, int> dictionary = usedItemSkills.ToDictionary((BattleSkill skill) => MasterCacher<ItemCacher, Item>.Instance().FindFromSkillID(skill.Model.Data.id).id, (BattleSkill skill) => skill.Model.UseCount);
				if (Model.Param.ReviveSkillUseCount > 0)
				{
					// Indexer assignment adds the revive count, or replaces the count already
					// stored under the configured revive item id.
					dictionary[SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.reviveItemID] = Model.Param.ReviveSkillUseCount;
				}
				return dictionary;
			}
		}

		/// <summary>
		/// Slots are numbered by position across SkillList followed by SpecialSkillList. Null
		/// entries keep a null placeholder in both lists, so list index and slotID stay equal. For
		/// example, 3 skills plus 2 special skills give slots 0–4, and the attack skill is then
		/// appended at index 5 with slotID -1.
		/// </summary>
		public BattleCharacter(PlayerParameter playerParam, int group, int standPos)
		{
			Model = new BattleCharacterModel(playerParam, group, standPos);
			Model.AbilityList = new Abilities();
			// AbilityCollection must exist before UpdateParam, which passes it to the model.
			AbilityCollection = new AbilityCollection(Model.AbilityList);
			AutoAttackEnabled = true;
			UpdateParam();
			int slotID = 0;
			SkillList = new List<BattleSkill>();
			List<Skill> list = new List<Skill>(playerParam.SkillList);
			list.AddRange(playerParam.SpecialSkillList);
			foreach (Skill item in list)
			{
				if (item != null)
				{
					int quantity = 0;
					// Only item skills carry a quantity; every other skill gets 0.
					if (item.isItem)
					{
						Item item_master = MasterCacher<ItemCacher, Item>.Instance().FindFromSkillID(item.id);
						// Array.Find returns null when the player holds none of the item, in which
						// case the count is 0.
						App.Model.Item held_item = Array.Find(playerParam.items, (App.Model.Item a) => a.id == item_master.id);
						quantity = (held_item != null) ? held_item.quantity : 0;
					}
					BattleSkill battleSkill = new BattleSkill(item, slotID, quantity);
					battleSkill.Model.PassiveCastTimeSavingRate = playerParam.CalcPassiveCastTimeSavingRate(item);
					// Links the skill's cast completion back to this character, so
					// SkillCastCallback can clear the in-progress state and run the cost checks.
					battleSkill.OnCast += delegate(BattleSkill sk)
					{
						SkillCastCallback(sk);
					};
					SkillList.Add(battleSkill);
					Model.SkillList.Add(battleSkill.Model);
				}
				else
				{
					SkillList.Add(null);
					Model.SkillList.Add(null);
				}
				slotID++;
			}
			// Each id in a passive's skill_ids becomes its own entry. All entries share that
			// passive's probability, boost type and ai. Ids missing from master data are skipped.
			PassiveSkillList = new List<PassiveSkill>();
			foreach (Skill passiveSkill in playerParam.PassiveSkills)
			{
				if (passiveSkill.passive_content == null || passiveSkill.passive_content.skill == null || passiveSkill.passive_content.skill.skill_ids == null)
				{
					continue;
				}
				int[] skill_ids = passiveSkill.passive_content.skill.skill_ids;
				foreach (int skill_id in skill_ids)
				{
					Skill skill = MasterCacher<SkillCacher, Skill>.Instance().FindMasterFromID(skill_id);
					if (skill != null)
					{
						PassiveSkill passive = new PassiveSkill();
						passive.Probability = passiveSkill.passive_content.skill.probability;
						passive.boostType = passiveSkill.passive_content.skill.type;
						passive.ai = passiveSkill.ai;
						// Passive skills get slot -1 and are kept out of SkillList, so Update
						// never ticks them and UseSkill by id cannot find them.
						passive.battleSkill = new BattleSkill(skill, -1, 0);
						passive.battleSkill.OnCast += delegate(BattleSkill sk)
						{
							SkillCastCallback(sk);
						};
						PassiveSkillList.Add(passive);
					}
				}
			}
			// When the attack skill is missing, the error is logged and AttackSkill stays null, so
			// UseSkill(AttackSkill, …) returns false.
			if (playerParam.AttackSkill != null)
			{
				AttackSkill = new BattleSkill(playerParam.AttackSkill, -1, 0);
				AttackSkill.OnCast += delegate(BattleSkill sk)
				{
					SkillCastCallback(sk);
				};
				SkillList.Add(AttackSkill);
				Model.SkillList.Add(AttackSkill.Model);
			}
			else
			{
				DebugWrap.LogError("AttackSkill is null : UserID => " + Model.Param.UserID);
			}
		}

		/// <summary>
		/// HP and MP start full. Auto attack is enabled only when the monster is put in the player
		/// group. The slot is the index in monster.skill_ids, so ids missing from master data leave
		/// gaps: ids [10, missing, 12] give slots 0 and 2. The first resolved skill also serves as
		/// AttackSkill.
		/// </summary>
		public BattleCharacter(Monster monster, int group, int standPos, int userID, RarityType dropRarity)
		{
			Model = new BattleCharacterModel(monster, group, standPos, userID, dropRarity);
			Model.AbilityList = new Abilities();
			AbilityCollection = new AbilityCollection(Model.AbilityList);
			AutoAttackEnabled = (group == GROUP_PLAYER);
			UpdateParam();
			Model.Param.Hp = Model.Param.MaxHp;
			Model.Param.Mp = Model.Param.MaxMp;
			SkillList = new List<BattleSkill>();
			for (int i = 0; i < monster.skill_ids.Length; i++)
			{
				Skill skill = MasterCacher<SkillCacher, Skill>.Instance().FindMasterFromID(monster.skill_ids[i]);
				if (skill != null)
				{
					BattleSkill battleSkill = new BattleSkill(skill, i, 0);
					battleSkill.OnCast += delegate(BattleSkill sk)
					{
						SkillCastCallback(sk);
					};
					SkillList.Add(battleSkill);
					Model.SkillList.Add(battleSkill.Model);
					if (AttackSkill == null)
					{
						AttackSkill = battleSkill;
					}
				}
			}
		}

		public void SkillCastCallback(BattleSkill skill)
		{
			// Clears the in-progress state only when the finished skill is the one being tracked,
			// so casts of other skills leave the armor untouched.
			if (usingSkill == skill)
			{
				usingSkill = null;
				actionWaitArmor = 0;
			}
			if (Logger != null)
			{
				Logger.AddSkillCast(this, skill);
			}
			// The ability result is overridden by later checks, and the last one wins. If MP and
			// tokens are both short, SkillTokenLack is reported. Costs are only checked here;
			// PaySkillMp and PaySkillToken do the paying.
			SkillModuleErrorType skillModuleErrorType = AbilityCollection.OnSkillCast(this, skill);
			if (Model.Param.Mp < skill.Model.Data.mp)
			{
				skillModuleErrorType = SkillModuleErrorType.MpLack;
			}
			if (Model.SkillTokens.Count < skill.Model.Data.skill_token_cost)
			{
				skillModuleErrorType = SkillModuleErrorType.SkillTokenLack;
			}
			// For target types 5 and 9 with no target yet, the AI picks one at cast time, if an AI
			// is set.
			if (skill.TargetCharacter == null && Ai != null && (skill.Model.Data.target_type == 5 || skill.Model.Data.target_type == 9))
			{
				skill.TargetCharacter = Ai.SelectTarget(skill, TargetType.ONE_PLAYER_OR_SELF, SkillAi.AiType.AutoTarget);
			}
			OnSkillCast(this, skill, skillModuleErrorType);
			// Abilities see the skill end only after listeners have received the cast result.
			AbilityCollection.OnSkillEnd(this, skill);
		}

		public void PaySkillMp(BattleSkill skill, SkillModuleMessage smm)
		{
			int mpCost = skill.Model.Data.mp;
			// Abilities may change the cost. The log entry is written only for a positive cost,
			// and the subtraction is not clamped at 0.
			mpCost = AbilityCollection.OnPaySkillMp(mpCost, Model, skill.Model);
			if (Logger != null && mpCost > 0)
			{
				Logger.AddMpChange(this, Model.Param.Mp, Model.Param.Mp - mpCost);
			}
			Model.Param.Mp -= mpCost;
		}

		public void PaySkillToken(BattleSkill skill, SkillModuleMessage smm)
		{
			// Pays one token per step, always the one with the least time left, and stops early
			// when tokens run out. A cost of 3 with 2 tokens held removes 2. An index is recorded
			// only when the removal returned a token.
			for (int tokensToPay = skill.Model.Data.skill_token_cost; tokensToPay > 0 && Model.SkillTokens.Count > 0; tokensToPay--)
			{
				int leastTimeLimitTokenIndex = Model.SkillTokens.GetLeastTimeLimitTokenIndex();
				if (Model.SkillTokens.Remove(leastTimeLimitTokenIndex) != null)
				{
					smm.ConsumeSkillTokenIndexes.Add(leastTimeLimitTokenIndex);
				}
			}
		}

		public void SetAI(List<BattleCharacter> allCharacters, AiType aiType = AiType.Default)
		{
			Ai = BattleAiBase.Create(this, allCharacters, aiType);
		}

		public void ExecUpdateMaxParamSend()
		{
			OnUpdateMaxParam(this);
		}

		/// <summary>
		/// Critical is always false here. OnUpdateHp fires even when the damage comes out as 0.
		/// </summary>
		public int ExecDamageSend(BattleCharacter sourceCharacter, int value)
		{
			if (Model.IsDead())
			{
				return 0;
			}
			bool isCritical = false;
			int damage = ExecDamage(value, ref isCritical);
			OnUpdateHp(sourceCharacter, this, damage, Model.Param.Hp);
			return damage;
		}

		/// <summary>
		/// Overload for callers that do not need to know whether guts saved the character.
		/// </summary>
		public int ExecDamage(int value, bool isCritical = false, float criticalProbability = 0f)
		{
			bool isGuts = false;
			return ExecDamage(value, ref isGuts, isCritical, criticalProbability);
		}

		/// <summary>
		/// Abilities modify the damage first, then HP is reduced but kept at 0 or above. The return
		/// value is the modified damage, not the HP actually lost: HP 30 hit for 50 returns 50.
		/// </summary>
		public int ExecDamage(int value, ref bool isGuts, bool isCritical = false, float criticalProbability = 0f)
		{
			if (Model.IsDead())
			{
				return 0;
			}
			value = AbilityCollection.OnDamage(value, this, null);
			if (DevNoDamage)
			{
				value = 0;
			}
			int hp = Model.Param.Hp;
			Model.Param.Hp = Math.Max(Model.Param.Hp - value, 0);
			// Guts: when HP reaches 0 and a random roll falls within PassiveGuts, HP is set to 1
			// and isGuts reports it.
			if (Model.Param.Hp <= 0 && Model.Param.PassiveGuts > 0.0 && Random.Value <= (double)Model.Param.PassiveGuts)
			{
				isGuts = true;
				Model.Param.Hp = 1;
			}
			if (Model.Param.Hp <= 0)
			{
				ForceDead();
			}
			else
			{
				// On survival, armor shrinks by the damage. Armor 100 hit for 60 and then 50 goes
				// to 40 and then to -10, which cancels the cast.
				AbilityCollection.OnDamageEnd(value, this, null);
				if (actionWaitArmor > 0)
				{
					actionWaitArmor -= value;
					if (actionWaitArmor <= 0)
					{
						BattleSkill battleSkill = SkillCancel();
						if (battleSkill != null)
						{
							OnSkillCast(this, battleSkill, SkillModuleErrorType.ArmorBreak);
						}
					}
				}
			}
			if (Logger != null)
			{
				Logger.AddHpChange(this, hp, Model.Param.Hp, isCritical, criticalProbability);
			}
			return value;
		}

		/// <summary>
		/// OnUpdateMp fires even when no MP was lost.
		/// </summary>
		public int ExecDamageMpSend(BattleCharacter sourceCharacter, int value)
		{
			if (Model.IsDead())
			{
				return 0;
			}
			int damage = ExecDamageMP(value);
			OnUpdateMp(sourceCharacter, this, damage, Model.Param.Mp);
			return damage;
		}

		/// <summary>
		/// Takes no ability modifiers and has no death check. It returns the MP actually lost: MP
		/// 20 hit for 50 returns 20.
		/// </summary>
		public int ExecDamageMP(int value)
		{
			int mp = Model.Param.Mp;
			Model.Param.Mp = Math.Max(Model.Param.Mp - value, 0);
			if (Logger != null)
			{
				Logger.AddMpChange(this, mp, Model.Param.Mp);
			}
			return mp - Model.Param.Mp;
		}

		/// <summary>
		/// The callback fires only when something was healed, with the amount negated so that
		/// negative means healing.
		/// </summary>
		public int ExecHealSend(BattleCharacter sourceCharacter, int value)
		{
			if (Model.IsDead())
			{
				return 0;
			}
			int healed = ExecHeal(value);
			if (healed > 0)
			{
				OnUpdateHp(sourceCharacter, this, -healed, Model.Param.Hp);
			}
			return healed;
		}

		/// <summary>
		/// Abilities modify the amount, and HP is capped at MaxHp. It returns the actual gain: HP
		/// 90/100 healed by 30 returns 10.
		/// </summary>
		public int ExecHeal(int value, bool isCritical = false, float criticalProbability = 0f)
		{
			if (Model.IsDead())
			{
				return 0;
			}
			value = AbilityCollection.OnHeal(value, this);
			int hp = Model.Param.Hp;
			Model.Param.Hp = Math.Min(Model.Param.Hp + value, Model.Param.MaxHp);
			if (Logger != null)
			{
				Logger.AddHpChange(this, hp, Model.Param.Hp, isCritical, criticalProbability);
			}
			return Model.Param.Hp - hp;
		}

		public int ExecHealMpSend(BattleCharacter sourceCharacter, int value)
		{
			if (Model.IsDead())
			{
				return 0;
			}
			int healed = ExecHealMP(value);
			if (healed > 0)
			{
				OnUpdateMp(sourceCharacter, this, -healed, Model.Param.Mp);
			}
			return healed;
		}

		/// <summary>
		/// Takes no ability modifiers. MP is capped at MaxMp, and the actual gain is returned.
		/// </summary>
		public int ExecHealMP(int value)
		{
			if (Model.IsDead())
			{
				return 0;
			}
			int mp = Model.Param.Mp;
			Model.Param.Mp = Math.Min(Model.Param.Mp + value, Model.Param.MaxMp);
			if (Logger != null)
			{
				Logger.AddMpChange(this, mp, Model.Param.Mp);
			}
			return Model.Param.Mp - mp;
		}

		/// <summary>
		/// A value of 0 is raised to 1. When the ability is added, it starts and may cancel the
		/// cast in progress, with the ability's own error type as the reason. A null ability is
		/// logged with value 0.
		/// </summary>
		public Ability ExecStatus(StatusType statusType, BattleCharacterModel sourceCharacter, BattleSkill skill = null, int value = 1, bool isFixedValue = false)
		{
			if (value == 0)
			{
				value = 1;
			}
			Ability ability;
			if (!isFixedValue)
			{
				ability = AbilityCollection.AddAbility(statusType, sourceCharacter, value);
			}
			else
			{
				ability = AbilityCollection.AddFixedValueAbility(statusType, sourceCharacter, value);
			}
			if (ability != null)
			{
				ability.OnStart(this, skill);
				if (ability.IsActionWaitCancel != 0)
				{
					BattleSkill battleSkill = SkillCancel();
					if (battleSkill != null)
					{
						OnSkillCast(this, battleSkill, ability.IsActionWaitCancel);
					}
				}
				if (Logger != null)
				{
					Logger.AddStatusChange(this, ability.GroupId, ability.Value);
				}
				// Adding Stone removes the Petrification group with id 4 and notifies listeners.
				if (ability.Status == StatusType.Stone)
				{
					RemoveStatusSend(StatusType.Petrification, 4);
				}
			}
			else
			{
				if (Logger != null)
				{
					Logger.AddStatusChange(this, (int)statusType, 0);
				}
			}
			// Cast times are recalculated whether or not the ability was added.
			Model.CalculateStatusCastTime();
			return ability;
		}

		/// <summary>
		/// Same pipeline as ExecStatus for skill-release abilities, keyed by the skill's id.
		/// statusType is only used to log a failed add.
		/// </summary>
		public Ability ExecSkillReleaseStatus(StatusType statusType, BattleCharacterModel sourceCharacter, BattleSkill skill, SkillModule.SkillReleaseModule module)
		{
			Ability ability = AbilityCollection.AddSkillReleaseAbility(sourceCharacter, module, skill.Model.Data.id);
			if (ability != null)
			{
				ability.OnStart(this, skill);
				if (ability.IsActionWaitCancel != 0)
				{
					BattleSkill battleSkill = SkillCancel();
					if (battleSkill != null)
					{
						OnSkillCast(this, battleSkill, ability.IsActionWaitCancel);
					}
				}
				if (Logger != null)
				{
					Logger.AddStatusChange(this, ability.GroupId, ability.Value);
				}
				if (ability.Status == StatusType.Stone)
				{
					RemoveStatusSend(StatusType.Petrification, 4);
				}
			}
			else
			{
				if (Logger != null)
				{
					Logger.AddStatusChange(this, (int)statusType, 0);
				}
			}
			Model.CalculateStatusCastTime();
			return ability;
		}

		/// <summary>
		/// Same pipeline for custom abilities, without the Stone follow-up. A failed add is logged
		/// only when customAbility is non-null.
		/// </summary>
		public Ability ExecCustomStatus(CustomAbility customAbility, BattleCharacterModel sourceCharacter, BattleSkill skill, int value)
		{
			Ability ability = AbilityCollection.AddCustomAbility(customAbility, sourceCharacter, value);
			if (ability != null)
			{
				ability.OnStart(this, skill);
				if (ability.IsActionWaitCancel != 0)
				{
					BattleSkill battleSkill = SkillCancel();
					if (battleSkill != null)
					{
						OnSkillCast(this, battleSkill, ability.IsActionWaitCancel);
					}
				}
				if (Logger != null)
				{
					Logger.AddStatusChange(this, ability.GroupId, ability.Value);
				}
			}
			else
			{
				if (Logger != null && customAbility != null)
				{
					Logger.AddStatusChange(this, customAbility.GroupId, 0);
				}
			}
			Model.CalculateStatusCastTime();
			return ability;
		}

		/// <summary>
		/// Fires only passives whose boost type is the zero value. Firing goes straight to
		/// OnSkillCast, skipping UseSkill, the cost checks and SkillCastCallback.
		/// </summary>
		public void ExecWaveStartPassiveSkills(int wave)
		{
			if (!Model.IsDead())
			{
				foreach (PassiveSkill passiveSkill in PassiveSkillList)
				{
					if (passiveSkill.boostType != 0 || passiveSkill.Probability < Random.Value)
					{
						continue;
					}
					if (passiveSkill.ai != null && 0 < passiveSkill.ai.Length)
					{
						SkillAi skillAi = passiveSkill.ai[0];
						if (wave < skillAi.TurnCondition.StartTurn)
						{
							continue;
						}
						// Wave rule: with StartTurn 2 and Interval 3, the skill fires on waves 2,
						// 5, 8 and so on, and skips 1, 3 and 4. When Interval is 0 or below, it
						// fires only on the StartTurn wave.
						if (wave > skillAi.TurnCondition.StartTurn && (skillAi.TurnCondition.Interval <= 0 || (wave - skillAi.TurnCondition.StartTurn) % skillAi.TurnCondition.Interval != 0))
						{
							continue;
						}
					}
					OnSkillCast(this, passiveSkill.battleSkill, SkillModuleErrorType.Success);
				}
			}
		}

		/// <summary>
		/// Fires every passive of the given boost type that wins its probability roll. No wave
		/// conditions are checked here.
		/// </summary>
		public void ExecPassiveSkills(SkillBoostType type)
		{
			if (!Model.IsDead())
			{
				foreach (PassiveSkill passiveSkill in PassiveSkillList)
				{
					if (passiveSkill.boostType != type || passiveSkill.Probability < Random.Value)
					{
						continue;
					}
					OnSkillCast(this, passiveSkill.battleSkill, SkillModuleErrorType.Success);
				}
			}
		}

		public void RemoveStatus(Ability removeAbility)
		{
			// Stage abilities are never removed by this method.
			if (!removeAbility.IsStage)
			{
				removeAbility.OnRemove(this);
				AbilityCollection.RemoveGroup(removeAbility.GroupId, removeAbility.Status);
				Model.CalculateStatusCastTime();
				if (Logger != null)
				{
					Logger.AddStatusChange(this, removeAbility.GroupId, 0);
				}
			}
		}

		public bool RemoveStatus(StatusType type)
		{
			// Takes the ability out by status type, then runs the full group removal, callback and
			// log.
			Ability ability = AbilityCollection.RemoveAbility(type);
			if (ability != null)
			{
				RemoveStatus(ability);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true only when the group was found and a listener was notified. Without a
		/// listener, the removal still happens but false is returned.
		/// </summary>
		public bool RemoveStatusSend(StatusType type, int groupId)
		{
			Ability ability = AbilityCollection.RemoveGroup(groupId, type);
			if (ability != null)
			{
				RemoveStatus(ability);
				if (OnSendAbility != null)
				{
					OnSendAbility(this, type, groupId, 0);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Guarded by the Death status, so repeated calls do nothing. Abilities are cleared before
		/// Death is added, so Death is the only status left. Plasma and skill tokens are dropped
		/// too.
		/// </summary>
		public void ForceDead()
		{
			if (AbilityCollection.GetAbility(StatusType.Death) == null)
			{
				Model.Param.Hp = 0;
				Model.AutoAttackCounter = 0f;
				Model.AbilitySlipCounter = 0f;
				foreach (BattleSkill skill in SkillList)
				{
					if (skill != null)
					{
						skill.Cancel();
					}
				}
				AbilityCollection.Clear();
				AbilityCollection.AddAbility(StatusType.Death, null, 1);
				Model.PlasmaList.Clear();
				Model.SkillTokens.RemoveAll();
			}
		}

		/// <summary>
		/// Only dead characters revive. HP is capped at MaxHp, so 500 requested with a MaxHp of 300
		/// returns 300. Clearing abilities removes Death; MP is left unchanged.
		/// </summary>
		public int Revive(int hp)
		{
			if (!Model.IsDead())
			{
				return 0;
			}
			Model.Param.Hp = Math.Min(hp, Model.Param.MaxHp);
			AbilityCollection.Clear();
			Model.AutoAttackCounter = 0f;
			foreach (BattleSkill skill in SkillList)
			{
				if (skill != null)
				{
					skill.Cancel(true);
				}
			}
			ExecUpdateMaxParamSend();
			return Model.Param.Hp;
		}

		/// <summary>
		/// Removes Death and bad statuses, then refills HP and MP before UpdateParam. The refill
		/// therefore uses the maximum values from before the level-up is recalculated.
		/// </summary>
		public void LevelUp()
		{
			AbilityCollection.RemoveAbility(StatusType.Death);
			AbilityCollection.RemoveAllBad();
			Model.Param.Hp = Model.Param.MaxHp;
			Model.Param.Mp = Model.Param.MaxMp;
			foreach (BattleSkill skill in SkillList)
			{
				if (skill != null)
				{
					skill.Cancel(true);
				}
			}
			UpdateParam();
		}

		/// <summary>
		/// Ignores allies. An existing entry becomes max(old + value, target's BaseHate): old 10,
		/// value -20, base 5 gives 5. A new entry stores value as given, with no floor and no log
		/// entry.
		/// </summary>
		public void HateAdd(BattleCharacter target, float value)
		{
			if (target.Model.GroupID == Model.GroupID)
			{
				return;
			}
			foreach (KeyValuePair<BattleCharacter, float> hate in hateList)
			{
				if (hate.Key == target)
				{
					float oldHate = hateList[hate.Key];
					float newHate = Math.Max(hate.Value + value, hate.Key.Model.Param.BaseHate);
					hateList[hate.Key] = newHate;
					if (Logger != null)
					{
						Logger.AddHateChange(this, target, oldHate, newHate);
					}
					return;
				}
			}
			hateList.Add(target, value);
		}

		/// <summary>
		/// Changes existing entries only, with no floor: old 40, mul 0.5, add 10 gives 30.
		/// </summary>
		public void HateCalc(BattleCharacter target, float add, float mul)
		{
			if (target.Model.GroupID != Model.GroupID && hateList.ContainsKey(target))
			{
				float oldHate = hateList[target];
				float newHate = oldHate * mul + add;
				hateList[target] = newHate;
				if (Logger != null)
				{
					Logger.AddHateChange(this, target, oldHate, newHate);
				}
			}
		}

		public void HateClear()
		{
			hateList.Clear();
		}

		/// <summary>
		/// Weighted random pick among enemies, with dead ones included only when requested. It sums
		/// their hate, rolls within the sum, and subtracts entry by entry until the roll drops to 0
		/// or below. For A=30 and B=70 with a roll of 50, A leaves 20 and B takes it below 0, so B
		/// is picked. It returns null when no entry qualifies.
		/// </summary>
		public BattleCharacter GetHateTarget(bool isDeadInclude)
		{
			float totalHate = 0f;
			foreach (KeyValuePair<BattleCharacter, float> hate in hateList)
			{
				if (Model.IsEnemy(hate.Key.Model) && (isDeadInclude || !hate.Key.Model.IsDead()))
				{
					totalHate += hate.Value;
				}
			}
			float roll = Random.Range(0f, totalHate);
			foreach (KeyValuePair<BattleCharacter, float> hate in hateList)
			{
				if (Model.IsEnemy(hate.Key.Model) && (isDeadInclude || !hate.Key.Model.IsDead()))
				{
					roll -= hate.Value;
					if (roll <= 0f)
					{
						return hate.Key;
					}
				}
			}
			return null;
		}

		public float GetHate(BattleCharacter chara)
		{
			if (!hateList.ContainsKey(chara))
			{
				return 0f;
			}
			return hateList[chara];
		}

		/// <summary>
		/// Checks run in order: alive, non-null, free (attack skill exempt), abilities allow skill
		/// use, then the attack interval. Attack skills reset the auto-attack counter before
		/// Trigger, so a failed trigger still costs the wait. Under Confusion the attack target is
		/// a random character from the AI, which therefore must be set.
		/// </summary>
		public bool UseSkill(BattleSkill skill, bool isAutoAttack, BattleCharacter target = null)
		{
			if (Model.IsDead())
			{
				return false;
			}
			if (skill == null)
			{
				return false;
			}
			if (skill != AttackSkill && !Model.IsFree())
			{
				return false;
			}
			bool isAttackSkill = skill == AttackSkill;
			if (!AbilityCollection.CanUseSkill())
			{
				return false;
			}
			if (!AbilityCollection.OnSkillUse(Model, skill.Model))
			{
				return false;
			}
			if (isAttackSkill)
			{
				if (Model.AutoAttackCounter < Model.AutoAttackInterval)
				{
					return false;
				}
				if (AbilityCollection.GetAbility(StatusType.Confusion) != null)
				{
					target = Ai.GetRandomTargetEnemy(this, TargetType.ALL_CHARACTER);
				}
				Model.AutoAttackCounter = 0f;
			}
			// Self skills always target the caster. One-enemy skills fall back to the current
			// target only if it is an enemy. Types not listed fall back to the current target, and
			// ONE_PLAYER_OR_SELF keeps the given target.
			switch ((TargetType)skill.Model.Data.target_type)
			{
			case TargetType.ONE_SELF:
				target = this;
				break;
			case TargetType.ONE_PLAYER_OR_SELF:
				break;
			case TargetType.ONE_ENEMY:
				if (target == null && TargetingCharacter != null && Model.IsEnemy(TargetingCharacter.Model))
				{
					target = TargetingCharacter;
				}
				break;
			default:
				if (target == null)
				{
					target = TargetingCharacter;
				}
				break;
			}
			// On success, non-attack skills use up one command stock. A skill with a cast time
			// becomes the cast in progress and takes its armor from the skill data.
			if (Model.IsFreeSkill(skill.Model) && skill.Trigger(target, isAttackSkill, isAutoAttack))
			{
				if (!isAttackSkill)
				{
					Model.CommandStock--;
				}
				if (skill.Model.CastTime > 0f)
				{
					usingSkill = skill;
					actionWaitArmor = skill.Model.Data.wait.armor;
				}
				if (OnSkillUse != null)
				{
					OnSkillUse(this, skill);
				}
				return true;
			}
			return false;
		}

		public bool UseSkill(int skillID, bool isAutoAttack = false, BattleCharacter target = null)
		{
			// First skill with a matching id in SkillList, which for players includes the appended
			// attack skill.
			BattleSkill battleSkill = SkillList.Find((BattleSkill s) => s != null && s.Model.Data.id == skillID);
			if (battleSkill == null)
			{
				return false;
			}
			return UseSkill(battleSkill, isAutoAttack, target);
		}

		/// <summary>
		/// Returns the cancelled skill so callers can report why it was cancelled. Returns null
		/// when nothing is casting.
		/// </summary>
		public BattleSkill SkillCancel(bool resetCoolTime = false)
		{
			if (usingSkill == null)
			{
				return null;
			}
			BattleSkill result = usingSkill;
			usingSkill.Cancel(resetCoolTime);
			usingSkill = null;
			actionWaitArmor = 0;
			return result;
		}

		public void SetTargetingCharacter(BattleCharacter target)
		{
			TargetingCharacter = target;
			// An in-progress skill with target type 4 follows the new target when that target is
			// an enemy. target must be non-null then, because its Model is read.
			if (usingSkill != null && usingSkill.Model.Data.target_type == 4 && Model.IsEnemy(TargetingCharacter.Model))
			{
				usingSkill.TargetCharacter = TargetingCharacter;
			}
			if (OnChangeTarget != null)
			{
				OnChangeTarget(this, target);
			}
		}

		/// <summary>
		/// Changes the target without retargeting the cast in progress and without notifying
		/// listeners.
		/// </summary>
		public void SetTargetingCharacterNoSend(BattleCharacter target)
		{
			TargetingCharacter = target;
		}

		public void UpdateParam()
		{
			Model.UpdateParam(AbilityCollection);
		}

		public void Update(float deltaTime, bool isBattled)
		{
			Model.Update(deltaTime);
			Model.SkillTokens.Update(deltaTime, null);
			// Expired skill tokens are reported to listeners by their index.
			Model.SkillTokens.CleanDeadSkillToken(delegate(int index, SkillTokenParam skillToken)
			{
				if (OnDeathSkillToken != null)
				{
					OnDeathSkillToken(this, index);
				}
			});
			// For each ending ability, listeners are told it ended. OnTimeLimit runs only when its
			// timer has run out, and cast times are recalculated.
			AbilityCollection.Update(deltaTime, delegate(Ability end_ability)
			{
				if (OnSendAbility != null)
				{
					OnSendAbility(this, end_ability.Status, end_ability.GroupId, 0);
				}
				if (end_ability.Timer <= 0f)
				{
					end_ability.OnTimeLimit(this);
				}
				Model.CalculateStatusCastTime();
			});
			UpdateParam();
			// Unless the lock flag is set, HP and MP are pulled down to maximums that UpdateParam
			// may have just lowered.
			if (!Model.Param.isLockMaxParamRounding)
			{
				if (Model.Param.Hp > Model.Param.MaxHp)
				{
					Model.Param.Hp = Model.Param.MaxHp;
				}
				if (Model.Param.Mp > Model.Param.MaxMp)
				{
					Model.Param.Mp = Model.Param.MaxMp;
				}
			}
			if (Model.IsDead())
			{
				return;
			}
			if (isBattled)
			{
				// Slip effects tick once per auto-attack interval. If they kill the character, the
				// method returns before the counter resets.
				Model.AbilitySlipCounter += deltaTime;
				if (Model.AbilitySlipCounter >= Model.AutoAttackInterval)
				{
					AbilityCollection.OnAutoAttackInterval(this);
					if (Model.IsDead())
					{
						return;
					}
					Model.AbilitySlipCounter = 0f;
				}
				if (!AbilityCollection.IsStopAutoAttackCounter())
				{
					Model.AutoAttackCounter += deltaTime;
					// Only player-group characters with auto attack enabled attack on their own.
					// Offline characters with an AI let the AI pick the target; others use their
					// current target. The counter is reset even when UseSkill fails.
					if (Model.AutoAttackCounter >= Model.AutoAttackInterval && AutoAttackEnabled && Model.GroupID == GROUP_PLAYER)
					{
						BattleCharacter target = TargetingCharacter;
						if (Ai != null && !Model.Param.IsOnline)
						{
							target = Ai.SelectTarget(AttackSkill, (TargetType)AttackSkill.Model.Data.target_type, SkillAi.AiType.SkillUse);
						}
						UseSkill(AttackSkill, true, target);
						Model.AutoAttackCounter = 0f;
					}
				}
			}
			foreach (BattleSkill skill in SkillList)
			{
				if (skill != null)
				{
					skill.Update(deltaTime);
				}
			}
			if (Ai != null && isBattled)
			{
				Ai.Run(deltaTime);
			}
			// Runs even outside battle, because the plasma counter depends only on the plasma
			// state.
			PlasmaPassAi(deltaTime);
		}

		public void ResetTimeCounter(float maxSpeed)
		{
			Model.AutoAttackCounter = CalcInitialAutoAttackCounter(maxSpeed);
			Model.AbilitySlipCounter = 0f;
			if (Ai != null)
			{
				Ai.ResetTimeCounter();
			}
		}

		/// <summary>
		/// Speed is sampled between 70% and 130% of the character's own, then mapped to between 25%
		/// and 80% of the interval scaled by speed/maxSpeed. For interval 2, a sample of 100 and
		/// maxSpeed 200: 2 × (0.25 + 0.55 × 0.5) = 1.05. Faster characters start closer to their
		/// first attack.
		/// </summary>
		public float CalcInitialAutoAttackCounter(float maxSpeed)
		{
			float minSpeedRate = 0.7f;
			float maxSpeedRate = 1.3f;
			float maxFactor = 0.8f;
			float minFactor = 0.25f;
			float speed = Random.Range((float)Model.Param.Speed * minSpeedRate, (float)Model.Param.Speed * maxSpeedRate);
			return Model.AutoAttackInterval * (minFactor + (maxFactor - minFactor) * speed / maxSpeed);
		}

		private void PlasmaPassAi(float deltaTime)
		{
			// Only offline characters with an AI and a plasma whose TimeLimit is at least its
			// LifeTime try to pass it. The counter keeps its value while these conditions do not
			// hold.
			if (!Model.Param.IsOnline && Ai != null && Model.MyPlasma != null && Model.MyPlasma.TimeLimit >= Model.MyPlasma.LifeTime)
			{
				plasmaAiTimeCounter += deltaTime;
				if (!(plasmaAiTimeCounter < plasmaAiInterval))
				{
					plasmaAiTimeCounter = 0f;
					// The model picks the target from all models, and the result is mapped back to
					// its BattleCharacter for the callback.
					BattleCharacterModel plasmaPassTarget = Model.GetPlasmaPassTarget(Ai.allCharacters.ConvertAll((BattleCharacter a) => a.Model));
					if (plasmaPassTarget != null && OnPassPlasma != null)
					{
						BattleCharacter passTarget = Ai.allCharacters.Find((BattleCharacter a) => a.Model == plasmaPassTarget);
						OnPassPlasma(this, passTarget);
					}
				}
			}
		}

		public int GetMonsterLevelId()
		{
			// Non-enemy groups return 0. Enemy parameters are cast to MonsterParameter, which
			// throws if they are another type.
			if (Model.GroupID != GROUP_ENEMY)
			{
				return 0;
			}
			MonsterParameter monsterParameter = (MonsterParameter)Model.Param;
			return monsterParameter.monster_level_id;
		}

		/// <summary>
		/// Starts from the release ability held for skillId and checks each trigger skill in master
		/// data. A trigger skill is used only if one of its release modules targets skillId. Then
		/// every release status it targets, keyed by target skill id, and every custom buff it
		/// grants with a positive group id are removed, and listeners are notified.
		/// </summary>
		public void RemoveAllSkillReleaseAbilities(int skillId)
		{
			SkillReleaseAbility skillReleaseAbility = AbilityCollection.GetSkillReleaseAbility(skillId);
			if (skillReleaseAbility == null)
			{
				return;
			}
			int[] triggerSkillIds = skillReleaseAbility.GetTriggerSkillIds();
			foreach (int sid in triggerSkillIds)
			{
				Skill skill = MasterCacher<SkillCacher, Skill>.Instance().Where((Skill s) => s.id == sid && s.module != null).FirstOrDefault();
				if (skill == null)
				{
					continue;
				}
				IEnumerable<SkillModule.SkillReleaseModule> releaseModules = from s in skill.module.Where((SkillModule s) => s.SkillRelease != null)
					select s.SkillRelease;
				if (!releaseModules.Any((SkillModule.SkillReleaseModule sr) => sr.targetSkillId == skillId))
				{
					continue;
				}
				foreach (SkillModule.SkillReleaseModule releaseModule in releaseModules)
				{
					RemoveStatusSend(StatusType.SkillRelease, releaseModule.targetSkillId);
				}
				IEnumerable<CustomAbility> customBuffs = from s in skill.module.Where((SkillModule s) => s.CustomBuff != null)
					select s.CustomBuff;
				foreach (CustomAbility customBuff in customBuffs)
				{
					if (customBuff.GroupId > 0)
					{
						RemoveStatusSend(StatusType.Custom, customBuff.GroupId);
					}
				}
			}
		}
	}
}
