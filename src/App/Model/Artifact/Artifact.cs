/*
 * Models one owned equipment item loaded from JSON with short keys, and derives its stats and
 * skills from master data. Level-based status comes from the master's growth curve and is cached
 * against the level it was built for. Rune and passive figures sum multiplier blocks, apply them
 * once to that level-based base, and then add flat blocks. Skill lists draw on master ids, rune
 * slots, transcendence ids up to transcendLevel, and synthesis ids. Other members serve inventory
 * and UI: labels, sell price, whether a job has it equipped, filled forbidden slots and usable
 * evolution material. Most members need Master to resolve for artifactMasterId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JsonFx;
using BattleServer.Shared.Logic;
using App.Model.Master;
using App.Model.Users;
using App.Util;

namespace App.Model.Artifact
{
    using Skill = App.Model.Master.Skill;
    [Serializable]
    public class Artifact : ModelBase
    {
        [JsonName(Name = "i")]public int artifactId;                // 装備ID
        [JsonName(Name = "a")]public int artifactMasterId;          // 装備のマスター
        [JsonName(Name = "l")]public int level;                     // レベル
        [JsonName(Name = "c")]public List<string> color;            // カラー
        [JsonName(Name = "r")]public int[] rune;                    // ルーン[スロット番号 = ルーンId]
        [JsonName(Name = "ce")]public bool canEvolve;               // 今のリストに進化使用可能か
        [JsonName(Name = "ec")]public string evolveColor;           // 誰かに使用されていたら色を示す．リストタップ後は操作を無効にするのみ
        [JsonName(Name = "st")]public bool stealth;                 // 装備戦闘力とスキルレベルを表示させない
        [JsonName(Name = "lk")]public bool isLock;                  // 勝手に使用を避ける為のロック
        [JsonName(Name = "sy")]public int[] synthesis;              // シンセサイズスキル
        [JsonName(Name = "tc")]public int transcendLevel;           // 超越の回数
        [JsonName(Name = "ins")]public string insDateString;         // 入手した時間
        [JsonIgnore()]
        public UInt32 unixTime;
        /// <summary>
        /// Parses insDateString with DateTime.Parse on every read, so the string must be in a form
        /// Parse accepts, and a null string throws.
        /// </summary>
        public DateTime insDate{get{return DateTime.Parse(insDateString);}}
        

        private BasicStatus basicStatus_ = new BasicStatus();
        private Resistance resistance_ = new Resistance();
        /// <summary>
        /// Records the level that basicStatus_ was last built for; because it starts at 0, an item
        /// at level 0 never triggers CalcParams and gets the initial status.
        /// </summary>
        private Int32 calcLevel_;
        [JsonIgnore()]
        public BasicStatus basicStatus
        {
            get
            {
                // This check and its twin in resistance share calcLevel_, so after a level change
                // whichever getter runs first calls CalcParams and records the level for both.
                if(calcLevel_ != level)
                {
                    CalcParams();
                    calcLevel_ = level;
                }
                return basicStatus_;
            }
        }
        [JsonIgnore()]
        public Resistance resistance
        {
            get
            {
                if(calcLevel_ != level)
                {
                    CalcParams();
                    calcLevel_ = level;
                }
                return resistance_;
            }
        }
        /// <summary>
        /// Makes two passes over the slots: the first sums each rune skill's multi block and
        /// applies it once as a multiplier on the level-based basicStatus, and the second adds each
        /// add block flat. A slot value of 0 marks an empty slot, and a null or empty rune array
        /// gives an empty status.
        /// </summary>
        [JsonIgnore()]
        public BasicStatus runeBasicStatus
        {
            get
            {
                var status = new BasicStatus();
                if(rune == null || rune.Any() == false) return status;
                var passiveAddStatus = new BasicStatus();
                foreach(var runeId in rune)
                {
                    if(runeId == 0) continue;
                    var rune = MasterCacher<RuneCacher,Master.Rune>.Instance().FindFromID(runeId);
                    var skill = MasterCacher<SkillCacher,Skill>.Instance().FindMasterFromID(rune.skillId);
                    if(skill == null || skill.passive_content == null || skill.passive_content.multi == null) continue;
                    passiveAddStatus += skill.passive_content.multi.basic_status;
                }
                //硬殻->ルーンパッシブ
                status += passiveAddStatus * basicStatus;
                foreach(var runeId in rune)
                {
                    if(runeId == 0) continue;
                    var rune = MasterCacher<RuneCacher,Master.Rune>.Instance().FindFromID(runeId);
                    var skill = MasterCacher<SkillCacher,Skill>.Instance().FindMasterFromID(rune.skillId);
                    if(skill != null && skill.passive_content != null && skill.passive_content.add != null)
                    {
                        status += skill.passive_content.add.basic_status;
                    }
                }
                return status;
            }
        }
        /// <summary>
        /// Mirrors runeBasicStatus for Resistance, using the resistance property as the base of the
        /// multiplier pass.
        /// </summary>
        [JsonIgnore()]
        public Resistance calcRuneResistance()
        {
            var ret = new Resistance();
            if(rune == null || rune.Length == 0) return ret;
            var passiveAddResist = new Resistance();
            foreach(var runeId in rune)
            {
                if(runeId == 0) continue;
                var rune = MasterCacher<RuneCacher,Master.Rune>.Instance().FindFromID(runeId);
                var skill = MasterCacher<SkillCacher,Skill>.Instance().FindMasterFromID(rune.skillId);
                if(skill == null || skill.passive_content == null) continue;
                if(skill.passive_content.multi != null)
                {
                    passiveAddResist += skill.passive_content.multi.resistance;
                }
            }
            //硬殻->ルーンパッシブ
            ret += passiveAddResist * resistance;
            foreach(var runeId in rune)
            {
                if(runeId == 0) continue;
                var rune = MasterCacher<RuneCacher,Master.Rune>.Instance().FindFromID(runeId);
                var skill = MasterCacher<SkillCacher,Skill>.Instance().FindMasterFromID(rune.skillId);
                if(skill != null && skill.passive_content != null && skill.passive_content.add != null)
                {
                    ret += skill.passive_content.add.resistance;
                }
            }
            return ret;
        }
        /// <summary>
        /// Gives the unfiltered result, with no user, so every passive skill counts.
        /// </summary>
        [JsonIgnore()]
        public BasicStatus passiveBasicStatus
        {
        	get { return PassiveBasicStatus(); }
        }
        
        
        /// <summary>
        /// Works through every skill from GetPassiveSkills. When a user is given, any skill whose
        /// CanPassiveSkill check fails against that user's artifacts and job is dropped. Multiplier
        /// blocks are summed and applied once to basicStatus, then the summed add blocks are added
        /// on top.
        /// </summary>
        public BasicStatus PassiveBasicStatus(UserStatus user = null)
        {
            var status = new BasicStatus();
            //乗算要素
            var passiveStatus = new BasicStatus();
            //加算要素
            var passiveAddStatus = new BasicStatus();
            foreach(var skill in GetPassiveSkills())
            {
                if( user != null )
                {
                    if (!skill.CanPassiveSkill(user.artifacts, user.job_id)) continue;
                }
                // A skill without passive content is skipped; multi and add blocks are applied independently.
                if(skill == null || skill.passive_content == null) continue;
                if(skill.passive_content.multi != null)
                {
                    passiveStatus += skill.passive_content.multi.basic_status;
                }
                if(skill.passive_content.add != null)
                {
                    passiveAddStatus += skill.passive_content.add.basic_status;
                }
                
            }
            //硬殻->パッシブスキル
            status += passiveStatus * basicStatus;
            status += passiveAddStatus;
            return status;
        }
        
        [JsonIgnore()]
        public Resistance passiveResistance
        {
            get { return PassiveResistance(); }
        }
        
        /// <summary>
        /// Uses the same multiply-then-add scheme as PassiveBasicStatus, with resistance as the
        /// base.
        /// </summary>
        public Resistance PassiveResistance(UserStatus user = null)
        {
            var ret = new Resistance();
            //乗算
            var passiveStatus = new Resistance();
            //加算
            var passiveAddStatus = new Resistance();
            foreach(var skill in GetPassiveSkills())
            {
                if( user != null )
                {
                    if (!skill.CanPassiveSkill(user.artifacts, user.job_id)) continue;
                }
                if(skill == null || skill.passive_content == null) continue;
                if(skill.passive_content.multi != null)
                {
                    passiveStatus += skill.passive_content.multi.resistance;
                }
                if(skill.passive_content.add != null)
                {
                    passiveAddStatus += skill.passive_content.add.resistance;
                }
            }
            //硬殻->パッシブスキル
            ret += passiveStatus * resistance;
            ret += passiveAddStatus;
            return ret;
        }

        /// <summary>
        /// Sums only the level-based and rune status; passive skill status from PassiveBasicStatus
        /// is not part of this total.
        /// </summary>
        [JsonIgnore()]
        public BasicStatus calculatedBasicStatus
        {
            get
            {
                BasicStatus ret = new BasicStatus();
                ret += basicStatus;                                             //各レベル依存の基本
                ret += runeBasicStatus;                                         //ルーン依存
                return ret;
            }
        }
        [JsonIgnore()]
        public Resistance calculatedResistance
        {
            get
            {
                var ret = new Resistance();
                ret += resistance;
                ret += calcRuneResistance();
                return ret;
            }
        }
        /// <summary>
        /// A master id of 0 marks an empty placeholder, and EquipmentStatus.artifacts leaves such
        /// entries out.
        /// </summary>
        public bool IsNone { get { return (this.artifactMasterId == 0); } }

        /// <summary>
        /// Rebuilds basicStatus_ from the master's growth parameters, using the current level, the
        /// master's max level and its exponent.
        /// </summary>
        private void CalcParams()
        {
            basicStatus_ = this.Master.growthParams.basicStatus.CalcParams(
                this.level,
                this.Master.level_max,
                this.Master.GetExponent()
            );
        }

        private Master.Artifact master;
        [JsonIgnore]
        public Master.Artifact Master
        {
            get
            {
                // Refetches the cached master whenever its id no longer matches artifactMasterId,
                // so a change to artifactMasterId takes effect on the next read. A value given
                // through the setter is kept only while its id matches.
                if (master == null || master.id != artifactMasterId) master = MasterCacher<ArtifactCacher,Master.Artifact>.Instance().FindFromID(artifactMasterId);
                return master;
            }
            set
            {
                master = value;
            }
        }

        public string levelLabel
        {
            get
            {
                if (this.Master.type == App.Model.Master.Artifact.Type.anima) return String.Empty;
                if (this.Master.artifactSynthesisGroupId > 0) return String.Empty;
                // Example: level 80 with a level_max of 80 gives "Lv.Max", and level 12 gives
                // "Lv.12".
                return string.Format("Lv.{0}", (level == this.Master.level_max) ? "Max" : level.ToString());
            }
        }

        public string transcendLabel
        {
            get
            {
                if (this.Master.artifactSynthesisGroupId > 0)
                {
                    if (synthesis == null) return String.Empty;
                    // For synthesis-group items the label is the count of synthesis entries above
                    // 1: {1, 5, 0, 9} gives "2", and zero such entries gives an empty label.
                    var count = System.Array.FindAll(synthesis, (a) => a > 1).Length;
                    if (count == 0) return String.Empty;
                    return count.ToString();
                }
                // Other items show transcendLevel only when it is positive.
                if (transcendLevel > 0) return transcendLevel.ToString();
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds a fresh item from master data. color is a new list holding the master's color
        /// strings, so editing it leaves the master's list alone. Level starts at 1, the rune array
        /// is empty and artifactId stays 0.
        /// </summary>
        public static Artifact CopyArtifact(Master.Artifact master)
        {
            var copy = new Artifact();
            copy.artifactMasterId = master.id;
            var colors = new List<string>();
            foreach (var col in master.color) colors.Add(col);
            copy.color = colors;
            copy.level = 1;
            copy.rune = new int[] { };
            return copy;
        }

        /// <summary>
        /// Matches on artifactId, not on master id. A job whose equipment holds no artifacts is
        /// skipped before its dress is checked, and a positive jobId limits the search to that one
        /// job.
        /// </summary>
        public bool isUsed(JobModel[] jobs, int jobId = 0)
        {
            foreach(var job in jobs)
            {
                if(job.equipment.artifacts.Values.Count == 0)
                {
                    continue;
                }
                if(jobId > 0 && jobId != job.job_id)
                {
                    continue;
                }
                if(job.equipment.artifacts.Any(a => a.Value != null && a.Value.artifactId == artifactId)) return true;
                if(job.dress.artifacts.Any(a => a.Value != null && a.Value.artifactId == artifactId)) return true;
            }
            return false;
        }
        
        /// <summary>
        /// The sell price depends only on level and the master's rarity.
        /// </summary>
        public int price
		{
			get
			{
				return App.Model.Master.Artifact.GetSellLupi(level, Master.rarity);
			}
		}


        /// <summary>
        /// The index into rune is the slot number, and this counts forbidden slots that hold a
        /// rune. With rune {3, 0, 7} and slots 1 and 2 forbidden, only slot 2 counts, giving 1.
        /// </summary>
        public int equipTabooSlot
        {
            get
            {
                int tabooSlot = 0;
                foreach(var rune in rune.Select((int runeId, int slotId) => new { runeId = runeId, slotId = slotId}))
                {
                    if(Master.IsForbiddenSlot(rune.slotId) == false) continue;
                    if(rune.runeId > 0)
                    {
                        tabooSlot ++;
                    }
                }
                return tabooSlot;
            }
        }

        private int gender = 0;
        public int GetGender()
        {
            return gender;
        }

        public void SetGender(int gender)
        {
            this.gender = gender;
        }

        /// <summary>
        /// Returns the owned items that can serve as evolution material for this one; legend items
        /// get none. The id table comes from client config: the weapon or guard table by position,
        /// replaced by the subtype table for character, collabo, monster and job items.
        /// Synthesis-group items get an empty table, and items whose master has no transcendence
        /// ids use the synthesizeArtifacts table.
        /// </summary>
        public Artifact[] GetEvolveAlmighty(Artifact[] artifacts)
        {
            if (this.Master.is_legend) return new Artifact[0];
            
            EvolveArtifacts evolveArtifacts = SingleMasterCacher<ConfigCacher,Master.ClientConfig>.Instance().Config.evolveArtifacts;
            bool weapon = this.Master.position == App.Model.Master.Artifact.Position.mainweapon || this.Master.position == App.Model.Master.Artifact.Position.subweapon;
            StringInt32Dictionary ids = weapon ? evolveArtifacts.weapon : evolveArtifacts.guard;
            
            // 神聖シリーズ用
            if (this.Master.subtype == App.Model.Master.Artifact.SubType.character)
            {
                ids = evolveArtifacts.character;
            }
            else if (this.Master.subtype == App.Model.Master.Artifact.SubType.collabo)
            {
                ids = evolveArtifacts.collabo;
            }
            else if (this.Master.subtype == App.Model.Master.Artifact.SubType.monster)
            {
                ids = evolveArtifacts.monster;
            }
            else if (this.Master.subtype == App.Model.Master.Artifact.SubType.job)
            {
                ids = evolveArtifacts.job;
            }
            else if (this.Master.artifactSynthesisGroupId != 0)
            {
                ids = new StringInt32Dictionary();
            }
            else if (this.Master.transcendenceIds.Length == 0)
            {
                // Reassigning evolveArtifacts here also switches the animatype table read below to
                // the synthesizeArtifacts config.
                evolveArtifacts = SingleMasterCacher<ConfigCacher,Master.ClientConfig>.Instance().Config.synthesizeArtifacts;
                ids = weapon ? evolveArtifacts.weapon : evolveArtifacts.guard;
            }
            
            int animatypeId = 0;
            if (this.Master.type == App.Model.Master.Artifact.Type.anima)
            {
                if (evolveArtifacts.animatype.ContainsKey(this.Master.animatype) == true)
                {
                    // The animatype table is nested, keyed by animatype name first and then by
                    // rarity as a string; a missing rarity leaves animatypeId at 0.
                    animatypeId = (evolveArtifacts.animatype[this.Master.animatype].ContainsKey(this.Master.rarity.ToString()) == true ? evolveArtifacts.animatype[this.Master.animatype][this.Master.rarity.ToString()] : 0);
                }
                // These named animatypes override any value found in the table.
                if (this.Master.animatype == "failytail")
                {
                    animatypeId = 810004;
                }
                else if (this.Master.animatype == "summercharacter")
                {
                    animatypeId = 810005;
                }
                else if (this.Master.animatype == "fullmetal")
                {
                    animatypeId = 810006;
                }
                else if (this.Master.animatype == "atelier")
                {
                    animatypeId = 810007;
                }
            }
            
            // Rarity is looked up in its string form, so rarity 4 uses key "4", and a missing key
            // gives 0. An item is returned if its master id equals either resolved id.
            int almightyId = ids.ContainsKey(this.Master.rarity.ToString()) ? ids[this.Master.rarity.ToString()] : 0;
            return System.Array.FindAll(artifacts, (Artifact a) => a.artifactMasterId == almightyId || a.artifactMasterId == animatypeId);
        }

        /// <summary>
        /// Collects active skills in order: every master active skill id, then active-type
        /// transcendence skills, then active-type synthesis skills.
        /// </summary>
        public List<Skill> GetAnimaSkills()
        {
            var ret = new List<Skill>();
            foreach(var skillId in this.Master.activeSkillIds)
            {
                ret.Add(MasterCacher<SkillCacher,Skill>.Instance().FindFromID(skillId));
            }
            // transcendLevel is used as a count into Master.transcendenceIds, so it must not
            // exceed that array's length.
            for(int level=0;level<this.transcendLevel;level++)
            {
                var skill = MasterCacher<SkillCacher,Skill>.Instance().FindFromID(this.Master.transcendenceIds[level]);
                if(skill != null && skill.isTypeActive)
                {
                    ret.Add(skill);
                }
            }
            if(synthesis != null)
            {
                foreach(var skillId in synthesis)
                {
                    var skill = MasterCacher<SkillCacher,Skill>.Instance().FindFromID(skillId);
                    if(skill == null) continue;
                    if(skill.isTypeActive)
                    {
                        ret.Add(skill);
                    }
                }
            }
            return ret;
        }
        
        /// <summary>
        /// Collects passive skill masters in a fixed order: master passive ids, then one per rune
        /// slot whose rune resolves, then transcendence ids up to transcendLevel (skipping id 0),
        /// then synthesis ids. Lookups that return null are dropped but duplicates are kept, so a
        /// skill listed twice counts twice in PassiveBasicStatus.
        /// </summary>
        public List<Skill> GetPassiveSkills()
        {
            var ret = new List<Skill>();
            foreach(var skillId in this.Master.passiveSkillIds)
            {
                var skill = MasterCacher<SkillCacher,Skill>.Instance().FindMasterFromID(skillId);
                if(skill != null) ret.Add(skill);
            }
            foreach(var runeId in rune)
            {
                var rune = MasterCacher<RuneCacher, Master.Rune>.Instance().FindFromID(runeId);
                if(rune == null) continue;
                var skill = MasterCacher<SkillCacher,Skill>.Instance().FindMasterFromID(rune.skillId);
                if(skill != null) ret.Add(skill);
            }
            for(int level=0;level<this.transcendLevel;level++)
            {
                int skillId = this.Master.transcendenceIds[level];
                var skill = skillId == 0 ? null : MasterCacher<SkillCacher,Skill>.Instance().FindMasterFromID(skillId);
                if(skill != null) ret.Add(skill);
            }
            if(synthesis != null)
            {
                foreach(var skillId in synthesis)
                {
                    var skill = MasterCacher<SkillCacher,Skill>.Instance().FindMasterFromID(skillId);
                    if(skill != null) ret.Add(skill);
                }
            }
            return ret;
        }
    }
}
