/*
 * Holds one combatant's battle state, built from player or monster parameters, and answers whether
 * it can act, cast a given skill or keep fighting. Update advances the command-stock timer and
 * expires timed plasmas on each tick, and returns the expired ones to the caller. UpdateParam
 * re-derives stats and intervals from abilities, then applies the wait modifiers of skills being
 * cast and the multipliers of held plasmas. The multi-link gauge fills through
 * ChargeMultiLinkGauge until it spawns this character's own plasma (MyPlasma). GetPlasmaPassTarget
 * then picks an ally to hand it to, using the plasma type and the allies' stats or needs.
 */
using System;
using System.Collections.Generic;
using App.Model.Master;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Util;
using Random = BattleServer.Shared.Util.Random;

namespace BattleServer.Shared.Model
{
    public class BattleCharacterModel
    {
        /// <summary>
        /// Ability and status container that the death, stone, skill-use and interval checks query;
        /// the player constructor may replace it with a base model's instance.
        /// </summary>
        public Abilities AbilityList;
        /// <summary>
        /// Skill slots, which may hold null entries; every loop over this list skips nulls.
        /// </summary>
        public List<BattleSkillModel> SkillList;

        public const int CommandStockMax = 1;
        /// <summary>
        /// Commands available to issue right now, capped at CommandStockMax; Update refills it one
        /// at a time after each full CommandInterval.
        /// </summary>
        public int CommandStock = CommandStockMax;

        /// <summary>
        /// Elapsed time toward the next auto attack; AutoAttackWait and
        /// GetNormalizeAutoAttackCounter read it against AutoAttackInterval.
        /// </summary>
        public float AutoAttackCounter;
        public float AbilitySlipCounter;

        /// <summary>
        /// Time accumulated toward the next command stock; Update clamps it to CommandInterval.
        /// </summary>
        public float CommandIntervalCounter;

        /// <summary>
        /// Multi-link charge, reset to 0 when a plasma is born; reaching 1 triggers a birth.
        /// </summary>
        public float PlasmaGauge;
        /// <summary>
        /// Plasma this character has generated and holds; while it is non-null,
        /// ChargeMultiLinkGauge adds no charge.
        /// </summary>
        public PlasmaParam MyPlasma;
        /// <summary>
        /// Timed plasmas held on this character; their count per type sets the stat multipliers in
        /// GetPlasmaValue, and Update expires them.
        /// </summary>
        public List<PlasmaParam> PlasmaList = new List<PlasmaParam>();

        public SkillTokenParams SkillTokens = new SkillTokenParams();

        /// <summary>
        /// クリティカルプラズマのみが生成
        /// </summary>
        private bool isCriticalPlasmaOnly;

        /// <summary>
        /// When baseModel is given, its counters, gauge and plasma state carry over, and its
        /// reference-type members (such as PlasmaList) are shared rather than rebuilt, so changes
        /// through either model affect both.
        /// </summary>
        public BattleCharacterModel(PlayerParameter playerParam, int group, int standPos, BattleCharacterModel baseModel = null)
        {
            this.Param = playerParam;
            GroupID = group;
            StandPosition = standPos;
            SkillList = new List<BattleSkillModel>();
            AbilityList = new Abilities();

            // インターバル算出
            AutoAttackInterval = CalculateAutoAttackInterval(this.Param.Speed);
            // GroupID must already be set here, because CalculateCommandInterval picks the player
            // or AI multiplier from it.
            CommandInterval = CalculateCommandInterval(AutoAttackInterval);

            if (baseModel != null)
            {
                AbilityList = baseModel.AbilityList;
                AutoAttackCounter = baseModel.AutoAttackCounter;
                AbilitySlipCounter = baseModel.AbilitySlipCounter;
                CommandIntervalCounter = baseModel.CommandIntervalCounter;
                CommandStock = baseModel.CommandStock;
                PlasmaGauge = baseModel.PlasmaGauge;
                PlasmaList = baseModel.PlasmaList;
                MyPlasma = baseModel.MyPlasma;
                SkillTokens = baseModel.SkillTokens;
            }
        }

