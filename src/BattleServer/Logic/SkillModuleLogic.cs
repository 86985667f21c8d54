/*
 * Runs one skill on the battle server. Execute pays the skill's MP and token cost, then walks its
 * modules in order: each module passes its trigger, picks targets, and applies whichever
 * submodules are active to each target. The helpers add their results to per-kind lists that
 * Execute owns and copies into the message at the end. The isFirstAttack flag is passed by ref
 * through every damage call, so only the first damage calculation of the whole skill sees it true.
 * IsTutorialMode is static state read by CalcDamage and TutorialLimit.
 */
using App.Model.Master;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Message;
using BattleServer.Shared.Model;
using BattleServer.Shared.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using MessageModule = BattleServer.Shared.Message.SkillModule;
using Random = BattleServer.Shared.Util.Random;

namespace BattleServer.Logic
{
	using Skill = App.Model.Master.Skill;
	/// <summary>
	/// スキルモジュールの実行.
	/// スキルの各モジュール（SkillModule）を対象に適用し、結果を SkillModuleMessage に詰める.
	/// サブモジュールは既定値の番兵（int.MinValue）が書き換えられているときだけ働く.
	/// </summary>
	public static class SkillModuleLogic
	{
		/// <summary>
		/// チュートリアル中: 攻撃は回避されず、味方（グループ0）はHP1で踏みとどまる.
		/// </summary>
		public static bool IsTutorialMode = false;

