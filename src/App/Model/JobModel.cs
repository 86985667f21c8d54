/*
 * Holds a player's job state, exchanged in JSON under short keys, and works out level progress
 * from the job master and job-level tables. AddExp and CanAddExp cap exp at the exp value of the
 * job's maximum level. CanLevelUp and TryLevelUp find the level that the current exp reaches, so
 * the usual order is AddExp followed by TryLevelUp. CalculateJobExpBar and NeedExp measure
 * progress between the exp thresholds of the current level and the next level. RankingIcon and
 * SpecialSkills turn the rank and the main weapon into display data.
 */
using App.Model.Artifact;
using BattleServer.Shared.Logic;
using JsonFx;
using System.Linq;	// used only in LINQ

namespace App.Model
{
    public class JobModel : ModelBase
    {
        public const int DEFAULT_LEVEL = 1;
        [JsonName(Name = "ji")]
        public int id;
        [JsonName(Name = "jl")]
        public int level;
        [JsonName(Name = "jx")]
        public int exp;
        [JsonName(Name = "sp")]
        public int skill_point;
        [JsonName(Name = "eq")]
        public EquipmentStatus equipment;
        [JsonName(Name = "dr")]
        public EquipmentStatus dress;
        [JsonName(Name = "sl")]
        public Skill[] skills;
        [JsonName(Name = "tp")]
        public int totalPower;
        [JsonName(Name = "jr")]
        public int jobRank;

        /// <summary>
        /// job_id, job_level and job_exp are read-only aliases for id, level and exp.
        /// </summary>
        public int job_id
        {
            get { return this.id; }
        }

        public int job_level
        {
            get { return this.level; }
        }

        public int job_exp
        {
            get { return this.exp; }
        }

        public Master.Job Master
        {
            get
            {
                return BattleServer.Shared.Logic.MasterCacher<JobCacher, Master.Job>.Instance()
                    .FindMasterFromID(this.job_id);
            }
        }

        /// <summary>
        /// The first matching bucket wins: rank 7 gives best10, rank 51 gives best100, and any rank
        /// above 1000 gives best1001. A rank of 0 or below also falls into best10.
        /// </summary>
        public string RankingIcon
        {
            get
            {
                if (jobRank == 1)
                {
                    return "icon_rank_best1";
                }
                else if (jobRank == 2)
                {
                    return "icon_rank_best2";
                }
                else if (jobRank == 3)
                {
                    return "icon_rank_best3";
                }
                else if (jobRank <= 10)
                {
                    return "icon_rank_best10";
                }
                else if (jobRank <= 50)
                {
                    return "icon_rank_best50";
                }
                else if (jobRank <= 100)
                {
                    return "icon_rank_best100";
                }
                else if (jobRank <= 300)
                {
                    return "icon_rank_best300";
                }
                else if (jobRank <= 1000)
                {
                    return "icon_rank_best1000";
                }
                return "icon_rank_best1001";
            }
        }


        /// <summary>
        /// Exp is added only while it is below the exp of the maximum level, and the result is then
        /// clamped to that value. For example, with a cap of 1000 and exp 950, adding 100 gives
        /// 1050, which is clamped to 1000. The level itself is not changed here.
        /// </summary>
        public void AddExp(int exp)
        {
            if (CanAddExp())
            {
                this.exp += exp;

                var job = BattleServer.Shared.Logic.MasterCacher<JobCacher, Master.Job>.Instance().FindMasterFromID(id);
                var jobLevel = BattleServer.Shared.Logic.ArrayMasterCacher<JobLevelCacher, Master.JobLevel>.Instance().FindFromJobIdAndLevel(id, job.level_max);
                if (this.exp > jobLevel.exp)
                {
                    this.exp = jobLevel.exp;
                }
            }
        }

        public bool CanAddExp()
        {
            var job = BattleServer.Shared.Logic.MasterCacher<JobCacher, Master.Job>.Instance().FindMasterFromID(id);
            var jobLevel = BattleServer.Shared.Logic.ArrayMasterCacher<JobLevelCacher, Master.JobLevel>.Instance().FindFromJobIdAndLevel(id, job.level_max);
            return jobLevel.exp > exp;
        }

