/*
 * Drives a living, non-online battle character automatically: a timer adds each frame's time, and
 * once it passes a slightly randomized interval a free character either uses the first skill whose
 * AI rules find a target or falls back to its attack skill on a random target. At construction,
 * the SkillUse AI entries of the character's skills are collected and sorted by priority.
 * SelectSkill walks them in that order, and CheckAiCondition narrows a candidate list by turn,
 * group total, member count, role, resist, status and parameter rules before picking one survivor
 * at random. ThinkCount is shared state: SelectSkill increments it and the turn rules read it.
 */
namespace BattleServer.Logic {
    using BattleServer.Shared.Ai;
    using BattleServer.Shared.Model;
    using BattleServer.Shared.Util;
    using System;
    using System.Collections.Generic;

    public class BattleAiDefault : BattleAiBase {
        /// <summary>
        /// Incremented once per SelectSkill call, whether or not a skill is chosen. It starts at 0,
        /// so the first call sees 1; turn rules compare against this value.
        /// </summary>
        public int ThinkCount;
        private float thinkTimeCounter;
        /// <summary>
        /// Fixed at construction from the model's CommandInterval plus jitter; Run compares the
        /// accumulated counter against it.
        /// </summary>
        private float thinkInterval;
        /// <summary>
        /// Built once at construction with ascending Ai.Priority, so entries with a lower Priority
        /// value are tried first by SelectSkill.
        /// </summary>
        private AiCondition[] SortedAiConditions;

        public BattleAiDefault(BattleCharacter battleCharacter, List<BattleCharacter> allCharacters) : base(battleCharacter, allCharacters) {
            this.thinkInterval = battleCharacter.Model.CommandInterval;
            // Adds jitter scaled by a random factor between 0 and 0.1 of the base interval. For
            // example, CommandInterval 2.0 with a factor of 0.05 gives 2.1.
            this.thinkInterval += this.thinkInterval * BattleServer.Shared.Util.Random.Range((float) 0f, (float) 0.1f);
            // Starting the counter partway through the interval brings the first action sooner
            // than a full interval; later waits start from zero.
            this.thinkTimeCounter = this.CalcThinkTimeCounter();
            // Must run after thinkInterval is set only for consistency; it depends solely on the
            // character's skill list.
            this.SortedAiConditions = this.CreateSortedAiConditions(battleCharacter);
        }

        private AiCondition[] CreateSortedAiConditions(BattleCharacter battleCharacter) {
            List<AiCondition> list = new List<AiCondition>();
            foreach (BattleSkill skill in battleCharacter.SkillList) {
                if ((skill != null) && (skill.Model.Data.ai != null)) {
                    // For player-group characters, any skill with the same id as the attack skill
                    // is skipped, so that skill's AI entries never drive selection here; the
                    // attack is still used by Run's fallback.
                    if ((battleCharacter.Model.GroupID == BattleCharacter.GROUP_PLAYER) && (skill.Model.Data.id == battleCharacter.AttackSkill.Model.Data.id)) {
                        continue;
                    }
                    foreach (SkillAi ai in skill.Model.Data.ai) {
                        // Only SkillUse entries take part in skill selection; entries of other
                        // types are reached through SelectTarget.
                        if (ai.Type != SkillAi.AiType.SkillUse) {
                            continue;
                        }
                        list.Add(new AiCondition(skill, ai));
                    }
                }
            }
            // List.Sort is not stable, so conditions with equal Priority may be tried in any order
            // relative to each other.
            list.Sort((a, b) => (a.Ai.Priority - b.Ai.Priority));
            return list.ToArray();
        }

        /// <summary>
        /// Rolls a fresh head start instead of zero, so the next action comes after a random part
        /// of the interval.
        /// </summary>
        public override void ResetTimeCounter() {
            this.thinkTimeCounter = this.CalcThinkTimeCounter();
        }