		/// <summary>
		/// スキル発動.
		/// </summary>
		public static SkillModuleMessage Execute(List<BattleCharacter> characters, BattleCharacter caster, BattleSkill skill, BattleManager manager)
		{
			var msg = new SkillModuleMessage(caster, skill);
			// When the skill has no chosen target, TargetUid is 0.
			msg.TargetUid = skill.TargetCharacter != null ? skill.TargetCharacter.Model.Param.UserID : 0;
			msg.Log = new SkillLog { SkillId = skill.Model.Data.id, UserId = caster.Model.Param.UserID };

			// These lists gather results across every module and target and become the message
			// arrays after the loop.
			var hpDamages = new List<MessageModule.HpDamageModule>();
			var hpHeals = new List<MessageModule.HpHealModule>();
			var mpDamages = new List<MessageModule.MpDamageModule>();
			var mpHeals = new List<MessageModule.MpHealModule>();
			var statuses = new List<MessageModule.StatusModule>();
			var skillTokens = new List<MessageModule.SkillTokenModule>();
			var reflections = new List<MessageModule.ReflectionModule>();

			// 消費（MP・スキルトークン）
			int mp = caster.Model.Param.Mp;
			// The caster's MP is read before paying so it can be compared afterwards.
			caster.PaySkillMp(skill, msg);
			caster.PaySkillToken(skill, msg);
			msg.Mp = caster.Model.Param.Mp;
			// Thrift is reported when the skill has an MP cost but the caster's MP is the same
			// after paying. For example, a cost of 10 with MP 50 before and 50 after sets
			// IsThrift.
			msg.IsThrift = skill.Model.Data.mp > 0 && msg.Mp == mp;

			// This flag is shared by ref through ExecHpDamage and ExecMpDamage across all modules
			// and targets, and it becomes false after the first damage calculation.
			bool isFirstAttack = true;
			// A skill with no module array runs no modules, but its cost is still paid.
			var modules = skill.Model.Data.module ?? new SkillModule[0];
			foreach (var module in modules)
			{
				if (module == null)
				{
					continue;
				}
				// An escape module kills the caster and skips its other submodules, but later
				// modules still run.
				if (module.IsEscape)
				{
					msg.IsEscape = true;
					caster.ForceDead();
					continue;
				}
				if (!JudgeTrigger(module.Trigger, caster, caster))
				{
					continue;
				}

				var targets = SelectTargets(characters, caster, skill, module);
				foreach (var target in targets)
				{
					if (module.Trigger != null && module.Trigger.Target == SkillModule.TriggerTargetType.Target && !JudgeTrigger(module.Trigger, caster, target))
					{
						continue;
					}
					// Each target user gets one log entry, which is reused when several modules
					// hit the same user or when an extended target count picks it twice.
					var log = msg.Log.TargetContents.Find(a => a.UserId == target.Model.Param.UserID);
					if (log == null)
					{
						log = new SkillTargetLog { UserId = target.Model.Param.UserID };
						msg.Log.TargetContents.Add(log);
					}

					if (IsActive(module.HpDamage))
					{
						// The count of chosen targets is passed on, so the damage formula can take
						// the number of targets into account.
						ExecHpDamage(module, module.HpDamage, caster, target, skill, targets.Count, ref isFirstAttack, hpDamages, hpHeals, mpHeals, reflections, log.HpDamage);
					}
					if (IsActive(module.MpDamage))
					{
						ExecMpDamage(module, module.MpDamage, caster, target, skill, targets.Count, ref isFirstAttack, mpDamages, log.MpDamage);
					}
					// Each submodule is active only when its sentinel field was changed from
					// int.MinValue. SkillRelease, SkillToken and Status use zero or an empty list
					// as "off" instead.
					if (module.HpHeal != null && module.HpHeal.Add != int.MinValue)
					{
						ExecHpHeal(module.HpHeal, caster, target, hpHeals);
					}
					if (module.MpHeal != null && module.MpHeal.Type != int.MinValue)
					{
						ExecMpHeal(module.MpHeal, target, mpHeals);
					}
					if (module.Hate != null && module.Hate.Add != int.MinValue)
					{
						target.HateCalc(caster, module.Hate.Add, module.Hate.Mul);
					}
					if (module.Status != null && module.Status.Types != null && module.Status.Types.Length > 0)
					{
						ExecStatus(module.Status, caster, target, skill, statuses, log.Status);
					}
					// A custom buff takes its strength from the Status submodule's Value when
					// there is one, or 1 otherwise. The message always reports a Value of 1.
					if (module.CustomBuff != null && module.CustomBuff.GroupId != int.MinValue)
					{
						var ability = target.ExecCustomStatus(module.CustomBuff, caster.Model, skill, module.Status != null ? module.Status.Value : 1);
						if (ability != null)
						{
							statuses.Add(CreateStatusModule(target, ability, 1));
						}
					}
					if (module.SkillRelease != null && module.SkillRelease.targetSkillId != 0)
					{
						var ability = target.ExecSkillReleaseStatus(StatusType.SkillRelease, caster.Model, skill, module.SkillRelease);
						if (ability != null)
						{
							statuses.Add(CreateStatusModule(target, ability, 1));
						}
					}
					// A negative quantity removes tokens instead of adding them (see
					// ExecSkillToken).
					if (module.SkillToken != null && module.SkillToken.Quantity != 0)
					{
						ExecSkillToken(module.SkillToken, target, skillTokens);
					}
				}

				// 自己憎しみ: 使用者の敵全員の使用者への憎しみ
				if (module.HateSelf != null && module.HateSelf.Add != int.MinValue)
				{
					foreach (var enemy in characters.FindAll(a => caster.Model.IsEnemy(a.Model) && !a.Model.IsDead()))
					{
						enemy.HateCalc(caster, module.HateSelf.Add, module.HateSelf.Mul);
					}
				}
			}

			msg.HpDamages = hpDamages.ToArray();
			msg.HpHeals = hpHeals.ToArray();
			msg.MpDamages = mpDamages.ToArray();
			msg.MpHeals = mpHeals.ToArray();
			msg.Statuses = statuses.ToArray();
			msg.SkillTokens = skillTokens.ToArray();
			msg.Reflections = reflections.ToArray();

			// マルチリンク: クリティカルでクリティカルプラズマを消費、アーティファクトスキルでゲージチャージ
			if (msg.IsCritical)
			{
				// When the message reports a critical, the caster's critical plasma is consumed
				// and its result is sent in the message.
				msg.ConsumePlasmas = caster.Model.ConsumePlasma();
			}
			// The multi-link gauge charges only for a living caster in the player group that used
			// an artifact skill.
			if (caster.Model.GroupID == Const.PlayerGroupID && !caster.Model.IsDead() && skill.Model.Data.use_type == Skill.SkillUseType.artifact)
			{
				msg.BirthPlasma = caster.Model.ChargeMultiLinkGauge();
			}
			return msg;
		}

		/// <summary>
		/// 連撃数が設定されたダメージモジュールだけが働く.
		/// </summary>
		private static bool IsActive(SkillModule.DamageModuleBase damage)
		{
			// A damage submodule is off while its Count still holds the int.MinValue sentinel.
			return damage != null && damage.Count != int.MinValue;
		}

