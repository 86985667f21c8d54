/*
 * Skill master record read from JSON, with JsonName attributes mapping snake_case keys onto
 * differently named fields, and nested enums that the bool properties below test. CompareSkill
 * gives a sort order by category, then mp, then id. CanPassiveSkill decides whether a skill
 * applies for a job and a set of equipped artifacts. Icon lookup uses one static atlas list shared
 * by all skills, so SetAtlasList must run before GetAtlas, which dereferences it directly.
 * IsChanged treats two records as the same skill whenever their ids match.
 */
using System.Collections.Generic;

namespace App.Model.Master
{
    [System.Serializable]
    public class Skill : ModelBase
    {
        /// <summary>
        /// A restriction_job_id that parses to this value lets CanPassiveSkill accept any jobId.
        /// </summary>
        public const int CAN_USE_ALL_JOB = 0;

        public int id;
        /// <summary>
        /// Stored as a string under JSON key "job_id"; CanPassiveSkill parses it with int.Parse,
        /// which throws on null or non-numeric text.
        /// </summary>
        [JsonFx.JsonName(Name=@"job_id")]
        public string restriction_job_id;
        public string name;
        public string description;
        public int mp;
        public int skill_token_cost;
        /// <summary>
        /// Starts as a fresh ActionWait, so a newly constructed Skill never has a null wait.
        /// </summary>
        public ActionWait wait = new ActionWait();

        [System.Serializable]
        public class ActionWait
        {
            public int armor;
            public string talk = string.Empty;

            public class Parameter
            {
                public BattleServer.Shared.Model.StatusType status;
                public float add;
                /// <summary>
                /// With add 0 and mul 1 as defaults, an unset Parameter holds the neutral values
                /// for addition and multiplication.
                /// </summary>
                public float mul = 1f;
            }
            /// <summary>
            /// Empty array rather than null by default.
            /// </summary>
            public Parameter[] parameters = new Parameter[] { };
        }

        /// <summary>
        /// Already and Favorite both count as learned in isLearned; Ng and Can do not.
        /// </summary>
        public enum Status
        {
            Ng,
            Can,
            Already,
            Favorite
        }
        public Status status;

        public enum SkillValue
        {
            None,
            Normal,
            Favorite
        }
        public SkillValue value;

        public string icon;

        [JsonFx.JsonName(Name = "is_open")]
        public int isOpen = 1;

        public bool IsOpen
        {
            get
            {
                return isOpen == 1;
            }
        }

        public int target_type;

        public enum Type
        {
            active,
            passive
        };
        public Type type;

        // カテゴリ:0：攻撃：1：回復：2：バフ：3：デバフ
        public enum Category
        {
            /// <summary>
            /// Member order fixes the numeric values CompareSkill sorts on, continuing the listed 0
            /// to 3 with hate as 4 and rune as 5; reordering members changes the skill sort order.
            /// </summary>
            damage,
            heal,
            buff,
            debuff,
            hate,
			rune
        }
        public Category category;
        
        public enum Effect
        {
            None,
            hp,
            mp,
            attack,// 物理
            magic,//魔法
            heal,//回復量
            //status
            speed,
            accuracy,
            dodge,
            critical,
            //resitance
            resistance_death,
            resistance_petrification,
            resistance_time,
            resistance_sleep,
            resistance_poison,
            resistance_confusion,
            resistance_virus,
            resistance_paralyses,
            resistance_blind,
            resistance_silence,
            resistance_seal,
            resistance_stun,
            resistance_delusion,
            resistance_curse,
            //elem
            resistance_elem_fire,
            resistance_elem_water,
            resistance_elem_earth,
            resistance_elem_wind,
            resistance_elem_cold,
            resistance_elem_thunder,
            resistance_elem_saint,
            resistance_elem_dark,
            //resitance(attack,magic)
            resistance_attack,
            resistance_magic
        }

        public enum EffectType
        {
            None,
            number,
            percentage,
            permil
        }

        // 物理/魔法
        public enum SkillDamageType
        {
            phy, // 物理
			mag // 魔法
        }
        public SkillDamageType damage_type;

        public enum SkillUseType
        {
            monster, // モンスター専用であり習得できないしUIにも表示されない
            player,
            npc,
            item,
            artifact,
            normalAttack,
        };
        public SkillUseType use_type;

        // スキル分割用
        public App.Model.Master.Artifact.Type[] artifact_types;

        // 詠唱時間
        public float cast_time_min;
        // 硬直時間
        public float cool_time_min;
        // 詠唱時間 (HighSpeed)
        public float cast_time_max;
        // 硬直時間 (HighSpeed)
        public float cool_time_max;

        // 特性
        public PassiveContent passive_content;

        // 優先度 (0外:1-100:1-100)
        public int priority;

        // 発生する部位数
        public int quantity;

        public string view_id;

        public BattleServer.Shared.Model.SkillModule[] module;
        public BattleServer.Shared.Model.SkillAi[] ai;