        /// <summary>
        /// Returns a random head start of 0 to 85% of thinkInterval. The loop averages drawCount draws;
        /// with drawCount at 1 it is a single uniform draw. Example: draw 0.5 and interval 2.0 give
        /// 0.85.
        /// </summary>
        private float CalcThinkTimeCounter() {
            float draw = 0f;
            int drawCount = 1;
            float maxRate = 0.85f;
            for (int i = 0; i < drawCount; i++) {
                draw += BattleServer.Shared.Util.Random.Value;
            }
            draw /= (float) drawCount;
            return (draw * (this.thinkInterval * maxRate));
        }

        public override void Run(float deltaTime) {
            // Dead and online characters return before the counter advances, so no time builds up
            // for them.
            if (this.self.Model.IsDead()) {
                return;
            }
            if (this.self.Model.Param.IsOnline) {
                return;
            }
            this.thinkTimeCounter += deltaTime;
            // Until the interval is reached, the counter just builds up; nothing else happens on
            // this frame.
            if (this.thinkTimeCounter < this.thinkInterval) {
                return;
            }
            // If the character is not free, the counter is not reset. It stays at or above the
            // interval, so the attempt repeats on each later Run until the character is free.
            if (this.self.Model.IsFree()) {
                BattleSkill skill = null;
                // Without Confusion, the character uses AI-chosen skills; with it, the character
                // skips skill selection and attacks a random target.
                if (this.self.Model.AbilityList.GetAbility(BattleServer.Shared.Model.StatusType.Confusion) == null) {
                    skill = this.SelectSkill();
                    if (skill != null) {
                        // SelectSkill has already stored its chosen target in TargetingCharacter,
                        // so that target is passed here.
                        this.self.UseSkill(skill, false, this.self.TargetingCharacter);
                    } else {
                        // No skill's rules matched, so the character falls back to its attack
                        // skill on a random ONE_ENEMY target. If none is found, nothing is used
                        // but the counter is still reset.
                        BattleCharacter randomTargetEnemy = this.GetRandomTargetEnemy(this.self, BattleServer.Shared.Model.TargetType.ONE_ENEMY);
                        if (randomTargetEnemy != null) {
                            this.self.SetTargetingCharacter(randomTargetEnemy);
                            this.self.UseSkill(this.self.AttackSkill, false, randomTargetEnemy);
                        }
                    }
                } else {
                    // While confused, the target is drawn with the ALL_CHARACTER type instead of
                    // ONE_ENEMY.
                    BattleCharacter randomTarget = this.GetRandomTargetEnemy(this.self, BattleServer.Shared.Model.TargetType.ALL_CHARACTER);
                    if (randomTarget != null) {
                        this.self.SetTargetingCharacter(randomTarget);
                        this.self.UseSkill(this.self.AttackSkill, false, randomTarget);
                    }
                }
                // The counter resets to zero, not to a head start, whether or not anything was
                // used. Later actions therefore come every full thinkInterval.
                this.thinkTimeCounter = 0f;
            }
        }

        /// <summary>
        /// Tries conditions in priority order and returns the first skill whose rules yield a
        /// target, storing that target as a side effect. It returns null when none match.
        /// </summary>
        public override BattleSkill SelectSkill() {
            this.ThinkCount++;
            foreach (AiCondition condition in this.SortedAiConditions) {
                // A condition is skipped when its skill is not free or when the ability
                // collection's OnSkillUse returns false for it.
                if (!this.self.Model.IsFreeSkill(condition.Skill.Model)) {
                    continue;
                }
                if (!this.self.AbilityCollection.OnSkillUse(this.self.Model, condition.Skill.Model)) {
                    continue;
                }
                // CheckAiCondition edits the list it receives in place (Clear, RemoveAt,
                // RemoveAll), so a list is fetched for each condition using the skill's own
                // target_type.
                List<BattleCharacter> targets = this.GetTargetList(this.self, (BattleServer.Shared.Model.TargetType) condition.Skill.Model.Data.target_type);
                BattleCharacter character = this.CheckAiCondition(this.self, condition.Ai, targets);
                if (character != null) {
                    this.self.SetTargetingCharacter(character);
                    return condition.Skill;
                }
            }
            return null;
        }