		/// <summary>
		/// トリガー判定. 対象（Self なら使用者）のパラメータが範囲内で、確率に当たれば真.
		/// </summary>
		private static bool JudgeTrigger(SkillModule.TriggerModule trigger, BattleCharacter caster, BattleCharacter target)
		{
			// A missing trigger, or one whose target is None, always passes and never rolls.
			if (trigger == null || trigger.Target == SkillModule.TriggerTargetType.None)
			{
				return true;
			}
			var character = trigger.Target == SkillModule.TriggerTargetType.Self ? caster : target;
			var param = character.Model.Param;
			int value = 0;
			switch (trigger.Type)
			{
				case SkillModule.TriggerParamType.Status:
					// For a Status trigger the value is 1 if the character has that ability and 0
					// if not. So a Min and Max of 1 requires the status, and 0 requires its
					// absence.
					value = character.AbilityCollection.GetAbility(trigger.Status) != null ? 1 : 0;
					break;
				case SkillModule.TriggerParamType.Hp:
					value = param.Hp;
					break;
				case SkillModule.TriggerParamType.HpPercent:
					// The percentage uses integer division. For example, Hp 37 of MaxHp 120 gives
					// 3700 / 120 = 30. A MaxHp of 0 gives 0.
					value = param.MaxHp > 0 ? param.Hp * 100 / param.MaxHp : 0;
					break;
				case SkillModule.TriggerParamType.Mp:
					value = param.Mp;
					break;
				case SkillModule.TriggerParamType.MpPercent:
					value = param.MaxMp > 0 ? param.Mp * 100 / param.MaxMp : 0;
					break;
			}
			// Both bounds are inclusive, and a trigger of Type None skips the range check.
			if (trigger.Type != SkillModule.TriggerParamType.None && (value < trigger.Min || value > trigger.Max))
			{
				return false;
			}
			// When Percent holds the sentinel there is no roll. Otherwise a Percent of 30 passes
			// when the roll comes out below 30.
			return trigger.Percent == int.MinValue || Random.Range(0, 100) < trigger.Percent;
		}

		/// <summary>
		/// モジュールのターゲットタイプから対象を決める.
		/// 蘇生モジュール以外は倒れたキャラを外す. ターゲット人数が指定されていれば、その数だけ無作為に選ぶ.
		/// </summary>
		private static List<BattleCharacter> SelectTargets(List<BattleCharacter> characters, BattleCharacter caster, BattleSkill skill, SkillModule module)
		{
			var targets = new List<BattleCharacter>();
			var selected = skill.TargetCharacter;
			switch ((TargetType)module.TargetType)
			{
				case TargetType.ALL_ENEMY:
					targets = characters.FindAll(a => caster.Model.IsEnemy(a.Model));
					break;
				case TargetType.ALL_PLAYER_ADN_SELF:
				case TargetType.ALL_PLAYER:
					targets = characters.FindAll(a => !caster.Model.IsEnemy(a.Model));
					break;
				case TargetType.ALL_OTHER_PLAYER:
					targets = characters.FindAll(a => a != caster && !caster.Model.IsEnemy(a.Model));
					break;
				case TargetType.ALL_ENEMY_AND_PLAYER_ADN_SELF:
				case TargetType.ALL_CHARACTER:
					// The list is copied so that the removals below never change the caller's
					// character list.
					targets = new List<BattleCharacter>(characters);
					break;
				case TargetType.ONE_ENEMY:
					// The enemy is chosen by a fallback chain: first the skill's target, then the
					// caster's current targeting character, then the first living enemy in list
					// order. If none qualifies, the list stays empty.
					if (selected == null || !caster.Model.IsEnemy(selected.Model) || selected.Model.IsDead())
					{
						selected = caster.TargetingCharacter;
					}
					if (selected == null || !caster.Model.IsEnemy(selected.Model) || selected.Model.IsDead())
					{
						selected = characters.Find(a => caster.Model.IsEnemy(a.Model) && !a.Model.IsDead());
					}
					if (selected != null)
					{
						targets.Add(selected);
					}
					break;
				case TargetType.ONE_PLAYER_OR_SELF:
					targets.Add(selected != null && !caster.Model.IsEnemy(selected.Model) ? selected : caster);
					break;
				case TargetType.ONE_SELF:
					targets.Add(caster);
					break;
				case TargetType.ONE_ENEMY_OR_PLAYER:
					// This type does no enemy or ally check on the selected character.
					selected = selected ?? caster.TargetingCharacter;
					if (selected != null)
					{
						targets.Add(selected);
					}
					break;
			}

			// Only a module with an active HpHeal that has Revive set keeps dead characters as
			// targets.
			bool isRevive = module.HpHeal != null && module.HpHeal.Add != int.MinValue && module.HpHeal.Revive;
			if (!isRevive)
			{
				targets.RemoveAll(a => a.Model.IsDead());
			}
			if (module.MonsterLevelIds != null && module.MonsterLevelIds.Length > 0)
			{
				// When MonsterLevelIds is given, only characters whose monster level id appears in
				// it stay.
				targets.RemoveAll(a => Array.IndexOf(module.MonsterLevelIds, a.GetMonsterLevelId()) < 0);
			}
			if (module.ReverseOrder)
			{
				// Reversing happens before the random pick, so it sets the order in which targets
				// are hit when all of them are kept.
				targets.Reverse();
			}

			// The random pick runs only when there are more candidates than TargetCount, or always
			// when TargetCountExtend is set. For example, TargetCount 3 with five candidates gives
			// three distinct picks. With Extend and candidates A and B, it can give A, B, A. With
			// three candidates and no Extend, all three are kept in order.
			if (module.TargetCount > 0 && targets.Count > 0 && (targets.Count > module.TargetCount || module.TargetCountExtend))
			{
				// 人数を増やす指定なら同じキャラを重ねて選べる
				var candidates = new List<BattleCharacter>(targets);
				targets = new List<BattleCharacter>();
				while (targets.Count < module.TargetCount && candidates.Count > 0)
				{
					int index = Random.Range(0, candidates.Count);
					targets.Add(candidates[index]);
					if (!module.TargetCountExtend)
					{
						candidates.RemoveAt(index);
					}
				}
			}
			return targets;
		}