        public bool CanLevelUp()
        {
            // This finds the table row for the current exp and reports whether that row's level is
            // above the stored level.
            var jobLevel = BattleServer.Shared.Logic.ArrayMasterCacher<JobLevelCacher, Master.JobLevel>.Instance().FindFromJobIdAndExp(id, exp);
            return jobLevel.jobLevel > level;
        }

        /// <summary>
        /// The level is set to the level from the table even when it is not higher. The method
        /// returns true only when the level went up.
        /// </summary>
        public bool TryLevelUp()
        {
            var jobLevel = BattleServer.Shared.Logic.ArrayMasterCacher<JobLevelCacher, Master.JobLevel>.Instance().FindFromJobIdAndExp(id, exp);
            var isLevel = jobLevel.jobLevel > level;
            level = jobLevel.jobLevel;
            return isLevel;
        }

        /// <summary>
        /// Gives the fraction of the way from the current level's threshold to the next one. For
        /// example, with a level-3 threshold of 200, a level-4 threshold of 500 and exp of 350, it
        /// returns 150/300 = 0.5. At maximum level it returns 0.
        /// </summary>
        public float CalculateJobExpBar()
        {
            var jobLevel = this.job_level;
            if (this.isMaxLevel)
            {
                return 0.0f;
            }

            var nextLevel = BattleServer.Shared.Logic.ArrayMasterCacher<JobLevelCacher, Master.JobLevel>.Instance()
                .FindFromJobIdAndLevel(this.id, jobLevel + 1);

            var jobLevle = BattleServer.Shared.Logic.ArrayMasterCacher<JobLevelCacher, Master.JobLevel>.Instance()
                .FindFromJobIdAndLevel(this.id, jobLevel);

            // If a table row is missing, the error is logged and 0 is returned.
            if (nextLevel == null || jobLevle == null)
            {
                BattleServer.Shared.UnityWrap.DebugWrap.LogError("CalculateJobExpBar Error id:" + id + ", jobLevel=" + jobLevel);
                return 0;
            }
            var hasExp = this.job_exp - jobLevle.exp;
            var nextLevelReqExp = nextLevel.exp - jobLevle.exp;

            return (float)hasExp / nextLevelReqExp;
        }

        /// <summary>
        /// The job master is looked up again on every read through Master.
        /// </summary>
        public bool isMaxLevel
        {
            get
            {
                return this.job_level >= this.Master.level_max;
            }
        }

        /// <summary>
        /// Gives the exp still needed for the next level; with the example above it returns 300 -
        /// 150 = 150. It returns 0 at maximum level.
        /// </summary>
        public int NeedExp()
        {
            var jobLevel = this.job_level;
            if (this.isMaxLevel)
            {
                return 0;
            }

            var nextLevel = BattleServer.Shared.Logic.ArrayMasterCacher<JobLevelCacher, Master.JobLevel>.Instance()
                .FindFromJobIdAndLevel(this.id, jobLevel + 1);

            var jobLevle = BattleServer.Shared.Logic.ArrayMasterCacher<JobLevelCacher, Master.JobLevel>.Instance()
                .FindFromJobIdAndLevel(this.id, jobLevel);

            var hasExp = this.job_exp - jobLevle.exp;
            var nextLevelReqExp = nextLevel.exp - jobLevle.exp;

            return nextLevelReqExp - hasExp;
        }

        /// <summary>
        /// Builds one Skill with only its id set for each active skill id of the main weapon's
        /// artifact. It returns an empty array when there is no main weapon or the artifact has no
        /// skill ids.
        /// </summary>
        public Skill[] SpecialSkills
        {
            get
            {
                if (equipment.mainweapon == null)
                {
                    return new Skill[0];
                }
                var artifact = BattleServer.Shared.Logic.MasterCacher<ArtifactCacher, App.Model.Master.Artifact>.Instance()
                    .FindFromID(equipment.mainweapon.artifactMasterId);
                if (artifact.activeSkillIds == null)
                {
                    return new Skill[0];
                }
                return artifact.activeSkillIds.Select((id) => new Skill() { id = id }).ToArray();
            }
        }
    }
}