        public BattleCharacterModel(MonsterParameter monsterParam, int group, int standPos)
        {
            GroupID = group;
            StandPosition = standPos;
            this.Param = monsterParam;
            SkillList = new List<BattleSkillModel>();
            AbilityList = new Abilities();

            // インターバル算出
            AutoAttackInterval = CalculateAutoAttackInterval(this.Param.Speed);
            CommandInterval = CalculateCommandInterval(AutoAttackInterval);
        }

        /// <summary>
        /// Builds the monster's parameters from master data and the drop rarity, then tags them
        /// with the owning user ID.
        /// </summary>
        public BattleCharacterModel(App.Model.Master.Monster monster, int group, int standPos, int userID, RarityType dropRarity)
        {
            GroupID = group;
            StandPosition = standPos;
            this.Param = new MonsterParameter(monster, dropRarity);
            this.Param.UserID = userID;
            SkillList = new List<BattleSkillModel>();
            AbilityList = new Abilities();

            // インターバル算出
            AutoAttackInterval = CalculateAutoAttackInterval(this.Param.Speed);
            CommandInterval = CalculateCommandInterval(AutoAttackInterval);
        }

        public FinalParameter Param { get; set; }

        public int GroupID { get; set; }
        public int StandPosition { get; set; }

        public float AutoAttackInterval { get; protected set; }
        public float CommandInterval { get; protected set; }

        /// <summary>
        /// Time left before the next auto attack.
        /// </summary>
        public float AutoAttackWait { get { return AutoAttackInterval - AutoAttackCounter; } }

        /// <summary>
        /// クリティカルプラズマのみが生成．
        /// </summary>
        public bool IsCriticalPlasmaOnly
        {
            get { return isCriticalPlasmaOnly; }
            set { isCriticalPlasmaOnly = value; }
        }

        public bool IsEnemy(BattleCharacterModel t)
        {
            // Any character whose group differs counts as an enemy; equal groups are allies,
            // including this character itself.
            return (t.GroupID != GroupID);
        }

        public bool IsDead()
        {
            // A character is dead either from HP at or below zero or from carrying a Death status,
            // even with HP left.
            if (Param.Hp <= 0)
            {
                return true;
            }
            if (AbilityList.GetAbility(StatusType.Death) != null)
            {
                return true;
            }
            return false;
        }

        public bool CanBattle()
        {
            if (IsDead())
            {
                return false;
            }
            // Stone leaves a character alive but out of the fight.
            if (AbilityList.GetAbility(StatusType.Stone) != null)
            {
                return false;
            }
            return true;
        }

        public float GetNormalizeAutoAttackCounter()
        {
            return AutoAttackCounter / AutoAttackInterval;
        }

        /// <summary>
        /// Returns 0 while a stock is available; otherwise it returns the time left until the next
        /// stock, e.g. 2.0 interval minus 1.5 elapsed gives 0.5.
        /// </summary>
        public float GetCommandWait()
        {
            if (CommandStock > 0)
            {
                return 0;
            }
            return CommandInterval - CommandIntervalCounter;
        }