		/// <summary>
		/// HPダメージ（連撃数だけ繰り返す）. 吸収・反射・憎しみもここで扱う.
		/// </summary>
		private static void ExecHpDamage(SkillModule module, SkillModule.DamageModuleBase damageModule, BattleCharacter caster, BattleCharacter target, BattleSkill skill, int targetCount, ref bool isFirstAttack,
			List<MessageModule.HpDamageModule> hpDamages, List<MessageModule.HpHealModule> hpHeals, List<MessageModule.MpHealModule> mpHeals, List<MessageModule.ReflectionModule> reflections, List<SkillLogContents> logs)
		{
			// A Count below 1 still gives one hit. The hits stop early once the target dies.
			int count = Math.Max(damageModule.Count, 1);
			for (int i = 0; i < count && !target.Model.IsDead(); i++)
			{
				var result = new MessageModule.HpDamageModule { UserID = target.Model.Param.UserID };
				int reflect = 0;
				int damage = CalcDamage(module, damageModule, caster, target, skill, targetCount, count, isFirstAttack, ref reflect, logs);
				isFirstAttack = false;
				var param = caster.Model.Param;
				// Dodge, critical and weakness are read from the caster's Param after CalcDamage,
				// so they describe this hit's calculation.
				result.IsDodge = param.IsDodge;
				result.IsCritical = param.IsCritical;
				result.WeakMagfication = param.LastWeakMagfication;

				if (!result.IsDodge)
				{
					damage = TutorialLimit(target, damage);
					bool isGuts = false;
					// The value recorded is what ExecDamage returns, not the requested damage. It
					// is also the value used for hate and drain.
					result.Value = target.ExecDamage(damage, ref isGuts, result.IsCritical, param.LastCriticalProbability);
					result.IsGuts = isGuts;
					RecordDamage(caster, skill, result.Value);

					// 憎しみ: 受けた側の使用者への憎しみ
					target.HateAdd(caster, result.Value * damageModule.HateMul + damageModule.HateAdd);

					// 吸収
					if (damageModule.DrainHpRate > 0 && result.Value > 0)
					{
						// The drain heal is truncated. For example, 200 damage with a DrainHpRate
						// of 0.25 heals the caster 50.
						int heal = caster.ExecHeal((int)(result.Value * damageModule.DrainHpRate));
						hpHeals.Add(new MessageModule.HpHealModule { UserID = caster.Model.Param.UserID, Value = heal, HP = caster.Model.Param.Hp });
					}
					if (damageModule.DrainMpRate > 0 && result.Value > 0)
					{
						int heal = caster.ExecHealMP((int)(result.Value * damageModule.DrainMpRate));
						mpHeals.Add(new MessageModule.MpHealModule { UserID = caster.Model.Param.UserID, Value = heal, MP = caster.Model.Param.Mp });
					}
					// 反射
					if (reflect != 0)
					{
						// A positive reflect damages the caster, with the tutorial limit applied,
						// and a negative one heals it. The message keeps the sign, names the
						// target as UserID, and carries the caster's HP.
						if (reflect > 0)
						{
							caster.ExecDamage(TutorialLimit(caster, reflect));
						}
						else
						{
							caster.ExecHeal(-reflect);
						}
						reflections.Add(new MessageModule.ReflectionModule { UserID = target.Model.Param.UserID, Value = reflect, HP = caster.Model.Param.Hp });
					}
				}
				// HP and MP are recorded even for a dodged hit, whose Value stays at its default.
				result.HP = target.Model.Param.Hp;
				result.MP = target.Model.Param.Mp;
				hpDamages.Add(result);
			}
		}