		/// <summary>
		/// A skill counts as heal when at least one module carries a non-null HpHeal or MpHeal. An
		/// empty module array gives false, and module must not be null because foreach reads it
		/// directly.
		/// </summary>
		public bool IsHealSkill
		{
			get
			{
				foreach (var m in module)
				{
					if (m.HpHeal != null || m.MpHeal != null)
					{
						return true;
					}
				}
				
				return false;
			}
		}

        public bool isStatusNg { get { return this.status == Status.Ng; } }
        public bool isStatusCan { get { return this.status == Status.Can; } }
        public bool isStatusAlready { get { return this.status == Status.Already; } }
        public bool isStatusFavorite { get { return this.status == Status.Favorite; } }
        /// <summary>
        /// Covers both Already and Favorite, so a favorited skill is also learned.
        /// </summary>
        public bool isLearned
        {
            get
            {
                return status == Status.Already || status == Status.Favorite;
            }
        }
        public bool isTypeActive
        {
            get
            {
                return this.type == Type.active;
            }
        }
        public bool isTypePassive
        {
            get
            {
                return this.type == Type.passive;
            }
        }
        public bool isItem
        {
            get
            {
                return use_type == SkillUseType.item;
            }
        }
        /// <summary>
        /// Counts both monster-only and npc skills; the other use types, including item, give
        /// false.
        /// </summary>
        public bool isAnimaSkill
        {
            get
            {
                return use_type == SkillUseType.monster || use_type == SkillUseType.npc;
            }
        }

        /// <summary>
        /// 素手スキルのID．
        /// </summary>
        public const int BareKnuckleAttackSkillID = 10;

        /// <summary>
        /// Comparison for ascending sort by category, then mp, then id. Example: a heal skill
        /// (category 1) with mp 5 against a damage skill (category 0) with mp 20 returns 1, so the
        /// damage skill sorts first. Two damage skills with mp 10 fall through to id, and 0 comes
        /// back only when the ids also match. Both arguments must be non-null.
        /// </summary>
        public static int CompareSkill(Skill skill1, Skill skill2)
        {
            if (skill1.category > skill2.category)
            {
                return 1;
            }
            else if (skill1.category < skill2.category)
            {
                return -1;
            }

            if (skill1.mp > skill2.mp)
            {
                return 1;
            }
            else if (skill1.mp < skill2.mp)
            {
                return -1;
            }

            if (skill1.id > skill2.id)
            {
                return 1;
            }
            else if (skill1.id < skill2.id)
            {
                return -1;
            }

            return 0;
        }


        // このスキルを発動できるか
        public bool CanPassiveSkill(Dictionary<string, App.Model.Artifact.Artifact> artifacts, int jobId)
        {
            // 発動できるJOBか
            if (int.Parse(restriction_job_id) != CAN_USE_ALL_JOB &&
                int.Parse(restriction_job_id) != jobId)
            {
                // Rejects when the restriction is neither 0 nor the given job; e.g. restriction
                // "3" with jobId 5 returns false here, while "0" or "5" continue. int.Parse runs
                // in each check, so a bad restriction_job_id throws instead of returning false.
                return false;
            }

            // 全て発動できる場合
            if (artifact_types == null || artifact_types.Length == 0)
            {
                // No artifact type list means no artifact requirement; artifacts is not read on
                // this path.
                return true;
            }

            // Returns true on the first artifact whose master type is in artifact_types. With
            // types [A] and equipped artifacts of types B and A, it succeeds on the second; an
            // empty dictionary ends at false.
            foreach (App.Model.Artifact.Artifact artifact in artifacts.Values)
            {
                if (System.Array.IndexOf(artifact_types, artifact.Master.type) == -1)
                {
                    // 発動できない特性
                    continue;
                }

                // 発動特性あり
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null or non-Skill argument always counts as changed; otherwise only id is compared, so
        /// a record with the same id but a new name or mp reports unchanged.
        /// </summary>
        public override bool IsChanged(ModelBase model)
        {
            var newModel = model as Skill;
            if (newModel == null)
            {
                return true;
            }
            return this.id != newModel.id;
        }

        /// <summary>
        /// Shared by every Skill and assigned only through SetAtlasList in the shown code.
        /// </summary>
        public static App.View.Common.IconAtlasList iconAtlasList;
        public static string iconAtlasListPath = "Skill";
        public static string skillObjectListPath = "Skill";

        public string GetResourcePath()
        {
            return "skill";
        }
        public string GetResourceFileName()
        {
            // Passes icon as both arguments, so the file name is built from the icon value used
            // twice.
            return BattleServer.Shared.Util.Util.PathCombine(this.icon, this.icon);
        }
        public static void SetAtlasList(App.View.Common.IconAtlasList atlas) { iconAtlasList = atlas; }
        /// <summary>
        /// A null or empty name falls back to this skill's icon before asking the shared atlas
        /// list.
        /// </summary>
        public UIAtlas GetAtlas(string name = null)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = icon;
            }
            return iconAtlasList.GetAtlas(name);
        }

        /// <summary>
        /// 変更スキル有無を判定する
        /// </summary>
        public bool IsChangeSkill
        {
            get
            {
                // A null passive_content yields false instead of throwing.
                return this.passive_content != null && this.passive_content.IsChangeSkill;
            }
        }
    }
}