        /// <summary>
        /// The character is free to receive a command only with a stock in hand, no skill mid-cast,
        /// alive, and with abilities that allow skill use.
        /// </summary>
        public bool IsFree()
        {
            if (CommandStock == 0)
            {
                return false;
            }
            if (IsAction())
            {
                return false;
            }
            if (IsDead())
            {
                return false;
            }
            if (AbilityList.CanUseSkill() == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The checks run in order: MP cost, skill-token cost, the slot's own readiness, then
        /// ability vetoes. A skill not open by default also needs a release ability for its id. A
        /// cost of 0 skips its check.
        /// </summary>
        public bool IsFreeSkill(BattleSkillModel skill)
        {
            // MPが足りない場合は選択不可
            if (skill.Data.mp > 0 && Param.Mp < skill.Data.mp)
            {
                return false;
            }

            // SP溜まっていない場合は選択不可
            if (skill.Data.skill_token_cost > 0 && this.SkillTokens.Count < skill.Data.skill_token_cost)
            {
                return false;
            }

            if (!skill.IsFree())
            {
                return false;
            }
            if (!AbilityList.OnSkillUse(this, skill))
            {
                return false;
            }
            // 特性で有効かどうかの処理
            if (skill.Data.IsOpen == false)
            {
                // 更に制約解放系特性で有効化されているのか
                if (AbilityList.CanUseBySkillReleaseAbility(skill.Data.id) == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 発動中か
        /// </summary>
        /// <returns></returns>
        public bool IsAction()
        {
            // The character counts as acting while any non-null skill is still in its cast wait.
            foreach (var skill in SkillList)
            {
                if (skill == null)
                {
                    continue;
                }
                if (skill.IsUsing())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Restores full command stock, zeroes every timer and clears each skill's cast and cool
        /// waits.
        /// </summary>
        public void InitWaitTime()
        {
            CommandStock = CommandStockMax;
            CommandIntervalCounter = 0f;

            AutoAttackCounter = 0f;
            AbilitySlipCounter = 0f;

            foreach (var skill in SkillList)
            {
                if (skill != null)
                {
                    skill.ClearWaitTime();
                }
            }
        }

        /// <summary>
        /// Command stock: with interval 2 and counter 1.5, a delta of 0.7 clamps the counter to
        /// exactly 2. Exact equality then holds, so the stock goes from 0 to 1 and the counter
        /// restarts at 0. While the stock is full, the counter stays pinned at the interval.
        /// </summary>
        public List<PlasmaParam> Update(float deltaTime)
        {
            // 命令ストックインターバル
            CommandIntervalCounter = Math.Min(CommandIntervalCounter + deltaTime, CommandInterval);
            if (CommandStock < CommandStockMax && CommandIntervalCounter == CommandInterval)
            {
                CommandStock = Math.Min(CommandStock + 1, CommandStockMax);
                CommandIntervalCounter = 0f;
            }

            // 経過したプラズマをリストアップ
            var plasmas = new List<PlasmaParam>();
            // Each held plasma's TimeLimit is decremented in place, so the change persists on the
            // shared objects; those reaching zero or below are collected for the caller before
            // removal.
            foreach (var plasma in PlasmaList)
            {
                plasma.TimeLimit -= deltaTime;
                if (plasma.TimeLimit <= 0f)
                {
                    plasmas.Add(plasma);
                }
            }
            // 経過したプラズマの削除
            PlasmaList.RemoveAll(a => a.TimeLimit <= 0f);

            // 自分のプラズマチェック
            if (MyPlasma != null && MyPlasma.TimeLimit <= 0f)
            {
                MyPlasma = null;
            }

            return plasmas;
        }

        /// <summary>
        /// Returns the stat multiplier from held plasmas of the given type. The config's GetPow is
        /// indexed by count minus one, so two AtkPhy plasmas read index 1. With none held, or for
        /// types without a curve, the multiplier is a neutral 1.
        /// </summary>
        public float GetPlasmaValue(PlasmaType type)
        {
            var count = PlasmaList.FindAll(a => a.Type == type).Count;

            if (count <= 0)
            {
                return 1f;
            }

            var tempIndex = count - 1;
            switch (type)
            {
                case PlasmaType.AtkPhy:
                    return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.multiLinkConfig.attackPhysical.GetPow(tempIndex);
                case PlasmaType.AtkMag:
                    return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.multiLinkConfig.attackMagic.GetPow(tempIndex);
                case PlasmaType.Heal:
                    return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.multiLinkConfig.healMagic.GetPow(tempIndex);
                case PlasmaType.Crit:
                    return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.multiLinkConfig.critical.GetPow(tempIndex);
                default:
                    return 1f;
            }
        }

        /// <summary>
        /// Removes every held Crit plasma and returns one Crit entry per removed plasma, leaving
        /// other types in place. The loop walks backward so RemoveAt never shifts an unvisited
        /// index. TimeLimit is zeroed first so any other holder of the same object sees it as
        /// expired.
        /// </summary>
        public List<PlasmaType> ConsumePlasma()
        {
            var returnValue = new List<PlasmaType>();

            // クリティカルのみなら消費
            for (var i = PlasmaList.Count - 1; i >= 0; i--)
            {
                if (PlasmaList[i].Type != PlasmaType.Crit)
                {
                    continue;
                }
                returnValue.Add(PlasmaList[i].Type);
                PlasmaList[i].TimeLimit = 0f;
                PlasmaList.RemoveAt(i);
            }

            return returnValue;
        }

        /// <summary>
        /// パラメータの更新
        /// </summary>
        /// <param name="abilities"></param>
        public void UpdateParam(Abilities abilities)
        {
            // Base stats are refreshed first. The intervals are then recomputed because Speed may
            // have changed, and the skill and plasma adjustments below are layered on top of the
            // refreshed values.
            Param.UpdateParam(abilities);

            // インターバル再算出
            AutoAttackInterval = CalculateAutoAttackInterval(this.Param.Speed);
            CommandInterval = CalculateCommandInterval(AutoAttackInterval);

            // アクション中のスキルによるパラメータ変動を更新
            foreach (var skill in this.SkillList)
            {
                if (skill == null)
                {
                    continue;
                }
                // Only skills still in their cast wait apply their wait-time parameter changes.
                if (!skill.IsUsing())
                {
                    continue;
                }
                foreach (var param in skill.Data.wait.parameters)
                {
                    switch (param.status)
                    {
                        // 特殊系
                        case StatusType.DefPhyUp:
                            {
                                // Multiply then add, with each part truncated to int: Def 105 with
                                // mul 1.5 gives 157, and an add of 10.4 contributes 10, for a
                                // total of 167.
                                Param.Def = (int)(Param.Def * param.mul);
                                Param.Def += (int)param.add;

                                break;
                            }
                        case StatusType.DefMagUp:
                            {
                                Param.MDef = (int)(Param.MDef * param.mul);
                                Param.MDef += (int)param.add;

                                break;
                            }

                        // パラメータ増減系
                        case StatusType.ResDeath:
                            {
                                // StatusResist is indexed by the numeric value of the StatusType
                                // itself.
                                CalcActionWaitParam(ref Param.StatusResist[(int)StatusType.ResDeath], param);

                                break;
                            }
                        case StatusType.ResStone:
                            {
                                CalcActionWaitParam(ref Param.StatusResist[(int)StatusType.ResStone], param);
                                // Stone resistance also drives the Petrification entry with the
                                // same modifier.
                                CalcActionWaitParam(ref Param.StatusResist[(int)StatusType.Petrification], param);

                                break;
                            }
                        case StatusType.ResSleep:
                            {
                                CalcActionWaitParam(ref Param.StatusResist[(int)StatusType.ResSleep], param);

                                break;
                            }
                        case StatusType.ResPoison:
                            {
                                CalcActionWaitParam(ref Param.StatusResist[(int)StatusType.ResPoison], param);
                                // Poison resistance also drives the ResVirus and Venom entries.
                                CalcActionWaitParam(ref Param.StatusResist[(int)StatusType.ResVirus], param);
                                CalcActionWaitParam(ref Param.StatusResist[(int)StatusType.Venom], param);

                                break;
                            }
                        case StatusType.ResConfusion:
                            {
                                CalcActionWaitParam(ref Param.StatusResist[(int)StatusType.ResConfusion], param);

                                break;
                            }
                        case StatusType.ResParalysis:
                            {
                                CalcActionWaitParam(ref Param.StatusResist[(int)StatusType.ResParalysis], param);

                                break;
                            }
                        case StatusType.ResBlind:
                            {
                                CalcActionWaitParam(ref Param.StatusResist[(int)StatusType.ResBlind], param);

                                break;
                            }
                        case StatusType.ResSeal:
                            {
                                CalcActionWaitParam(ref Param.StatusResist[(int)StatusType.ResSeal], param);

                                break;
                            }
                        case StatusType.ResStun:
                            {
                                CalcActionWaitParam(ref Param.StatusResist[(int)StatusType.ResStun], param);

                                break;
                            }
                        case StatusType.ResDelusion:
                            {
                                CalcActionWaitParam(ref Param.StatusResist[(int)StatusType.ResDelusion], param);

                                break;
                            }

                        // 属性状態異常抵抗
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
                            {
                                // For these elemental and physical/magical resistances, the
                                // parameter's own status selects the array slot.
                                CalcActionWaitParam(ref Param.StatusResist[(int)param.status], param);

                                break;
                            }
                    }
                }
            }

            // プラズマゲージによるパラメータ変動を更新
            Param.Atk = (int)(Param.Atk * GetPlasmaValue(PlasmaType.AtkPhy));
            Param.MAtk = (int)(Param.MAtk * GetPlasmaValue(PlasmaType.AtkMag));
            Param.MHeal = (int)(Param.MHeal * GetPlasmaValue(PlasmaType.Heal));
        }

        /// <summary>
        /// スキルのパラメータ変動を計算するための関数
        /// </summary>
        /// <param name="value"></param>
        /// <param name="waitParam"></param>
        private void CalcActionWaitParam(ref float value, App.Model.Master.Skill.ActionWait.Parameter waitParam)
        {
            // Multiplies before adding, e.g. 0.2 with mul 1.5 and add 0.1 becomes 0.4.
            value = value * waitParam.mul;
            value = value + waitParam.add;
        }

        /// <summary>
        /// オートアタックのインターバル算出
        /// battle_wait:time / (素早さ + battle_wait:speed) / battle_wait:sub * 30 / 1000
        /// </summary>
        /// <param name="speed">Param.Speed</param>
        /// <returns></returns>
        private float CalculateAutoAttackInterval(int speed)
        {
            var config = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config;
            // Worked example with time 10000, speed 80, config speed 20 and sub 1: 10000 / 100 / 1
            // * 30 / 1000 gives 3 seconds. Higher speed shortens the interval, and abilities may
            // then adjust the result.
            float interval = config.battleWait.time / ((float)speed + config.battleWait.speed) / config.battleWait.sub * 30 / 1000f;
            return AbilityList.OnCalcAutoAttackInterval(interval);
        }

        /// <summary>
        /// コマンドストックのインターバル算出
        /// プレイヤーと敵で早さが違う時があるため，各々で算出する．
        /// </summary>
        /// <param name="autoAttackInterval"></param>
        /// <returns></returns>
        private float CalculateCommandInterval(float autoAttackInterval)
        {
            // Players and AI characters scale the same auto-attack interval by separate config
            // factors.
            if (GroupID == Const.PlayerGroupID)
            {
                return autoAttackInterval * SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.commandInterval.cmd;
            }
            return autoAttackInterval * SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.commandInterval.ai;
        }

        /// <summary>
        /// 状態異常の軽減率計算
        /// </summary>
        public void CalculateStatusCastTime()
        {
            // Each non-null skill's status-based cast and cool rates are recomputed from a base of
            // 1 through the ability hooks, and these feed BattleSkillModel.CastTime and CoolTime.
            SkillList.ForEach(a =>
                              {
                                  if (a != null)
                                  {
                                      a.StatusCastTimeSavingRate = AbilityList.OnCalcCastTimeSavingRate(1f, a);
                                  }
                              });
            SkillList.ForEach(a =>
                              {
                                  if (a != null)
                                  {
                                      a.StatusCoolTimeSavingRate = AbilityList.OnCalcCoolTimeSavingRate(1f, a);
                                  }
                              });
        }

        /// <summary>
        /// 渡されたplasmaを取得
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public PlasmaParam FindPassedPlasma(PlasmaType type)
        {
            // Returns the first held plasma of that type, or null when none matches.
            return PlasmaList.Find(a => a.Type == type);
        }

        /// <summary>
        /// multiLinkGaugeチャージ
        /// </summary>
        /// <returns>プラズマの発生。発生しないならNone</returns>
        public PlasmaType ChargeMultiLinkGauge()
        {
            // 所持中なら無条件で弾く
            if (this.MyPlasma != null)
            {
                return PlasmaType.None;
            }

            // The config maps a random draw to a charge amount, and the passive charge bonus is
            // added on every call.
            PlasmaGauge += SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.multiLinkConfig.charge.GetValue(Random.Value);
            // ゲージチャージアップ特性
            PlasmaGauge += Param.PassivePlasmaCharge;

            if (PlasmaGauge >= 1f)
            {
                // The birth resets the gauge to 0 and sets MyPlasma, which blocks further charging
                // until it is cleared.
                return BirthPlasma(BirthPlasmaType()).Type;
            }
            return PlasmaType.None;
        }

        /// <summary>
        /// マルチリンクを生成する．
        /// </summary>
        /// <returns></returns>
        public PlasmaParam BirthPlasma(PlasmaType type)
        {
            // Replaces any existing MyPlasma without checking it.
            PlasmaGauge = 0f;
            MyPlasma = new PlasmaParam(type);
            return MyPlasma;
        }

        /// <summary>
        /// 生成されるプラズマのタイプを決定する．
        /// </summary>
        /// <returns></returns>
        private PlasmaType BirthPlasmaType()
        {
            // The critical-only flag bypasses the weighted draw entirely.
            if (IsCriticalPlasmaOnly)
            {
                return PlasmaType.Crit;
            }

            // Each attack or heal plasma's weight is the product of the other two stats raised to
            // a config exponent. A high Atk therefore raises the AtkMag and Heal weights, not the
            // AtkPhy weight.
            float probAtkPhy =
                (float)Math.Pow(Param.MAtk * Param.MHeal, SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.multiLinkConfig.attackPhysical.birth);
            float probAtkMag =
                (float)Math.Pow(Param.Atk * Param.MHeal, SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.multiLinkConfig.attackMagic.birth);
            float probHeal =
                (float)Math.Pow(Param.Atk * Param.MAtk, SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.multiLinkConfig.healMagic.birth);
            float probCrit = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.multiLinkConfig.critical.birth;
            float probHpHeal = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.multiLinkConfig.hpHeal.birth;
            float probMpHeal = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.multiLinkConfig.mpHeal.birth;
            float probSpCharge = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.multiLinkConfig.spCharge.birth;

            // パッシブ系倍率
            probAtkPhy *= Param.PassivePlasmaMul[PlasmaType.AtkPhy];
            probAtkPhy += Param.PassivePlasmaAdd[PlasmaType.AtkPhy];
            probAtkMag *= Param.PassivePlasmaMul[PlasmaType.AtkMag];
            probAtkMag += Param.PassivePlasmaAdd[PlasmaType.AtkMag];
            probHeal *= Param.PassivePlasmaMul[PlasmaType.Heal];
            probHeal += Param.PassivePlasmaAdd[PlasmaType.Heal];
            probCrit *= Param.PassivePlasmaMul[PlasmaType.Crit];
            probCrit += Param.PassivePlasmaAdd[PlasmaType.Crit];
            probHpHeal *= Param.PassivePlasmaMul[PlasmaType.HpHeal];
            probHpHeal += Param.PassivePlasmaAdd[PlasmaType.HpHeal];
            probMpHeal *= Param.PassivePlasmaMul[PlasmaType.MpHeal];
            probMpHeal += Param.PassivePlasmaAdd[PlasmaType.MpHeal];
            probSpCharge *= Param.PassivePlasmaMul[PlasmaType.SpCharge];
            probSpCharge += Param.PassivePlasmaAdd[PlasmaType.SpCharge];

            float total = probAtkPhy + probAtkMag + probHeal + probCrit + probHpHeal + probMpHeal + probSpCharge;
            // Weighted draw: Random.Value scaled by the total, with each weight subtracted in
            // order until the value goes negative. With weights 2, 1, 1 and the rest 0, a draw of
            // 0.6 gives 2.4. Subtracting 2 leaves 0.4, then subtracting 1 leaves -0.6, so AtkMag
            // is chosen.
            float prob = Random.Value * total;

            prob -= probAtkPhy;
            if (prob < 0f)
            {
                return PlasmaType.AtkPhy;
            }
            prob -= probAtkMag;
            if (prob < 0f)
            {
                return PlasmaType.AtkMag;
            }
            prob -= probHeal;
            if (prob < 0f)
            {
                return PlasmaType.Heal;
            }
            prob -= probCrit;
            if (prob < 0f)
            {
                return PlasmaType.Crit;
            }
            prob -= probHpHeal;
            if (prob < 0f)
            {
                return PlasmaType.HpHeal;
            }
            prob -= probMpHeal;
            if (prob < 0f)
            {
                return PlasmaType.MpHeal;
            }
            // SpCharge takes whatever remains after the other six, including the case where all
            // other weights are 0.
            return PlasmaType.SpCharge;
        }

        public BattleCharacterModel GetPlasmaPassTarget(List<BattleCharacterModel> characters)
        {
            BattleCharacterModel target = null;

            // Without a held plasma there is nothing to pass, so the result is null.
            if (MyPlasma == null)
            {
                return null;
            }

            BattleCharacterModel maxAtkPhy = null;
            BattleCharacterModel maxAtkMag = null;
            BattleCharacterModel maxMHeal = null;

            foreach (var character in characters)
            {
                if (this == character)
                {
                    continue;
                }
                if (IsEnemy(character))
                {
                    continue;
                }
                if (character.IsDead())
                {
                    continue;
                }
                // Offline allies count at half their stat, so an online Atk 100 beats an offline
                // Atk 180 (90). Comparisons are strict, so ties keep the earlier ally in the list.
                var onlineRate = character.Param.IsOnline ? 1f : 0.5f;
                if (maxAtkPhy == null)
                {
                    maxAtkPhy = character;
                }
                else
                {
                    float maxOnlineRate = maxAtkPhy.Param.IsOnline ? 1f : 0.5f;
                    if (character.Param.Atk * onlineRate > maxAtkPhy.Param.Atk * maxOnlineRate)
                    {
                        maxAtkPhy = character;
                    }
                }
                if (maxAtkMag == null)
                {
                    maxAtkMag = character;
                }
                else
                {
                    float maxOnlineRate = maxAtkMag.Param.IsOnline ? 1f : 0.5f;
                    if (character.Param.MAtk * onlineRate > maxAtkMag.Param.MAtk * maxOnlineRate)
                    {
                        maxAtkMag = character;
                    }
                }
                if (maxMHeal == null)
                {
                    maxMHeal = character;
                }
                else
                {
                    float maxOnlineRate = maxMHeal.Param.IsOnline ? 1f : 0.5f;
                    if (character.Param.MHeal * onlineRate > maxMHeal.Param.MHeal * maxOnlineRate)
                    {
                        maxMHeal = character;
                    }
                }
            }

            switch (MyPlasma.Type)
            {
                case PlasmaType.AtkPhy:
                    target = maxAtkPhy;
                    break;
                case PlasmaType.AtkMag:
                    target = maxAtkMag;
                    break;
                case PlasmaType.Heal:
                    target = maxMHeal;
                    break;
                case PlasmaType.Crit:
                    // Crit goes with even odds to either the physical or the magical attack
                    // leader.
                    target = Random.Value < 0.5f ? maxAtkPhy : maxAtkMag;
                    break;
                case PlasmaType.HpHeal:
                    target = GetPlasmaPassTargetHpHeal(characters);
                    break;
                case PlasmaType.MpHeal:
                    target = GetPlasmaPassTargetMpHeal(characters);
                    break;
                case PlasmaType.SpCharge:
                    target = GetPlasmaPassTargetSpCharge(characters);
                    break;
            }
            // Null when no living ally other than self exists, or for a plasma type not handled
            // above.
            return target;
        }

        private BattleCharacterModel GetPlasmaPassTargetHpHeal(List<BattleCharacterModel> characters)
        {
            BattleCharacterModel options = null;
            var val = float.MaxValue;
            foreach (var character in characters)
            {
                if (this == character)
                {
                    continue;
                }
                if (IsEnemy(character))
                {
                    continue;
                }
                if (character.IsDead())
                {
                    continue;
                }
                // Allies already at full HP are skipped; among the rest, the lowest HP ratio wins,
                // so 50/200 (0.25) beats 30/100 (0.3). Ties keep the earlier ally.
                if (character.Param.Hp == character.Param.MaxHp)
                {
                    continue;
                }
                var current = (float)character.Param.Hp / character.Param.MaxHp;
                if (options == null || val > current)
                {
                    options = character;
                    val = current;
                }
            }
            return options;
        }

        private BattleCharacterModel GetPlasmaPassTargetMpHeal(List<BattleCharacterModel> characters)
        {
            BattleCharacterModel options = null;
            float val = float.MaxValue;
            foreach (var character in characters)
            {
                if (this == character)
                {
                    continue;
                }
                if (IsEnemy(character))
                {
                    continue;
                }
                if (character.IsDead())
                {
                    continue;
                }
                // Same rule as the HP case, applied to MP: full-MP allies are skipped, and the
                // lowest MP ratio wins.
                if (character.Param.Mp == character.Param.MaxMp)
                {
                    continue;
                }
                var current = (float)character.Param.Mp / character.Param.MaxMp;
                if (options == null || val > current)
                {
                    options = character;
                    val = current;
                }
            }
            return options;
        }

        private BattleCharacterModel GetPlasmaPassTargetSpCharge(List<BattleCharacterModel> characters)
        {
            var noArtifact = true;
            var options = new List<BattleCharacterModel>();
            foreach (var character in characters)
            {
                if (this == character)
                {
                    continue;
                }
                if (IsEnemy(character))
                {
                    continue;
                }
                if (character.IsDead())
                {
                    continue;
                }
                // An ally is added once per artifact skill that is idle but still cooling down, so
                // an ally with two such skills has twice the chance of being picked.
                foreach (var skill in character.SkillList)
                {
                    if (skill == null)
                    {
                        continue;
                    }
                    if (skill.Data.use_type != App.Model.Master.Skill.SkillUseType.artifact)
                    {
                        continue;
                    }
                    noArtifact = false;
                    if (!skill.IsUsing() && skill.CoolWait > 0)
                    {
                        options.Add(character);
                    }
                }
            }
            if (options.Count == 0)
            {
                // If no living ally has any artifact skill, the plasma stays with this character.
                // If allies have artifacts but none is cooling down, there is no target.
                if (noArtifact)
                {
                    return this;
                }
                return null;
            }
            return options[Random.Range(0, options.Count)];
        }
    }
}