		/// <summary>
		/// MPダメージ. HP名のフィールドにMPを入れる.
		/// </summary>
		private static void ExecMpDamage(SkillModule module, SkillModule.DamageModuleBase damageModule, BattleCharacter caster, BattleCharacter target, BattleSkill skill, int targetCount, ref bool isFirstAttack,
			List<MessageModule.MpDamageModule> mpDamages, List<SkillLogContents> logs)
		{
			int count = Math.Max(damageModule.Count, 1);
			for (int i = 0; i < count && !target.Model.IsDead(); i++)
			{
				var result = new MessageModule.MpDamageModule { UserID = target.Model.Param.UserID };
				int reflect = 0;
				int damage = CalcDamage(module, damageModule, caster, target, skill, targetCount, count, isFirstAttack, ref reflect, logs);
				isFirstAttack = false;
				result.IsDodge = caster.Model.Param.IsDodge;
				result.IsCritical = caster.Model.Param.IsCritical;
				if (!result.IsDodge)
				{
					// MP damage is not capped by TutorialLimit.
					result.Value = target.ExecDamageMP(damage);
					target.HateAdd(caster, result.Value * damageModule.HateMul + damageModule.HateAdd);
					if (damageModule.DrainMpRate > 0 && result.Value > 0)
					{
						caster.ExecHealMP((int)(result.Value * damageModule.DrainMpRate));
					}
				}
				// The field named HP carries the target's MP here.
				result.HP = target.Model.Param.Mp;
				mpDamages.Add(result);
			}
		}

		/// <summary>
		/// ダメージ量の計算. 使用者・対象の能力（反撃・軽減など）を通す.
		/// </summary>
		private static int CalcDamage(SkillModule module, SkillModule.DamageModuleBase d, BattleCharacter caster, BattleCharacter target, BattleSkill skill, int targetCount, int attackCount, bool isFirstAttack, ref int reflect, List<SkillLogContents> logs)
		{
			bool isMagic = skill.Model.Data.damage_type == Skill.SkillDamageType.mag;
			int damage = caster.Model.Param.GetAttackDamage(isMagic, d.Param, d.Add, d.Mul, d.FixedType, d.FixedAdd, d.Max,
				(ElementType)module.Element, module.ElementLevel, (RaceType)module.Race, module.RaceLevel,
				targetCount, attackCount, d.Accuracy, d.Critical, d.Random,
				d.IgnoreDefense, d.IgnoreDodge || IsTutorialMode, d.Metal, caster.AbilityCollection, target.Model.Param, target.AbilityCollection, skill.Model.Data.id,
				isFirstAttack, logs);
			// A dodge returns 0 before any ability hook runs, so reflect stays 0.
			if (caster.Model.Param.IsDodge)
			{
				return 0;
			}
			// The caster's attack abilities run first and the target's defense abilities second.
			// Either may change both the damage and the reflect.
			caster.AbilityCollection.OnCalcAttackDamage(caster, target, ref damage, ref reflect, skill);
			target.AbilityCollection.OnCalcDefenseDamage(caster, target, ref damage, ref reflect, skill);
			// The development flag replaces the damage with the target's MaxHp, overriding the
			// hooks.
			if (caster.DevBigDamage)
			{
				damage = target.Model.Param.MaxHp;
			}
			// Damage is clamped at zero; a negative result means no damage, never a heal.
			return Math.Max(damage, 0);
		}

