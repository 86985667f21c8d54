/*
 * Builds a character's battle stats from a user's job, job level, equipped artifacts, artifact
 * series bonuses and passive skills, and exposes them through typed properties. Create makes a new
 * instance and runs CalcParams, which adds into the instance's own BasicStatus and Resistance, so
 * any values already present are kept and built upon. CalcParams works in a fixed order: job
 * values, collection of passive skills, artifact stats with the dual-weapon cut, passive
 * multipliers scaled by the totals so far, then flat passive bonuses. The properties are thin
 * views over the two stat objects, and the whole-number ones truncate the stored floats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JsonFx;
using App.Model.Artifact;
using App.Model.Users;

using BattleServer.Shared.Logic;

namespace App.Model
{
    /// <summary>
    /// 戦闘パラメータ
    /// </summary>
    public class BattleParams : ModelBase
    {
        /// <summary>
        /// 基礎ステータス
        /// </summary>
        [JsonName(Name = "bs")]
        public BasicStatus basicStatus = new BasicStatus();

        /// <summary>
        /// 耐性ステータス
        /// </summary>
        [JsonName(Name = "re")]
        public Resistance resistance = new Resistance();

        /// <summary>
        /// HP
        /// </summary>
        public Int32 hp
        {
            // The getter truncates the stored float toward zero, so 1234.9 reads as 1234, and the
            // setter stores the int back as a float. The other Int32 stat properties below work
            // the same way.
            get
            {
                return (Int32)this.basicStatus.hp;
            }
            set
            {
                this.basicStatus.hp = value;
            }
        }

        /// <summary>
        /// MP
        /// </summary>
        public Int32 mp
        {
            get
            {
                return (Int32)this.basicStatus.mp;
            }
            set
            {
                this.basicStatus.mp = value;
            }
        }

        /// <summary>
        /// 物理攻撃力
        /// </summary>
        public Int32 attack
        {
            get
            {
                return (Int32)this.basicStatus.attack_physical;
            }
            set
            {
                this.basicStatus.attack_physical = value;
            }
        }

        /// <summary>
        /// 魔法攻撃力
        /// </summary>
        public Int32 magic
        {
            get
            {
                return (Int32)this.basicStatus.attack_magic;
            }
            set
            {
                this.basicStatus.attack_magic = value;
            }
        }

        /// <summary>
        /// 物理防御力
        /// </summary>
        public Int32 def_p
        {
            get
            {
                return (Int32)this.basicStatus.defance_physical;
            }
            set
            {
                this.basicStatus.defance_physical = value;
            }
        }

        /// <summary>
        /// 魔法防御力
        /// </summary>
        public Int32 def_m
        {
            get
            {
                return (Int32)this.basicStatus.defance_magic;
            }
            set
            {
                this.basicStatus.defance_magic = value;
            }
        }

        /// <summary>
        /// 回復力
        /// </summary>
        public Int32 heal
        {
            get
            {
                return (Int32)this.basicStatus.heal_magic;
            }
            set
            {
                this.basicStatus.heal_magic = value;
            }
        }

        /// <summary>
        /// 素早さ
        /// </summary>
        public Int32 speed
        {
            get
            {
                return (Int32)this.basicStatus.speed;
            }
            set
            {
                this.basicStatus.speed = value;
            }
        }

        /// <summary>
        /// 回避係数
        /// </summary>
        public Single dodge
        {
            // Dodge, critical and accuracy keep their fractional part because they are exposed as
            // Single.
            get
            {
                return this.basicStatus.dodge;
            }
            set
            {
                this.basicStatus.dodge = value;
            }
        }

        /// <summary>
        /// クリティカル係数
        /// </summary>
        public Single critical
        {
            get
            {
                return this.basicStatus.critical;
            }
            set
            {
                this.basicStatus.critical = value;
            }
        }

        /// <summary>
        /// 命中係数
        /// </summary>
        public Single accuracy
        {
            get
            {
                return this.basicStatus.accuracy;
            }
            set
            {
                this.basicStatus.accuracy = value;
            }
        }

        /// <summary>
        /// 死亡耐性
        /// </summary>
        public Single resistance_death
        {
            // Each resistance property reads and writes a field of the resistance object directly
            // and holds no value of its own.
            get
            {
                return this.resistance.resistance_death;
            }
            set
            {
                this.resistance.resistance_death = value;
            }
        }

        /// <summary>
        /// 石化耐性
        /// </summary>
        public Single resistance_petrification
        {
            get
            {
                return this.resistance.resistance_stone; // resistance_stoneと同義
            }
            set
            {
                this.resistance.resistance_stone = value; // resistance_stoneと同義
            }
        }

        /// <summary>
        /// 睡眠耐性
        /// </summary>
        public Single resistance_sleep
        {
            get
            {
                return this.resistance.resistance_sleep;
            }
            set
            {
                this.resistance.resistance_sleep = value;
            }
        }

        /// <summary>
        /// 毒耐性
        /// </summary>
        public Single resistance_poison
        {
            // resistance_virus maps to this same field, so setting either property changes both.
            get
            {
                return this.resistance.resistance_poison;
            }
            set
            {
                this.resistance.resistance_poison = value;
            }
        }

        /// <summary>
        /// 混乱耐性
        /// </summary>
        public Single resistance_confuse
        {
            get
            {
                return this.resistance.resistance_confusion; // resistance_confusionと同義
            }
            set
            {
                this.resistance.resistance_confusion = value; // resistance_confusionと同義
            }
        }

        /// <summary>
        /// ウィルス耐性
        /// </summary>
        public Single resistance_virus
        {
            get
            {
                return this.resistance.resistance_poison; // resistance_poisonと同義
            }
            set
            {
                this.resistance.resistance_poison = value; // resistance_poisonと同義
            }
        }

        /// <summary>
        /// 麻痺耐性
        /// </summary>
        public Single resistance_paralyses
        {
            get
            {
                return this.resistance.resistance_paralyses;
            }
            set
            {
                this.resistance.resistance_paralyses = value;
            }
        }

        /// <summary>
        /// 盲目耐性
        /// </summary>
        public Single resistance_blind
        {
            get
            {
                return this.resistance.resistance_blind;
            }
            set
            {
                this.resistance.resistance_blind = value;
            }
        }

        /// <summary>
        /// 沈黙耐性
        /// </summary>
        public Single resistance_silence
        {
            get
            {
                return this.resistance.resistance_seal; // resistance_sealと同義
            }
            set
            {
                this.resistance.resistance_seal = value; // resistance_sealと同義
            }
        }

        /// <summary>
        /// 封印耐性
        /// </summary>
        public Single resistance_seal
        {
            // resistance_silence maps to this same field, so both properties always return the
            // same value.
            get
            {
                return this.resistance.resistance_seal;
            }
            set
            {
                this.resistance.resistance_seal = value;
            }
        }

        /// <summary>
        /// 乗速耐性
        /// </summary>
        public Single resistance_stun
        {
            get
            {
                return this.resistance.resistance_stun; // resistance_stunと同義
            }
            set
            {
                this.resistance.resistance_stun = value; // resistance_stunと同義
            }
        }

        /// <summary>
        /// 魅了耐性
        /// </summary>
        public Single resistance_delusion
        {
            get
            {
                return this.resistance.resistance_delusion;
            }
            set
            {
                this.resistance.resistance_delusion = value;
            }
        }

        /// <summary>
        /// [火]耐性
        /// </summary>
        public Single resistance_elem_fire
        {
            // The element resistances map to fields of the same name, except saint, which uses
            // resistance_elem_light.
            get
            {
                return this.resistance.resistance_elem_fire;
            }
            set
            {
                this.resistance.resistance_elem_fire = value;
            }
        }

        /// <summary>
        /// [水]耐性
        /// </summary>
        public Single resistance_elem_water
        {
            get
            {
                return this.resistance.resistance_elem_water;
            }
            set
            {
                this.resistance.resistance_elem_water = value;
            }
        }

        /// <summary>
        /// [土]耐性
        /// </summary>
        public Single resistance_elem_earth
        {
            get
            {
                return this.resistance.resistance_elem_earth;
            }
            set
            {
                this.resistance.resistance_elem_earth = value;
            }
        }

        /// <summary>
        /// [風]耐性
        /// </summary>
        public Single resistance_elem_wind
        {
            get
            {
                return this.resistance.resistance_elem_wind;
            }
            set
            {
                this.resistance.resistance_elem_wind = value;
            }
        }

        /// <summary>
        /// [冷]耐性
        /// </summary>
        public Single resistance_elem_cold
        {
            get
            {
                return this.resistance.resistance_elem_cold;
            }
            set
            {
                this.resistance.resistance_elem_cold = value;
            }
        }

        /// <summary>
        /// [雷]耐性
        /// </summary>
        public Single resistance_elem_thunder
        {
            get
            {
                return this.resistance.resistance_elem_thunder;
            }
            set
            {
                this.resistance.resistance_elem_thunder = value;
            }
        }

        /// <summary>
        /// [聖]耐性
        /// </summary>
        public Single resistance_elem_saint
        {
            get
            {
                return this.resistance.resistance_elem_light; // resistance_elem_lightと同義
            }
            set
            {
                this.resistance.resistance_elem_light = value; // resistance_elem_lightと同義
            }
        }

        /// <summary>
        /// [闇]耐性
        /// </summary>
        public Single resistance_elem_dark
        {
            get
            {
                return this.resistance.resistance_elem_dark;
            }
            set
            {
                this.resistance.resistance_elem_dark = value;
            }
        }

        /// <summary>
        /// 物理[攻]耐性
        /// </summary>
        public Single resistance_attack
        {
            // resistance_attack and resistance_magic use the fields resistance_phy and
            // resistance_mag.
            get
            {
                return this.resistance.resistance_phy;
            }
            set
            {
                this.resistance.resistance_phy = value;
            }
        }

        /// <summary>
        /// 魔法[攻]耐性
        /// </summary>
        public Single resistance_magic
        {
            get
            {
                return this.resistance.resistance_mag;
            }
            set
            {
                this.resistance.resistance_mag = value;
            }
        }

        /// <summary>
        /// 物[攻下]耐性
        /// </summary>
        public Single resistance_phy_atk_down
        {
            // The stat-down resistances from here through resistance_crit_down map to fields of
            // the same name.
            get
            {
                return this.resistance.resistance_phy_atk_down;
            }
            set
            {
                this.resistance.resistance_phy_atk_down = value;
            }
        }

        /// <summary>
        /// 物[防下]耐性
        /// </summary>
        public Single resistance_phy_def_down
        {
            get
            {
                return this.resistance.resistance_phy_def_down;
            }
            set
            {
                this.resistance.resistance_phy_def_down = value;
            }
        }

        /// <summary>
        /// 魔[攻下]耐性
        /// </summary>
        public Single resistance_mag_atk_down
        {
            get
            {
                return this.resistance.resistance_mag_atk_down;
            }
            set
            {
                this.resistance.resistance_mag_atk_down = value;
            }
        }

        /// <summary>
        /// 魔[防下]耐性
        /// </summary>
        public Single resistance_mag_def_down
        {
            get
            {
                return this.resistance.resistance_mag_def_down;
            }
            set
            {
                this.resistance.resistance_mag_def_down = value;
            }
        }

        /// <summary>
        /// [治下]耐性
        /// </summary>
        public Single resistance_heal_down
        {
            get
            {
                return this.resistance.resistance_heal_down;
            }
            set
            {
                this.resistance.resistance_heal_down = value;
            }
        }

        /// <summary>
        /// [速下]耐性
        /// </summary>
        public Single resistance_agi_down
        {
            get
            {
                return this.resistance.resistance_agi_down;
            }
            set
            {
                this.resistance.resistance_agi_down = value;
            }
        }

        /// <summary>
        /// [避下]耐性
        /// </summary>
        public Single resistance_dod_down
        {
            get
            {
                return this.resistance.resistance_dod_down;
            }
            set
            {
                this.resistance.resistance_dod_down = value;
            }
        }

        /// <summary>
        /// [命下]耐性
        /// </summary>
        public Single resistance_accu_down
        {
            get
            {
                return this.resistance.resistance_accu_down;
            }
            set
            {
                this.resistance.resistance_accu_down = value;
            }
        }

        /// <summary>
        /// [ク下]耐性
        /// </summary>
        public Single resistance_crit_down
        {
            get
            {
                return this.resistance.resistance_crit_down;
            }
            set
            {
                this.resistance.resistance_crit_down = value;
            }
        }

        /// <summary>
        /// 人型耐性
        /// </summary>
        public Single resistance_race_humanoid
        {
            // The race resistances from here on each map one-to-one to a field of the same name.
            get
            {
                return this.resistance.resistance_race_humanoid;
            }
            set
            {
                this.resistance.resistance_race_humanoid = value;
            }
        }

        /// <summary>
        /// 獣耐性
        /// </summary>
        public Single resistance_race_beast
        {
            get
            {
                return this.resistance.resistance_race_beast;
            }
            set
            {
                this.resistance.resistance_race_beast = value;
            }
        }

        /// <summary>
        /// 植物耐性
        /// </summary>
        public Single resistance_race_plant
        {
            get
            {
                return this.resistance.resistance_race_plant;
            }
            set
            {
                this.resistance.resistance_race_plant = value;
            }
        }

        /// <summary>
        /// 水棲耐性
        /// </summary>
        public Single resistance_race_aquatic
        {
            get
            {
                return this.resistance.resistance_race_aquatic;
            }
            set
            {
                this.resistance.resistance_race_aquatic = value;
            }
        }

        /// <summary>
        /// 鳥耐性
        /// </summary>
        public Single resistance_race_bird
        {
            get
            {
                return this.resistance.resistance_race_bird;
            }
            set
            {
                this.resistance.resistance_race_bird = value;
            }
        }

        /// <summary>
        /// 虫耐性
        /// </summary>
        public Single resistance_race_insect
        {
            get
            {
                return this.resistance.resistance_race_insect;
            }
            set
            {
                this.resistance.resistance_race_insect = value;
            }
        }

        /// <summary>
        /// アンデッド耐性
        /// </summary>
        public Single resistance_race_undead
        {
            get
            {
                return this.resistance.resistance_race_undead;
            }
            set
            {
                this.resistance.resistance_race_undead = value;
            }
        }

        /// <summary>
        /// 無機物耐性
        /// </summary>
        public Single resistance_race_inorganic
        {
            get
            {
                return this.resistance.resistance_race_inorganic;
            }
            set
            {
                this.resistance.resistance_race_inorganic = value;
            }
        }

        /// <summary>
        /// 悪魔耐性
        /// </summary>
        public Single resistance_race_evil
        {
            get
            {
                return this.resistance.resistance_race_evil;
            }
            set
            {
                this.resistance.resistance_race_evil = value;
            }
        }

        /// <summary>
        /// 聖獣耐性
        /// </summary>
        public Single resistance_race_holy
        {
            get
            {
                return this.resistance.resistance_race_holy;
            }
            set
            {
                this.resistance.resistance_race_holy = value;
            }
        }

        /// <summary>
        /// 竜耐性
        /// </summary>
        public Single resistance_race_dragon
        {
            get
            {
                return this.resistance.resistance_race_dragon;
            }
            set
            {
                this.resistance.resistance_race_dragon = value;
            }
        }

        /// <summary>
        /// 神耐性
        /// </summary>
        public Single resistance_race_odin
        {
            get
            {
                return this.resistance.resistance_race_odin;
            }
            set
            {
                this.resistance.resistance_race_odin = value;
            }
        }

        /// <summary>
        /// Passive skills whose IsChangeSkill is false; only this list feeds the multiplier and
        /// flat bonus passes in CalcParams.
        /// </summary>
        private List<Master.Skill> passiveSkills = new List<Master.Skill>();
        /// <summary>
        /// Returns the live list, not a copy, so a caller that changes it changes this instance's
        /// state.
        /// </summary>
        public List<Master.Skill> passive_skills { get { return passiveSkills; } }
        /// <summary>
        /// Passive skills with IsChangeSkill true are gathered here from the same sources, but
        /// CalcParams applies none of them to any stat.
        /// </summary>
        private List<Master.Skill> changeSkillPassiveSkills = new List<Master.Skill>();
        public List<Master.Skill> change_skill_passive_skills { get { return changeSkillPassiveSkills; } }

        /// <summary>
        /// A negative level means the level is read from the user's job entry, and isDualCheck
        /// turns on the dual-weapon attack cut.
        /// </summary>
        public static BattleParams Create(UserStatus user, int level = -1, bool isDualCheck = false)
        {
            // A new instance, so CalcParams starts from freshly constructed stat objects and empty
            // skill lists.
            var bp = new BattleParams();
            bp.CalcParams(user, level, isDualCheck);

            return bp;
        }

        /// <summary>
        /// A missing job-level row does not stop the calculation: it is logged and counted as
        /// all-zero base stats.
        /// </summary>
        public void CalcParams(UserStatus user, int level = -1, bool isDualCheck = false)
        {
            // レベル指定がない時はuserが保持するJobModelからレベルを取得する
            if (level < 0)
            {
                // user.jobs must hold an entry whose id equals user.job_id, since its level is
                // read directly.
                var jobModel = Array.Find(user.jobs, a => a.id == user.job_id);
                level = jobModel.level;
            }

            // ジョブ情報
            var job = MasterCacher<JobCacher, Master.Job>.Instance().FindFromID(user.job_id);
            // Base stats for this job at this level; null when the job has no row for the level.
            var jobLevel = ArrayMasterCacher<JobLevelCacher, Master.JobLevel>.Instance().FindFromJobIdAndLevel(user.job_id, level);
            if (jobLevel == null) {
                // The log message carries the job id and level for tracing, and the calculation
                // goes on.
                BattleServer.Shared.UnityWrap.DebugWrap.LogError("job_level_master is null. job_id: " + user.job_id + " level: " + level);
            }

            //-------------------------------------------------------------------
            // 合計

            // 基礎ステータス
            this.resistance += job.resistance;
            // basicStatus stays on the left because + changes and returns its left operand; the
            // other way round, the job-level master record itself would be altered.
            this.basicStatus += jobLevel == null ? new BasicStatus() : jobLevel.basicStatus;

            // パッシブスキル
            passiveSkills.Clear();

            if (user.passiveSkills != null)
            {
                // Each owned passive is mapped to its master skill and put into the normal or the
                // change-skill list according to IsChangeSkill.
                var passiveSkillMaster = Array.ConvertAll(user.passiveSkills, a => a.Master);
                passiveSkills.AddRange(passiveSkillMaster.Where(a => a.IsChangeSkill == false));
                changeSkillPassiveSkills.AddRange(passiveSkillMaster.Where(a => a.IsChangeSkill == true));
            }

            //-------------------------------------------------------------------
            // 偶成策によるパッシブ追加
            AddSeriesPassiveSkills(user);

            //-------------------------------------------------------------------
            // 装備加算
            foreach (var artifact in user.artifacts.Values )
            {
                // パッシブスキル
                passiveSkills.AddRange(artifact.GetPassiveSkills().Where(a => a.IsChangeSkill == false));
                changeSkillPassiveSkills.AddRange(artifact.GetPassiveSkills().Where(a => a.IsChangeSkill == true));
            }

            // The cut applies only when isDualCheck is set and the subweapon slot holds an item
            // whose master is dual-capable and defined for the main-weapon position.
            bool useDual = false;
            // Artifact dictionary keys are Position enum names, so slots are looked up with
            // Position.ToString().
            if (isDualCheck && user.artifacts.ContainsKey(Master.Artifact.Position.subweapon.ToString())) 
            {
                var subWeapon = user.artifacts[Master.Artifact.Position.subweapon.ToString()];
                // The subweapon entry may be null, and the null check then leaves useDual false.
                useDual = subWeapon != null && subWeapon.Master.isDual && subWeapon.Master.position == Master.Artifact.Position.mainweapon;
            }

            // Every equipped artifact adds its stats and resistances, and under dual wielding each
            // weapon's attack is then reduced by its cut.
            foreach (var kvp in user.artifacts)
            {
                var position = kvp.Key;
                var artifact = kvp.Value;

                // デュアル装備のパラメータ補正
                var attackPhysicalCut = 0f;
                // The cuts are reset for each artifact, so a cut never carries over to another
                // slot, and slots other than the two weapons keep 0.
                var attackMagicCut = 0f;
                if (useDual) 
                {
                    // config.correctValue.dual.first scales the main weapon and .second the
                    // subweapon; the cut is the share removed, 1 minus the factor.
                    var config = SingleMasterCacher<ConfigCacher, Master.ClientConfig>.Instance().Config;
                    if (position == Master.Artifact.Position.mainweapon.ToString()) {
                        // With attack_physical 103 and a first factor of 0.8 the cut is about
                        // 20.6, and the int cast at the subtraction below removes 20.
                        attackPhysicalCut += artifact.basicStatus.attack_physical * (1 - config.correctValue.dual.first);
                        attackMagicCut += artifact.basicStatus.attack_magic * (1 - config.correctValue.dual.first);
                    } else if (position == Master.Artifact.Position.subweapon.ToString()) {
                        attackPhysicalCut += artifact.basicStatus.attack_physical * (1 - config.correctValue.dual.second);
                        attackMagicCut += artifact.basicStatus.attack_magic * (1 - config.correctValue.dual.second);
                    }
                }

                // 武具による基礎ステータス増加
                this.resistance += artifact.resistance;
                // The full artifact stats are added first and the cut is taken off after, so for
                // positive values the net attack is the weapon value times the factor, rounded up
                // when fractional: 103 gives 83 rather than 82.4.
                this.basicStatus += artifact.basicStatus;
                // Cuts are truncated toward zero before subtracting, so fractions of a point are
                // never removed.
                this.basicStatus.attack_physical -= (int)attackPhysicalCut;
                this.basicStatus.attack_magic -= (int)attackMagicCut;
            }

            //-------------------------------------------------------------------
            // パッシブによる補正
            var passiveBasicStatus = new BasicStatus();
            // Multiplier rates from all qualifying passives are summed first, so two 10% hp
            // multipliers make 20% of the total rather than compounding.
            var passiveResistance = new Resistance();
            foreach (var passiveSkill in this.passiveSkills)
            {
                // Skills without passive content are skipped in both passes.
                if ( passiveSkill.passive_content == null) {
                    continue;
                }
                // Only the multi part is read in this pass; a skill's add part is handled in the
                // second loop.
                if (passiveSkill.passive_content.multi != null)
                {
                    // CanPassiveSkill is given the equipped artifacts and the job id, and only
                    // skills for which it returns true count.
                    if (passiveSkill.CanPassiveSkill(user.artifacts, user.job_id) == true)
                    {
                        // Adds the rate into the running sum in place; passiveBasicStatus is on
                        // the left so the master's multi values stay untouched.
                        passiveBasicStatus += passiveSkill.passive_content.multi.basic_status;
                        passiveResistance += passiveSkill.passive_content.multi.resistance;
                    }
                }
            }

            // The summed rates times the current totals become the bonus: hp rate 0.1 with hp 1000
            // gives 100, for hp 1100. Because * changes its left operand, passiveBasicStatus is
            // consumed here, and this.basicStatus has to be the right operand.
            this.basicStatus += passiveBasicStatus * this.basicStatus;
            // The same scaling for resistances, using the totals gathered so far.
            this.resistance += passiveResistance * this.resistance;

            // Flat bonuses come after the multipliers so they are not scaled: hp 1000, rate 0.1
            // and a flat +50 give 1150, not 1155.
            foreach (var passiveSkill in this.passiveSkills)
            {
                if ( passiveSkill.passive_content == null ) {
                    continue;
                }
                if (passiveSkill.passive_content.add != null)
                {
                    if (passiveSkill.CanPassiveSkill(user.artifacts, user.job_id) == true)
                    {
                        // Adds the skill's flat stats into the totals in place, and the master's
                        // own add values are left unchanged because they sit on the right.
                        this.basicStatus += passiveSkill.passive_content.add.basic_status;
                        this.resistance += passiveSkill.passive_content.add.resistance;
                    }
                }
            }
        }

        /// <summary>
        /// Walks every artifact series master. For each series whose bonus the equipped artifacts
        /// qualify for, it adds the series' passive-type skills to the normal or the change-skill
        /// list.
        /// </summary>
        private void AddSeriesPassiveSkills(UserStatus user)
        {
            // The cache instance is enumerated directly over all series masters.
            foreach (var series in MasterCacher<ArtifactSeriesCacher, Master.ArtifactSeries>.Instance()) {
                if (series.CanGetSeriesBonus(user.artifacts) == false) {
                    continue;
                }
                foreach (var content in series.contents) {
                    // Each content entry is a skill id resolved through the skill master cache.
                    var skill = MasterCacher<SkillCacher, Master.Skill>.Instance().FindMasterFromID(content);
                    // Series contents may include non-passive skills, which this bonus path
                    // ignores.
                    if (skill.type != Master.Skill.Type.passive) {
                        continue;
                    }
                    if (skill.IsChangeSkill) {
                        changeSkillPassiveSkills.Add(skill);
                    } else {
                        passiveSkills.Add(skill);
                    }
                }
            }
        }
    }
}
