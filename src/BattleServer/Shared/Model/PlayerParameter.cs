/*
 * Holds a player's battle parameters, mainly built from a client-sent user status. That
 * constructor copies items, the soul and the stealth flag of the anima_1 dress slot. SetParameter
 * then fills stats, resistances, job, skills and auto attack, snapshots the result into
 * fixedBaseParam, and applies passives and skill-change boosts before setting up a dual-wield sub
 * attack. fixedBaseParam is the base that LevelUp grows and restores HP and MP from, while
 * UpdateParam keeps current HP and MP within their maxima. AddExp turns gained experience into
 * levels through the job level table.
 */
namespace BattleServer.Shared.Model
{
    using System;
    using System.Linq;
    using App.Model;
    using Master = App.Model.Master;
    using BattleServer.Shared.Logic;
    using BattleServer.Shared.Message.Phase;
    using JsonFx;

    /// <summary>
    /// プレイヤパラメータ
    /// </summary>
    public class PlayerParameter : FinalParameter
    {
        /// <summary>引退しているか </summary>
        public bool IsRetired;
        /// <summary>
        /// Experience of the current job; AddExp adds to it and looks up the matching job level
        /// from the running total.
        /// </summary>
        public int Exp;
        /// <summary>現在持っているソウルのID </summary>
        public int SoulID;
        /// <summary>現在持っているソウルのLV </summary>
        public int SoulLV;
        /// <summary> ソウルがステルスかどうか </summary>
        private bool isAnimaStealth = false;

        /// <summary>
        /// Marked JsonIgnore, so JsonFx neither writes nor reads it; the same holds for IsGPS
        /// below.
        /// </summary>
        [JsonIgnore]
        public PartySyncState state;

        /// <summary>Party 内の誰かが、 GPS機能で合流したフラグ</summary>
        [JsonIgnore]
        public bool IsGPS = false;

        /// <summary> items </summary>
        public Item[] items;

        /// <summary> リホイミの使用可能枚数 </summary>
        public int ReviveSkillHaveCount;
        /// <summary> リホイミの使用枚数記録 </summary>
        public int _ReviveSkillUseCount;

        /// <summary>リホイミの残り使用可能枚数</summary>
        public override int ReviveSkillCount { get { return this.ReviveSkillHaveCount - this.ReviveSkillUseCount; } }

        /// <summary>リホイミの使用枚数記録</summary>
        public override int ReviveSkillUseCount
        {
            get
            {
                // The used count lives in the public field _ReviveSkillUseCount, so writing the
                // field equals writing the property; ReviveSkillCount subtracts it from
                // ReviveSkillHaveCount, e.g. 3 held and 1 used leaves 2.
                return _ReviveSkillUseCount;
            }
            set
            {
                _ReviveSkillUseCount = value;
            }
        }

        /// <summary>プレイヤーかどうか</summary>
        public override bool IsPlayer { get { return true; } }

        /// <summary>ソウルを持っているか </summary>
        public override bool IsAnima { get { return this.SoulID != 0; } }

