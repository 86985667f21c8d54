/*
 * Holds the battle parameters of an enemy, built from a monster or NPC master row plus a drop
 * rarity. The constructor records only the identifiers of that row. The monster property looks the
 * row up lazily through the master caches and keeps it in a field excluded from both binary and
 * JSON serialization. A deserialized instance therefore finds it again from is_npc, monster_id,
 * monster_level and monster_level_id. Size, scale, metal and big-model answers all read that
 * resolved row.
 */
namespace BattleServer.Shared.Model
{
    using System;
    using App.Model;
    using Master = App.Model.Master;
    using App.Model.Master;
    using BattleServer.Shared.Logic;
    using JsonFx;

    /// <summary>
    /// モンスタパラメータ
    /// </summary>
    [Serializable]
    public class MonsterParameter : FinalParameter
    {
        public bool is_npc;
        public int monster_id;
        public int monster_level;
        public int monster_level_id;
        [NonSerialized]
        [JsonIgnore]
        private App.Model.Master.Monster monster_master_;
        public RarityType dropRarity;

        /// <summary>モンスターマスターデータ </summary>
        public App.Model.Master.Monster monster
        {
            get
            {
                // The row is resolved once per instance; after deserialization the cache field is
                // null again, so the first read repeats the lookup.
                if (monster_master_ == null)
                {
                    if (is_npc)
                    {
                        // NPC rows are found by id and level, other monsters by their level id
                        // alone; if the lookup returns null, the field stays null and the next
                        // read retries.
                        monster_master_ = MasterCacher<NpcCacher, Master.NpcBase>.Instance().FindFromIDAndLevel(monster_id, monster_level);
                    }
                    else
                    {
                        monster_master_ = MasterCacher<MonsterCacher, Master.MonsterBase>.Instance().FindFromLevelId(monster_level_id);
                    }
                }
                return monster_master_;
            }
        }

        /// <summary>ドロップするアイテムのレア度 </summary>
        public override RarityType DropRarity
        {
            get { return this.dropRarity; }
        }

        /// <summary>
        /// メタルかどうか？ 
        /// </summary>
        public override bool IsMetal
        {
            // Any nonzero is_metal value counts as metal.
            get { return this.monster.is_metal != 0; }
        }

        /// <summary>
        /// 大きいかどうか 
        /// </summary>
        public override bool IsBigModel
        {
            get { return this.monster.IsBig; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MonsterParameter(BasicParameter basicParam, Master.Monster monsterMaster, RarityType dropRarity)
            : base(basicParam)
        {
            // The identifiers must be set before monster is first used below, because that
            // property resolves from them and not from the monsterMaster argument itself.
            this.is_npc = (monsterMaster is Master.Npc);
            this.monster_id = monsterMaster.id;
            this.monster_level = monsterMaster.level;
            this.monster_level_id = monsterMaster.level_id;                        
            this.dropRarity = dropRarity;
            this.IsOnline = false;
            this.DeadType = (MonsterDeadType)monsterMaster.deadType;

            //スキル
            if (this.monster.skill_ids.Length > 0)
            {
                // Only the first listed skill becomes the auto attack; with an empty list,
                // AttackSkillId keeps its inherited value.
                AttackSkillId = this.monster.skill_ids[0];
            }

            //役割、憎しみ
            Master.Job jobData = MasterCacher<JobCacher, Master.Job>.Instance().FindFromID(this.monster.job_id);

            // If the monster's job id is not in the job master, Role and BaseHate keep their
            // inherited values.
            if (jobData != null)
            {
                this.Role = jobData.role;
                this.BaseHate = jobData.hate;
            }

            // Passive skills are set up with no passive list, no artifacts and job id 0.
            SetPassiveSkills(null, null, 0);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MonsterParameter(Master.Monster monster, RarityType dropRarity)
            : this(new BasicParameter(monster), monster, dropRarity)
        {
        }

        /// <summary>
        /// シリアライズ用
        /// </summary>
        public MonsterParameter()
            : base(null)
        {
        }

        /// <summary>
        /// モンスターデータ
        /// </summary>
        public App.Model.Master.Monster GetMonsterData()
        {
            return this.monster;
        }

        /// <summary>
        /// サイズ
        /// </summary>
        public override int GetSize() { return this.monster.size; }

        /// <summary>
        /// スケール
        /// </summary>
        public override float GetScale() { return this.monster.scale; }

        /// <summary>
        /// 文字列コンバート
        /// </summary>
        public override string ToString()
        {
            // Only the HP and MP figures appear in the string.
            return string.Format("hp={0}, max hp={1}, mp={2}, max mp={3}"
            , Hp, MaxHp, Mp, MaxMp);
        }
    }
}