		/// <summary>
		/// HP回復. 蘇生モジュールは倒れた対象を起こす. 回復量は最大HPまで.
		/// </summary>
		private static void ExecHpHeal(SkillModule.HpHealModule heal, BattleCharacter caster, BattleCharacter target, List<MessageModule.HpHealModule> hpHeals)
		{
			var param = caster.Model.Param;
			int value = param.GetHealPoint(heal.Add, heal.Mul, heal.FixedAdd, heal.Critical, heal.Random, caster.AbilityCollection);
			// A Max of zero or less means the heal is not capped.
			if (heal.Max > 0 && value > heal.Max)
			{
				value = heal.Max;
			}
			var result = new MessageModule.HpHealModule { UserID = target.Model.Param.UserID, IsCritical = param.IsCritical };
			// A dead target that the module cannot revive gets nothing and no message entry.
			if (target.Model.IsDead())
			{
				if (!heal.Revive)
				{
					return;
				}
				result.Value = target.Revive(value);
				result.IsRivive = true;
			}
			else
			{
				result.Value = target.ExecHeal(value, param.IsCritical, param.LastCriticalProbability);
				// HealMax keeps the caster's largest single heal; revives are not counted.
				if (result.Value > caster.HealMax)
				{
					caster.HealMax = result.Value;
				}
			}
			result.HP = target.Model.Param.Hp;
			hpHeals.Add(result);
		}

		/// <summary>
		/// MP回復. 固定値・最大MPの割合・現在MPの割合.
		/// </summary>
		private static void ExecMpHeal(SkillModule.MpHealModule heal, BattleCharacter target, List<MessageModule.MpHealModule> mpHeals)
		{
			var param = target.Model.Param;
			// For the fixed type, Value is the amount. MaxPercentage with MaxMp 200 and Value 0.1
			// gives 20; NowPercentage uses the current MP instead.
			float value = heal.Value;
			switch ((SkillModule.MpType)heal.Type)
			{
				case SkillModule.MpType.MaxPercentage:
					value = param.MaxMp * heal.Value;
					break;
				case SkillModule.MpType.NowPercentage:
					value = param.Mp * heal.Value;
					break;
			}
			if (heal.MaxValue > 0 && value > heal.MaxValue)
			{
				value = heal.MaxValue;
			}
			// The heal is truncated to an int, and the message reports the MP actually restored
			// and the MP after it.
			int healed = target.ExecHealMP((int)value);
			mpHeals.Add(new MessageModule.MpHealModule { UserID = param.UserID, Value = healed, MP = param.Mp });
		}

		/// <summary>
		/// 状態変化. 悪い状態を敵に掛けるときだけ命中・耐性判定をする.
		/// </summary>
		private static void ExecStatus(SkillModule.StatusModule module, BattleCharacter caster, BattleCharacter target, BattleSkill skill, List<MessageModule.StatusModule> statuses, List<SkillLogContents> logs)
		{
			// The types are copied, so the random draw can remove candidates without touching the
			// master data. Each type is picked at most once, up to RandomNum.
			var types = new List<StatusType>(module.Types);
			if (module.IsRandom)
			{
				var candidates = types;
				types = new List<StatusType>();
				for (int i = 0; i < module.RandomNum && candidates.Count > 0; i++)
				{
					int index = Random.Range(0, candidates.Count);
					types.Add(candidates[index]);
					candidates.RemoveAt(index);
				}
			}

			foreach (var type in types)
			{
				// Removal mode reports only statuses the target actually had and that RemoveStatus
				// removed. It sends the removed ability's group.
				if (module.IsRemoved)
				{
					var removed = target.AbilityCollection.GetAbility(type);
					if (removed != null && target.RemoveStatus(type))
					{
						statuses.Add(new MessageModule.StatusModule { UserID = target.Model.Param.UserID, Type = type, GroupId = removed.GroupId, Value = module.Value, IsRemoved = true });
					}
					continue;
				}

				// Hit and resist are judged only when a status the Ability class treats as bad is
				// put on an enemy. Good statuses, and any status on an ally, always apply.
				if (caster.Model.IsEnemy(target.Model) && !Ability.IsGood(type, module.Value))
				{
					// A probe ability is built only to read its resist type; if Create gives null,
					// resist type None is used.
					var probe = Ability.Create(type, module.Value, null);
					var resistType = probe != null ? probe.ResistType : StatusType.None;
					float hitRate = caster.Model.Param.CalcStatusProbability(module.HitType, module.HitRateMul, module.HitRateAdd, module.HitRatePow);
					if (!caster.Model.Param.JudgeStatus(resistType, hitRate, module.IsIgnoreResist, target.AbilityCollection, target.Model.Param))
					{
						SkillLogManager.Write(logs, "StatusResist", type, hitRate);
						continue;
					}
				}
				var ability = target.ExecStatus(type, caster.Model, skill, module.Value, module.IsFixedValue);
				if (ability != null)
				{
					statuses.Add(CreateStatusModule(target, ability, module.Value));
				}
			}
		}