        /// <summary>ソウルがステルスか</summary>
        public override bool IsAnimaStealth
        {
            // Set only from the dress slot in the UserStatus constructor; every other constructor
            // leaves it false.
            get { return isAnimaStealth; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PlayerParameter()
            : base(null)
        {
            // Starts as an empty fixed base; SetParameter later snapshots into it and LevelUp adds
            // to it.
            fixedBaseParam = new BasicParameter();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PlayerParameter(BasicParameter param)
            : base(param)
        {
            // The fixed base is created after the base constructor has applied param, and then
            // copies the resulting values from this instance.
            this.fixedBaseParam = new BasicParameter();
            this.fixedBaseParam.UpdateByBasicParamater(this);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PlayerParameter(int userID, int characterID)
            : this()
        {
            // Only the ids are set; stats stay at the defaults left by the parameterless
            // constructor.
            UserID = userID;
            CharacterID = characterID;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PlayerParameter(App.Model.Users.UserStatus status)
            : this()
        {
            // The status array is assigned by reference, not copied.
            items = status.items;

            SoulID = status.soul_id;
            SoulLV = status.soul_lv;

            // The stealth flag comes from the anima_1 entry of status.dress; without that entry it
            // stays false.
            string key = Master.Artifact.Position.anima_1.ToString();
            if (status.dress.ContainsKey(key))
            {
                App.Model.Artifact.Artifact artifact = status.dress[key];
                isAnimaStealth = artifact.stealth;
            }
            SetParameter(status);

        }

        /// <summary> 更新パラメータ </summary>
        public override int UpdateParam(Abilities abilities)
        {
            // The base update runs first, then current HP and MP are lowered if the maxima fell,
            // e.g. Hp 120 with MaxHp now 100 becomes 100; the value returned is the base's,
            // unaffected by the clamp.
            int updateHp = base.UpdateParam(abilities);

            Hp = Math.Min(Hp, MaxHp);
            Mp = Math.Min(Mp, MaxMp);

            return updateHp;

        }

        /// <summary>
        /// 経験値を加算して、レベルアップしているかどうか
        /// </summary>
        public override int AddExp(int value)
        {
            // Exp is increased before the lookup, so it stays increased even when the lookup fails
            // and 0 is returned.
            Exp += value;

            // Finds the job level row for this job that matches the new experience total.
            App.Model.Master.JobLevel joblv = ArrayMasterCacher<JobLevelCacher, Master.JobLevel>.Instance().FindFromJobIdAndExp(JobId, Exp);
            if (joblv == null)
            {
                BattleServer.Shared.UnityWrap.DebugWrap.LogError("PlayerParameter::AddExp(); error. job_level_master is null. JobID = " + JobId + ", Exp = " + Exp);
                return 0;
            }

            // upLv is the table level minus the current level, e.g. Lv 5 and a row at level 7
            // gives 2; zero or a negative result means no level up, and that value is returned
            // unchanged.
            int upLv = joblv.jobLevel - Lv;
			if ( upLv > 0 ) {
				LevelUp(upLv);
			}

            return upLv;
        }

        /// <summary>
        /// Adds to fixedBaseParam the gap in table HP and MP between the current and target level,
        /// then sets current and maximum HP and MP to the fixed base. For example, table HP 100 at
        /// Lv 5 and 130 at Lv 7 raises a fixed MaxHp of 250 to 280, and both Hp and MaxHp become
        /// 280.
        /// </summary>
        public override void LevelUp(int upLv)
        {
            Master.JobLevel currentLvData = ArrayMasterCacher<JobLevelCacher, Master.JobLevel>.Instance().FindFromJobIdAndLevel(JobId, Lv);
            Master.JobLevel nextLvData = ArrayMasterCacher<JobLevelCacher, Master.JobLevel>.Instance().FindFromJobIdAndLevel(this.JobId, Lv + upLv);

            // Without a row for the target level nothing changes, Lv included.
            if (nextLvData == null)
            {
                BattleServer.Shared.UnityWrap.DebugWrap.LogError(string.Format("JobLevel model not found. JobId={0}, Lv={1}, upLv={2}", this.JobId, this.Lv, upLv));
                return;
            }

            // Only the per-level difference is added, so anything already in the fixed base is
            // kept on top of it.
            this.fixedBaseParam.MaxHp += (int)(nextLvData.basicStatus.hp - currentLvData.basicStatus.hp);
            this.fixedBaseParam.MaxMp += (int)(nextLvData.basicStatus.mp - currentLvData.basicStatus.mp);

            // 最大HP増加分をそのまま加算するため
            this.Hp = this.MaxHp = this.fixedBaseParam.MaxHp;
            this.Mp = this.MaxMp = this.fixedBaseParam.MaxMp;

            // Lv is raised last; both lookups above use the level before the rise.
            this.Lv += upLv;
        }

        /// <summary>
        /// クライアントから送られてきたユーザステータスから反映する
        /// </summary>
        private void SetParameter(App.Model.Users.UserStatus status)
        {
            //投擲の影響を排除
            App.Model.BattleParams bparams = App.Model.BattleParams.Create(status, -1, false);

            UserID = status.uid;
            CharacterID = status.cid;

            // Maximum HP and MP and the core stats come from the battle parameters computed from
            // the status, not from the status fields directly.
            MaxHp = bparams.hp;
            MaxMp = bparams.mp;

            Atk = bparams.attack;
            MAtk = bparams.magic;
            MHeal = bparams.heal;
            Speed = bparams.speed;

            Accu = bparams.accuracy;
            Dodge = bparams.dodge;
            Crit = bparams.critical;

            Def = bparams.def_p;
            MDef = bparams.def_m;

            // Resistances are stored by StatusType index; the AtkPhyUp through CritUp slots hold
            // resistance to the matching down effects, and ResLight holds the saint resistance.
            StatusResist[(int)StatusType.ResPhy] = bparams.resistance_attack;
            StatusResist[(int)StatusType.ResMag] = bparams.resistance_magic;
            StatusResist[(int)StatusType.ResFire] = bparams.resistance_elem_fire;
            StatusResist[(int)StatusType.ResCold] = bparams.resistance_elem_cold;
            StatusResist[(int)StatusType.ResThunder] = bparams.resistance_elem_thunder;
            StatusResist[(int)StatusType.ResWind] = bparams.resistance_elem_wind;
            StatusResist[(int)StatusType.ResEarth] = bparams.resistance_elem_earth;
            StatusResist[(int)StatusType.ResWater] = bparams.resistance_elem_water;
            StatusResist[(int)StatusType.ResLight] = bparams.resistance_elem_saint;
            StatusResist[(int)StatusType.ResDark] = bparams.resistance_elem_dark;
            StatusResist[(int)StatusType.ResDeath] = bparams.resistance_death;
            StatusResist[(int)StatusType.ResStone] = bparams.resistance_petrification;
            StatusResist[(int)StatusType.ResSleep] = bparams.resistance_sleep;
            StatusResist[(int)StatusType.ResPoison] = bparams.resistance_poison;
            StatusResist[(int)StatusType.ResConfusion] = bparams.resistance_confuse;
            StatusResist[(int)StatusType.ResVirus] = bparams.resistance_virus;
            StatusResist[(int)StatusType.ResParalysis] = bparams.resistance_paralyses;
            StatusResist[(int)StatusType.ResBlind] = bparams.resistance_blind;
            StatusResist[(int)StatusType.ResSeal] = bparams.resistance_seal;
            StatusResist[(int)StatusType.ResStun] = bparams.resistance_stun;
            StatusResist[(int)StatusType.ResDelusion] = bparams.resistance_delusion;
            StatusResist[(int)StatusType.AtkPhyUp] = bparams.resistance_phy_atk_down;
            StatusResist[(int)StatusType.DefPhyUp] = bparams.resistance_phy_def_down;
            StatusResist[(int)StatusType.AtkMagUp] = bparams.resistance_mag_atk_down;
            StatusResist[(int)StatusType.DefMagUp] = bparams.resistance_mag_def_down;
            StatusResist[(int)StatusType.HealUp] = bparams.resistance_heal_down;
            StatusResist[(int)StatusType.SpdUp] = bparams.resistance_agi_down;
            StatusResist[(int)StatusType.DodgeUp] = bparams.resistance_dod_down;
            StatusResist[(int)StatusType.AccuUp] = bparams.resistance_accu_down;
            StatusResist[(int)StatusType.CritUp] = bparams.resistance_crit_down;
            StatusResist[(int)StatusType.RaceHumanoid] = bparams.resistance_race_humanoid;
            StatusResist[(int)StatusType.RaceBeast] = bparams.resistance_race_beast;
            StatusResist[(int)StatusType.RacePlant] = bparams.resistance_race_plant;
            StatusResist[(int)StatusType.RaceAquatic] = bparams.resistance_race_aquatic;
            StatusResist[(int)StatusType.RaceBird] = bparams.resistance_race_bird;
            StatusResist[(int)StatusType.RaceInsect] = bparams.resistance_race_insect;
            StatusResist[(int)StatusType.RaceUndead] = bparams.resistance_race_undead;
            StatusResist[(int)StatusType.RaceInorganic] = bparams.resistance_race_inorganic;
            StatusResist[(int)StatusType.RaceEvil] = bparams.resistance_race_evil;
            StatusResist[(int)StatusType.RaceHoly] = bparams.resistance_race_holy;
            StatusResist[(int)StatusType.RaceDragon] = bparams.resistance_race_dragon;
            StatusResist[(int)StatusType.RaceOdin] = bparams.resistance_race_odin;

            // JobId comes from status.job_id, while experience, level, skills, role and hate come
            // from status.CurrentJob and its job master row.
            JobId = status.job_id;
            Exp = status.CurrentJob.exp;
            // The row is used without a null check, so the current job id must exist in the job
            // master.
            App.Model.Master.Job job = MasterCacher<JobCacher, Master.Job>.Instance().FindFromID(status.CurrentJob.job_id);
            Role = job.role;
            BaseHate = job.hate;

            // Empty skill slots with id 0 become null entries, so each list keeps one entry per
            // slot in slot order.
            SkillList = status.CurrentJob.skills.Select(skill =>
                {
                    if (skill.id == 0)
                    {
                        return null;
                    }
                    return MasterCacher<SkillCacher, Master.Skill>.Instance().FindMasterFromID(skill.id);
                }).ToList();
            SpecialSkillList = status.CurrentJob.SpecialSkills.Select(skill =>
                {
                    if (skill.id == 0)
                    {
                        return null;
                    }
                    return MasterCacher<SkillCacher, Master.Skill>.Instance().FindMasterFromID(skill.id);
                }).ToList();

            // The auto attack comes from the anima_1 artifact when a soul is held and that slot is
            // filled; otherwise it comes from the main weapon.
            if (status.soul_id != 0 && status.artifacts.ContainsKey(Master.Artifact.Position.anima_1.ToString()))
            {
                AttackSkill = MasterCacher<SkillCacher, Master.Skill>.Instance().FindMasterFromID(status.artifacts[Master.Artifact.Position.anima_1.ToString()].Master.autoattack_skill_id);
            }
            else if (status.artifacts.ContainsKey(Master.Artifact.Position.mainweapon.ToString()))
            {
                AttackSkill = MasterCacher<SkillCacher, Master.Skill>.Instance().FindMasterFromID(status.artifacts[Master.Artifact.Position.mainweapon.ToString()].Master.autoattack_skill_id);
            }
            // If neither slot gave a skill, or the lookup found nothing, skill id 10 is used.
            if (AttackSkill == null)
            {
                AttackSkill = MasterCacher<SkillCacher, Master.Skill>.Instance().FindMasterFromID(10);
            }

            Name = status.nickname;
            // HP and MP start full.
            Hp = MaxHp;
            Mp = MaxMp;
            Lv = status.CurrentJob.level;

            // The fixed base snapshot is taken after stats, HP, MP and level are set, and before
            // passives and skill-change boosts are applied.
            this.fixedBaseParam.UpdateByBasicParamater(this);

            SetPassiveSkills(bparams.passive_skills, status.artifacts, status.job_id);
            SetSkillChangeBoosts(bparams.change_skill_passive_skills);
            SetSkillChangePassiveSkillIds(bparams.change_skill_passive_skills);

            ReviveSkillHaveCount = status.reviveSkillCount;
            VoiceId = status.avatar.voice;

            // Must follow SetPassiveSkills, because it reads PassiveSkills.
            SetupSubDualAutoAttack(status);
        }

        /// <summary>
        /// 自動攻撃スキルの設定を行う。
        /// </summary>
        protected void SetupSubDualAutoAttack(App.Model.Users.UserStatus status)
        {
            // 二刀流の自動攻撃スキルを初期化
            this.SubDualAttackSkill = null;

            // パッシブを一度読み込んで、「自動攻撃スキルを二刀流にするパッシブがあるか」を確認する
            if (!this.PassiveSkills.Any(s => s != null && s.passive_content != null && s.passive_content.isDualWeapon))
            {
                // Any non-null passive whose content has isDualWeapon enables the dual setup;
                // without one, SubDualAttackSkill stays null.
                return;
            }

            string subWeaponKey = Master.Artifact.Position.subweapon.ToString();
            // A missing or null subweapon entry ends the setup.
            if (!status.artifacts.ContainsKey(subWeaponKey) || status.artifacts[subWeaponKey] == null)
            {
                return;
            }

            // サブ武器が二刀流に対応しているか
            // 攻撃スキルが設定されているか
            var subArtifact = status.artifacts[subWeaponKey];
            // The sub weapon must be dual-capable and carry an auto attack skill id above zero.
            if (!subArtifact.Master.isDual || subArtifact.Master.autoattack_skill_id <= 0)
            {
                return;
            }

            // 自動攻撃スキルを二刀流にする。
            this.SubDualAttackSkill = MasterCacher<SkillCacher, Master.Skill>.Instance().FindMasterFromID(
                subArtifact.Master.autoattack_skill_id);

            // メイン武器と各武器タイプを設定
            string mainWeaponKey = Master.Artifact.Position.mainweapon.ToString();
            // Without a main weapon the sub attack skill stays set, but the first and second
            // attack values are left unchanged.
            var mainArtifact = status.artifacts.ContainsKey(mainWeaponKey) ? status.artifacts[mainWeaponKey] : null;
            if (mainArtifact == null)
            {
                return;
            }

            // Weapon attack values are cast to int, dropping any fraction.
            this.FirstAtk = (int)mainArtifact.basicStatus.attack_physical;
            this.FirstMAtk = (int)mainArtifact.basicStatus.attack_magic;

            this.SecondAtk = (int)subArtifact.basicStatus.attack_physical;
            this.SecondMAtk = (int)subArtifact.basicStatus.attack_magic;
        }
    }
}