        /// <summary>
        /// Checks the skill's AI entries of the requested type in their stored order, not by
        /// priority, and returns the first target found. It does not change ThinkCount, so turn
        /// rules use the value left by the last SelectSkill.
        /// </summary>
        public override BattleCharacter SelectTarget(BattleSkill skill, BattleServer.Shared.Model.TargetType targetType, SkillAi.AiType aiType) {
            if ((skill == null) || (skill.Model.Data.ai == null)) {
                return null;
            }
            foreach (SkillAi ai in skill.Model.Data.ai) {
                if (ai.Type != aiType) {
                    continue;
                }
                List<BattleCharacter> targets = this.GetTargetList(this.self, targetType);
                BattleCharacter character = this.CheckAiCondition(this.self, ai, targets);
                if (character != null) {
                    return character;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null to reject the rule, otherwise a random survivor. The order is: turn, group
        /// totals, member counts, role, resists, statuses, then parameters. Min/Max filters
        /// therefore pick extremes only among characters that survived the earlier steps.
        /// </summary>
        private BattleCharacter CheckAiCondition(BattleCharacter user, SkillAi ai, List<BattleCharacter> targets) {
            if (ai.TurnCondition != null) {
                // Turn rule example: StartTurn 3 with Interval 2 rejects ThinkCount 1 and 2,
                // passes 3, rejects 4 because (4−3) % 2 = 1, and passes 5. With Interval 0 or
                // less, the rule passes only when ThinkCount equals StartTurn.
                if (this.ThinkCount < ai.TurnCondition.StartTurn) {
                    return null;
                }
                if ((this.ThinkCount > ai.TurnCondition.StartTurn) && ((ai.TurnCondition.Interval <= 0) || (((this.ThinkCount - ai.TurnCondition.StartTurn) % ai.TurnCondition.Interval) != 0))) {
                    return null;
                }
            }
            // Group total and member count rules do not depend on the candidate list; failing
            // either rejects the rule outright.
            if ((ai.TotalParameters != null) && !this.JudgeTotalParameterCondition(ai.TotalParameters)) {
                return null;
            }
            if ((ai.MemberCountConditions != null) && !this.JudgeMemberCountCondition(ai.MemberCountConditions)) {
                return null;
            }
            // SELF replaces the whole list with the character itself, even if it was not among the
            // fetched targets. NONE leaves the list unchanged.
            if (ai.TargetRole == SkillAi.AiRole.SELF) {
                targets.Clear();
                targets.Add(this.self);
            } else if (ai.TargetRole != SkillAi.AiRole.NONE) {
                // Iterates backwards so that RemoveAt does not shift unvisited items. Roles are
                // compared by their integer values across the two enums.
                for (int i = targets.Count - 1; i >= 0; i--) {
                    if ((int) targets[i].Model.Param.Role != (int) ai.TargetRole) {
                        targets.RemoveAt(i);
                    }
                }
            }
            // Each resist rule filters the output of the previous one, so several rules narrow the
            // list in sequence.
            if (ai.TargetResistConditions != null) {
                foreach (ResistCondition condition in ai.TargetResistConditions) {
                    targets = this.FilterResistCondition(condition, targets);
                }
            }
            if ((ai.TargetStatusConditions != null) && (ai.TargetStatusConditions.Length > 0)) {
                // Each condition's result is folded into matches from left to right, starting from
                // false, using that condition's own operator. Characters whose final result is
                // false are removed.
                targets.RemoveAll(bc => {
                    bool matches = false;
                    foreach (Shared.Ai.StatusCondition condition in ai.TargetStatusConditions) {
                        bool conditionMatches = false;
                        if (condition.Status != StatusType.Custom) {
                            Ability ability = bc.Model.AbilityList.GetAbility(condition.Status);
                            // A Value of 0 means the status must be absent. A positive or negative
                            // Value requires the ability to be present with exactly that Value;
                            // both branches test the same thing.
                            if (condition.Value == 0) {
                                if (ability == null) {
                                    conditionMatches = true;
                                }
                            } else if (condition.Value > 0) {
                                if ((ability != null) && (ability.Value == condition.Value)) {
                                    conditionMatches = true;
                                }
                            } else if ((ability != null) && (ability.Value == condition.Value)) {
                                conditionMatches = true;
                            }
                        } else {
                            // Custom conditions look up by GroupId instead of status. Any non-zero
                            // Value means present and zero means absent; the ability's value is
                            // not compared.
                            Ability abilityFromGroupId = bc.Model.AbilityList.GetAbilityFromGroupId(condition.GroupId);
                            if (condition.Value != 0) {
                                conditionMatches = abilityFromGroupId != null;
                            } else {
                                conditionMatches = abilityFromGroupId == null;
                            }
                        }
                        matches = this.LogicalOperation(matches, condition.LogicalOperator, conditionMatches);
                    }
                    return !matches;
                });
            }
            if (ai.TargetParameterConditions != null) {
                foreach (ParameterCondition condition in ai.TargetParameterConditions) {
                    targets = this.FilterParameterCondition(condition, targets);
                }
            }
            BattleCharacter character = null;
            if (targets.Count > 0) {
                // The survivor is chosen at random, with no further preference among the remaining
                // characters.
                character = targets[BattleServer.Shared.Util.Random.Range(0, targets.Count)];
            }
            return character;
        }

        private List<BattleCharacter> FilterParameterCondition(ParameterCondition condition, List<BattleCharacter> targets) {
            // Candidates are measured from self's side; for Hate the value is self's GetHate
            // toward each candidate, scaled by 1000.
            return this.FilterBattleCharactersFromOperator(condition.Operator, condition.OperandValue, targets, target => GetParameterOperand(condition.OperandType, target, this.self));
        }

        /// <summary>
        /// The first seven cases return new lists. The fallback returns the shared allCharacters
        /// list itself, so callers must only read it or replace it, never edit it.
        /// </summary>
        private List<BattleCharacter> GetTargetsFromTotalParameter(TotalParameterTargetType type) {
            switch (type) {
                case TotalParameterTargetType.Ally:
                    // Ally includes self and dead allies; the Alive variants drop dead characters.
                    return this.allCharacters.FindAll(a => !a.Model.IsEnemy(this.self.Model));

                case TotalParameterTargetType.Enemy:
                    return this.allCharacters.FindAll(a => a.Model.IsEnemy(this.self.Model));

                case TotalParameterTargetType.All:
                    return new List<BattleCharacter>(this.allCharacters);

                case TotalParameterTargetType.AliveAlly:
                    return this.allCharacters.FindAll(a => !(a.Model.IsEnemy(this.self.Model) || a.Model.IsDead()));

                case TotalParameterTargetType.AliveEnemy:
                    return this.allCharacters.FindAll(a => a.Model.IsEnemy(this.self.Model) && !a.Model.IsDead());

                case TotalParameterTargetType.AliveAll:
                    return this.allCharacters.FindAll(a => !a.Model.IsDead());

                case TotalParameterTargetType.Self: {
                        List<BattleCharacter> targets = new List<BattleCharacter>();
                        targets.Add(this.self);
                        return targets;
                    }
            }
            return this.allCharacters;
        }

        /// <summary>
        /// Every condition must pass. The operand is summed over the chosen group; percent operands
        /// are then averaged with integer division. Example: allies at 50% and 75% HP give 125 / 2
        /// = 62. Min/Max operators never pass here, because FilterOperatorFunction returns false
        /// for them.
        /// </summary>
        private bool JudgeTotalParameterCondition(TotalParameterCondition[] conditions) {
            foreach (TotalParameterCondition condition in conditions) {
                List<BattleCharacter> targetsFromTotalParameter = this.GetTargetsFromTotalParameter(condition.TargetType);
                int operand = 0;
                foreach (BattleCharacter character in targetsFromTotalParameter) {
                    operand += GetParameterOperand(condition.OperandType, character, this.self);
                }
                switch (condition.OperandType) {
                    case ParameterOperandType.HpPercent:
                    case ParameterOperandType.MpPercent:
                        operand /= targetsFromTotalParameter.Count;
                        break;
                }
                if (!FilterOperatorFunction(operand, condition.Operator, condition.OperandValue)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Every condition must pass. Each counts the group's members, optionally only those with a
        /// matching monster level id (0 means no filter), and compares the count.
        /// </summary>
        private bool JudgeMemberCountCondition(MemberCountCondition[] conditions) {
            foreach (MemberCountCondition condition in conditions) {
                List<BattleCharacter> targetsFromTotalParameter = this.GetTargetsFromTotalParameter(condition.TargetType);
                if (condition.MonsterLevelId != 0) {
                    targetsFromTotalParameter = targetsFromTotalParameter.FindAll(t => t.GetMonsterLevelId() == condition.MonsterLevelId);
                }
                if (!FilterOperatorFunction(targetsFromTotalParameter.Count, condition.Operator, condition.OperandValue)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only Hate needs both characters: the second's hate toward the first, times 1000 and
        /// truncated. Every other type ignores the second character.
        /// </summary>
        public static int GetParameterOperand(ParameterOperandType operandType, BattleCharacter character, BattleCharacter target) {
            if (operandType == ParameterOperandType.Hate) {
                return (int) (target.GetHate(character) * 1000f);
            }
            return GetParameterOperand(operandType, character.Model);
        }

        public static int GetParameterOperand(ParameterOperandType operandType, BattleCharacterModel character) {
            return GetParameterOperand(operandType, character.Param);
        }

        /// <summary>
        /// Multiplicative resist: both factors are combined and expressed as a percentage change.
        /// Example: StatusResist 0.5 and Neutral 0.2 give 0.5 × 0.8 × 100 − 100 = −60 before
        /// truncation to int.
        /// </summary>
        private static int GetStatusResistParameterOperandMul(BattleServer.Shared.Model.StatusType statusType, FinalParameter character) {
            return (int) (((((1f - character.StatusResist[(int) statusType]) * (1f - character.StatusResistNeutral[(int) statusType])) * 100f) - 100f));
        }

        /// <summary>
        /// Additive resist: the two values are summed as a percentage. Example: 0.3 and 0.1 give
        /// 40, truncated to int.
        /// </summary>
        private static int GetStatusResistParameterOperandAdd(BattleServer.Shared.Model.StatusType statusType, FinalParameter character) {
            return (int) ((character.StatusResist[(int) statusType] + character.StatusResistNeutral[(int) statusType]) * 100f);
        }

        /// <summary>
        /// Maps an operand type to an integer read from the final parameters. Float fields are
        /// truncated. Hate yields 0 here because it needs two characters. Types not listed yield 0.
        /// </summary>
        public static int GetParameterOperand(ParameterOperandType operandType, FinalParameter character) {
            switch (operandType) {
                case ParameterOperandType.Hp:
                    return character.Hp;

                case ParameterOperandType.HpPercent:
                    // The percentage is truncated: 37 of 120 HP gives 30.8, which becomes 30.
                    return (int) ((((float) character.Hp / (float) character.MaxHp) * 100f));

                case ParameterOperandType.MaxHp:
                    return character.MaxHp;

                case ParameterOperandType.Mp:
                    return character.Mp;

                case ParameterOperandType.MpPercent:
                    return (int) ((((float) character.Mp / (float) character.MaxMp) * 100f));

                case ParameterOperandType.MaxMp:
                    return character.MaxMp;

                case ParameterOperandType.PhyAtk:
                    return character.Atk;

                case ParameterOperandType.MagAtk:
                    return character.MAtk;

                case ParameterOperandType.PhyDef:
                    return character.Def;

                case ParameterOperandType.MagDef:
                    return character.MDef;

                case ParameterOperandType.Heal:
                    return character.MHeal;

                case ParameterOperandType.Agility:
                    return character.Speed;

                case ParameterOperandType.Hate:
                    return 0;

                case ParameterOperandType.Accu:
                    return (int) character.Accu;

                case ParameterOperandType.Dodge:
                    return (int) character.Dodge;

                case ParameterOperandType.Crit:
                    return (int) character.Crit;

                // Random gives a new roll on each evaluation, so each candidate or group member
                // gets its own value.
                case ParameterOperandType.Random:
                    return BattleServer.Shared.Util.Random.Range(0, 100);

                // Status ailments from Death to Delusion use the additive form; elemental,
                // physical and magic resists below use the multiplicative form.
                case ParameterOperandType.ResDeath:
                    return GetStatusResistParameterOperandAdd(BattleServer.Shared.Model.StatusType.Death, character);

                case ParameterOperandType.ResStone:
                    return GetStatusResistParameterOperandAdd(BattleServer.Shared.Model.StatusType.Stone, character);

                case ParameterOperandType.ResSleep:
                    return GetStatusResistParameterOperandAdd(BattleServer.Shared.Model.StatusType.Sleep, character);

                case ParameterOperandType.ResPoison:
                    return GetStatusResistParameterOperandAdd(BattleServer.Shared.Model.StatusType.Poison, character);

                case ParameterOperandType.ResConfusion:
                    return GetStatusResistParameterOperandAdd(BattleServer.Shared.Model.StatusType.Confusion, character);

                case ParameterOperandType.ResParalysis:
                    return GetStatusResistParameterOperandAdd(BattleServer.Shared.Model.StatusType.Paralysis, character);

                case ParameterOperandType.ResBlind:
                    return GetStatusResistParameterOperandAdd(BattleServer.Shared.Model.StatusType.Blind, character);

                case ParameterOperandType.ResSeal:
                    return GetStatusResistParameterOperandAdd(BattleServer.Shared.Model.StatusType.Seal, character);

                case ParameterOperandType.ResStun:
                    return GetStatusResistParameterOperandAdd(BattleServer.Shared.Model.StatusType.Stun, character);

                case ParameterOperandType.ResDelusion:
                    return GetStatusResistParameterOperandAdd(BattleServer.Shared.Model.StatusType.Delusion, character);

                case ParameterOperandType.ResFire:
                    return GetStatusResistParameterOperandMul(BattleServer.Shared.Model.StatusType.ResFire, character);

                case ParameterOperandType.ResWater:
                    return GetStatusResistParameterOperandMul(BattleServer.Shared.Model.StatusType.ResWater, character);

                case ParameterOperandType.ResEarth:
                    return GetStatusResistParameterOperandMul(BattleServer.Shared.Model.StatusType.ResEarth, character);

                case ParameterOperandType.ResWind:
                    return GetStatusResistParameterOperandMul(BattleServer.Shared.Model.StatusType.ResWind, character);

                case ParameterOperandType.ResCold:
                    return GetStatusResistParameterOperandMul(BattleServer.Shared.Model.StatusType.ResCold, character);

                case ParameterOperandType.ResThunder:
                    return GetStatusResistParameterOperandMul(BattleServer.Shared.Model.StatusType.ResThunder, character);

                case ParameterOperandType.ResLight:
                    return GetStatusResistParameterOperandMul(BattleServer.Shared.Model.StatusType.ResLight, character);

                case ParameterOperandType.ResDark:
                    return GetStatusResistParameterOperandMul(BattleServer.Shared.Model.StatusType.ResDark, character);

                case ParameterOperandType.ResPhy:
                    return GetStatusResistParameterOperandMul(BattleServer.Shared.Model.StatusType.ResPhy, character);

                case ParameterOperandType.ResMag:
                    return GetStatusResistParameterOperandMul(BattleServer.Shared.Model.StatusType.ResMag, character);
            }
            return 0;
        }

        private List<BattleCharacter> FilterResistCondition(ResistCondition condition, List<BattleCharacter> targets) {
            return this.FilterBattleCharactersFromOperator(condition.Operator, condition.Operand, targets, bc => {
                // Matches the split in GetParameterOperand: the same ten resist types use the
                // multiplicative form and all others the additive form.
                if ((((((condition.Status == StatusType.ResFire) || (condition.Status == StatusType.ResWater)) || ((condition.Status == StatusType.ResEarth) || (condition.Status == StatusType.ResWind))) || (((condition.Status == StatusType.ResCold) || (condition.Status == StatusType.ResThunder)) || ((condition.Status == StatusType.ResLight) || (condition.Status == StatusType.ResDark)))) || (condition.Status == StatusType.ResPhy)) || (condition.Status == StatusType.ResMag)) {
                    return GetStatusResistParameterOperandMul(condition.Status, bc.Model.Param);
                }
                return GetStatusResistParameterOperandAdd(condition.Status, bc.Model.Param);
            });
        }

        /// <summary>
        /// Builds and returns a new list; the input list is not changed. Min and Max keep every
        /// character tied at the extreme and ignore operandValue. Other operators keep the
        /// characters whose value passes the comparison with operandValue. Example: HP 30, 10, 10
        /// under Min keeps both 10s.
        /// </summary>
        private List<BattleCharacter> FilterBattleCharactersFromOperator(FilterOperatorType operatorType, int operandValue, List<BattleCharacter> targets, Func<BattleCharacter, int> getOperandValue) {
            // The starting value is int.MaxValue for Min and int.MinValue otherwise, so the first
            // candidate is always kept as the first extreme.
            int bestValue = (operatorType != FilterOperatorType.Min) ? int.MinValue : int.MaxValue;
            List<BattleCharacter> list = new List<BattleCharacter>();
            foreach (BattleCharacter character in targets) {
                int characterValue = getOperandValue(character);
                switch (operatorType) {
                    case FilterOperatorType.Min:
                        if (characterValue < bestValue) {
                            list.Clear();
                            list.Add(character);
                            bestValue = characterValue;
                        } else if (characterValue == bestValue) {
                            list.Add(character);
                        }
                        break;

                    case FilterOperatorType.Max:
                        if (characterValue > bestValue) {
                            list.Clear();
                            list.Add(character);
                            bestValue = characterValue;
                        } else if (characterValue == bestValue) {
                            list.Add(character);
                        }
                        break;

                    default:
                        if (FilterOperatorFunction(characterValue, operatorType, operandValue)) {
                            list.Add(character);
                        }
                        break;
                }
            }
            return list;
        }

        /// <summary>
        /// Operators not listed here, including Min and Max, return false.
        /// </summary>
        public static bool FilterOperatorFunction(int operand1, FilterOperatorType filterOperator, int operand2) {
            switch (filterOperator) {
                case FilterOperatorType.Equal:
                    if (operand1 == operand2) {
                        return true;
                    }
                    break;

                case FilterOperatorType.OrMore:
                    if (operand1 >= operand2) {
                        return true;
                    }
                    break;

                case FilterOperatorType.OrLess:
                    if (operand1 <= operand2) {
                        return true;
                    }
                    break;

                case FilterOperatorType.Larger:
                    if (operand1 > operand2) {
                        return true;
                    }
                    break;

                case FilterOperatorType.Smaller:
                    if (operand1 < operand2) {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Any operator other than Or and And makes operand2 replace the running result.
        /// </summary>
        private bool LogicalOperation(bool operand1, LogicalOperatorType operatorType, bool operand2) {
            if (operatorType == LogicalOperatorType.Or) {
                return (operand1 || operand2);
            }
            if (operatorType == LogicalOperatorType.And) {
                return (operand1 && operand2);
            }
            return operand2;
        }

        /// <summary>
        /// Pairs a skill with one of its SkillUse AI entries; a skill with several such entries
        /// gives several pairs.
        /// </summary>
        private struct AiCondition {
            public BattleSkill Skill;
            public SkillAi Ai;

            public AiCondition(BattleSkill skill, SkillAi ai) {
                this.Skill = skill;
                this.Ai = ai;
            }
        }
    }
}