		/// <summary>
		/// Value is the amount the skill asked for, while ResultValue and TimeLimit come from the
		/// ability that was actually applied.
		/// </summary>
		private static MessageModule.StatusModule CreateStatusModule(BattleCharacter target, Ability ability, int value)
		{
			return new MessageModule.StatusModule
			{
				UserID = target.Model.Param.UserID,
				Type = ability.Status,
				GroupId = ability.GroupId,
				Value = value,
				ResultValue = ability.Value,
				TimeLimit = ability.Timer,
			};
		}

		/// <summary>
		/// スキルトークンの付与・返還.
		/// </summary>
		private static void ExecSkillToken(SkillModule.SkillTokenModule module, BattleCharacter target, List<MessageModule.SkillTokenModule> skillTokens)
		{
			var tokens = target.Model.SkillTokens;
			var config = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.skillTokenConfig;
			float lifeTime = config.lifeTime;
			// The loop runs |Quantity| times. Removal takes the token with the least time left
			// each time and stops when none are left. Adding stops at quantityMax when that is
			// above zero.
			for (int i = 0; i < Math.Abs(module.Quantity); i++)
			{
				if (module.IsRemoved || module.Quantity < 0)
				{
					if (tokens.Count <= 0)
					{
						break;
					}
					int index = tokens.GetLeastTimeLimitTokenIndex();
					tokens.Remove(index);
					skillTokens.Add(new MessageModule.SkillTokenModule { UserID = target.Model.Param.UserID, Index = index, IsRemoved = true });
				}
				else
				{
					if (config.quantityMax > 0 && tokens.Count >= config.quantityMax)
					{
						break;
					}
					// A new token lives for the configured lifeTime, and its list index is sent so
					// the client can match it.
					int index = tokens.Add(new SkillTokenParam(lifeTime));
					skillTokens.Add(new MessageModule.SkillTokenModule { UserID = target.Model.Param.UserID, Index = index, TimeLimit = lifeTime });
				}
			}
		}

		/// <summary>
		/// チュートリアル中は味方を倒さない.
		/// </summary>
		private static int TutorialLimit(BattleCharacter target, int damage)
		{
			if (IsTutorialMode && target.Model.GroupID == Const.PlayerGroupID)
			{
				// In tutorial mode a player-group target keeps at least 1 HP. For example, 50
				// damage at Hp 30 becomes 29, and a target already at Hp 0 takes 0.
				return Math.Min(damage, Math.Max(target.Model.Param.Hp - 1, 0));
			}
			return damage;
		}

		/// <summary>
		/// リザルト用の最大・合計ダメージ.
		/// </summary>
		private static void RecordDamage(BattleCharacter caster, BattleSkill skill, int value)
		{
			// The result totals and maxima are kept separately for magic and physical skills.
			if (skill.Model.Data.damage_type == Skill.SkillDamageType.mag)
			{
				caster.MagDamageTotal += value;
				caster.MagDamageMax = Math.Max(caster.MagDamageMax, value);
			}
			else
			{
				caster.PhyDamageTotal += value;
				caster.PhyDamageMax = Math.Max(caster.PhyDamageMax, value);
			}
		}
	}
}
