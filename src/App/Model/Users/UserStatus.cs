/*
 * Holds a user's profile and job data as deserialized by JsonFx, and builds equipment views from
 * it. Each job carries its own equipment: artifacts reads the job chosen by job_id, and dress lays
 * the current job's dress slots over it. The anima_1 and anima_2 slots of that merged dress drive
 * soul_id, the avatar scale and position, and the cached anima skill lists, each resolved through
 * a master cache. Passive skills and the equipped subweapon decide whether dual weapons are
 * allowed and worn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Model.Artifact;
using UnityEngine;

namespace App.Model.Users
{
    public class UserStatus : ModelBase
    {
        public int uid;

        /// <summary>
        /// クライアントID(EX:1-XXXXXXXXXXX)
        /// </summary>
        public int cid;

        /// <summary>
        /// めりフェス用ユーザーID
        /// </summary>
        public string muid;

        /// <summary>
        /// ニックネーム
        /// </summary>
        public string nickname;

        /// <summary>
        /// 一言メッセージ
        /// </summary>
        public string comment;

        /// <summary>
        /// ユーザーサムネイルURL
        /// </summary>
        public string thumbnail_url;

        /// <summary>
        /// フレンド人数
        /// </summary>
        public int friend_num;

        /// <summary>
        /// フレンド上限
        /// </summary>
        public int max_friend_num;

        /// <summary>
        /// 最終ログイン？
        /// </summary>
        public DateTime last_access_date;

        /// <summary>
        /// サブ職業 0ならなし
        /// </summary>
        public int job_id;
		/// <summary>
		/// Serialized under the JSON key sub_job_id; SubCurrentJob looks for the job whose job_id
		/// equals it.
		/// </summary>
		[JsonFx.JsonName(Name="sub_job_id")]
		public int subJobId;
		
        public JobModel[] jobs;

        /// <summary>
        /// パッシブスキル
        /// </summary>
		[JsonFx.JsonName(Name = "passive_skills")]
        public Skill[] passiveSkills;

        /// <summary>
        /// 暗殺１回目復活スキル習得数
        /// </summary>
		[JsonFx.JsonName(Name="revive_skill_cnt")]
		public int reviveSkillCount;

        /// <summary>
        /// Returns 0 when dress has no anima_1 entry, when that artifact is stealth, or when the
        /// anima master has no entry for it; otherwise it returns the master's npc_id. AvatorScale
        /// and AvatorPosition read 0 as no anima.
        /// </summary>
        public int soul_id
        {
            get
            {
                if (!dress.ContainsKey(Master.Artifact.Position.anima_1.ToString()))
                {
                    return 0;
                }
                var artifact = dress[Master.Artifact.Position.anima_1.ToString()];
                if (artifact.stealth)
                {
                    return 0;
                }

                var m = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.ArtifactAnimaCacher, Master.ArtifactAnima>.Instance().FindFromID(artifact.artifactMasterId);
                if (m == null)
                {
                    return 0;
                }
                return m.npc_id;
            }
        }
        public int soul_lv
        {
            get
            {
                // Fixed at 1, whatever the equipment or job.
                return 1;
            }
        }

        public Avatar avatar;

        public bool is_login;
        public bool is_gm;

        /// <summary>
        /// 招待可能か
        /// 0:不可、1:可能
        /// </summary>
        public bool enable_invite;

        public string guild_comment;


        /// <summary>
        /// Not serialized; reads and writes the equipment of the job whose id equals job_id.
        /// </summary>
        [JsonFx.JsonIgnore]
        public Dictionary<string, Artifact.Artifact> artifacts
        {
            get
            {
                // Matches JobModel.id against job_id, while CurrentJob matches JobModel.job_id, which
                // returns id, so the two lookups find the same job.
                var job = Array.Find(jobs, a => a.id == job_id);
                if (job == null)
                {
                    // With no matching job a new empty dictionary is returned, so entries added to
                    // it are not stored anywhere.
                    return new Dictionary<string, Artifact.Artifact>();
                }
                return job.equipment.artifacts;
            }
            set
            {
                var job = Array.Find(jobs, a => a.id == job_id);
                // With no matching job the assignment is dropped.
                if (job != null)
                {
                    job.equipment.artifacts = value;
                }
            }
        }

        /// <summary>
        /// Builds a new dictionary on every read: job artifacts go in first, then CurrentJob's
        /// dress entries overwrite any equal key, so if both hold anima_1 the dress one wins. Needs
        /// a job whose job_id equals job_id, because CurrentJob uses First.
        /// </summary>
        public Dictionary<string, Artifact.Artifact> dress
        {
            get
            {
                var ret = new Dictionary<string, Artifact.Artifact>();
                foreach (var artifact in artifacts)
                {
                    ret[artifact.Key] = artifact.Value;
                }
                foreach (var dress in CurrentJob.dress.artifacts)
                {
                    ret[dress.Key] = dress.Value;
                }
                return ret;
            }
        }

        public Item[] items;

        public int Anima1ArtifactId
        {
            get
            {
                return GetAnimaArtifactId(Master.Artifact.Position.anima_1.ToString());
            }
        }

        public int Anima2ArtifactId
        {
            get
            {
                return GetAnimaArtifactId(Master.Artifact.Position.anima_2.ToString());
            }
        }

        /// <summary>
        /// Filled on the first read of Anima1SkillIds and not cleared anywhere in this class, so
        /// later equipment changes leave it as it was.
        /// </summary>
        private int[] anima1SkillIds;
        public int[] Anima1SkillIds
        {
            get
            {
                if (anima1SkillIds == null)
                {
                    anima1SkillIds = GetAnimaSkillIds(Anima1ArtifactId);
                }
                return anima1SkillIds;
            }
        }

        private int[] anima2SkillIds;
        public int[] Anima2SkillIds
        {
            get
            {
                if (anima2SkillIds == null)
                {
                    anima2SkillIds = GetAnimaSkillIds(Anima2ArtifactId);
                }
                return anima2SkillIds;
            }
        }

        public int[] poses;

        // ジョブ上限
        public int GetMaxLevel()
        {
            // Starts at 1, so an empty jobs array gives 1; job levels 3 and 7 give 7.
            var levelMax = 1;
            foreach (var job in jobs)
            {
                if (job.job_level > levelMax)
                    levelMax = job.job_level;
            }

            return levelMax;
        }

        // ジョブ総計
        public int GetLevelSum()
        {
            // An empty jobs array gives 0; levels 3 and 7 give 10.
            var levelSum = 0;
            foreach (var job in jobs)
            {
                levelSum += job.job_level;
            }

            return levelSum;
        }

        //現在のジョブを返す
        public JobModel CurrentJob
        {
            get
            {
                // First throws InvalidOperationException when no job's job_id equals job_id; dress
                // and everything built on it depend on this.
                var a = jobs.First(i => i.job_id == job_id);

                return a;
            }
        }

        public JobModel SubCurrentJob
        {
            get
            {
                // Array.Find gives null when nothing matches, for example when subJobId is 0 and
                // no job has job_id 0.
                var a = Array.Find(jobs, i => i.job_id == subJobId);
                return a;
            }
        }


        public Vector3 AvatorScale
        {
            get
            {
                // The default of 60 on every axis is used when there is no anima or the master has
                // no scale values.
                var scale = new Vector3(60.0f, 60.0f, 60.0f);
                if (soul_id == 0)
                {
                    return scale;
                }
                // A nonzero soul_id means anima_1 is in dress and its anima master was found, so
                // these lookups match. A non-empty scale array must hold at least three values.
                var dressArtifact = dress[Master.Artifact.Position.anima_1.ToString()];
                var animaArtifact = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.ArtifactAnimaCacher, Master.ArtifactAnima>.Instance().FindFromID(dressArtifact.artifactMasterId);
                if (animaArtifact.scale == null || animaArtifact.scale.Length == 0)
                {
                    return scale;
                }
                return new Vector3(animaArtifact.scale[0], animaArtifact.scale[1], animaArtifact.scale[2]);
            }
        }

        public Vector3 AvatorPosition
        {
            get
            {
                // The default offset (0, -240, 0) is used when there is no anima or the position
                // array is empty; a non-empty array must hold at least three values.
                var pos = new Vector3(0, -240.0f, 0);
                if (soul_id == 0)
                {
                    return pos;
                }
                var dressArtifact = dress[Master.Artifact.Position.anima_1.ToString()];
                var animaArtifact = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.ArtifactAnimaCacher, Master.ArtifactAnima>.Instance().FindFromID(dressArtifact.artifactMasterId);
                if (animaArtifact.position == null || animaArtifact.position.Length == 0)
                {
                    return pos;
                }
                return new Vector3(animaArtifact.position[0], animaArtifact.position[1], animaArtifact.position[2]);
            }
        }

        private int GetAnimaArtifactId(string key)
        {
            if (!dress.ContainsKey(key))
            {
                return 0;
            }
            var artifact = dress[key];
            return artifact.artifactMasterId;
        }

        private int[] GetAnimaSkillIds(int animaArtifactId)
        {
            var ret = new List<int>();
            // Uses the general artifact master, while soul_id uses the anima master. Collects
            // active skills, then transcendence ids, then the auto-attack skill if it is nonzero.
            // An unknown id gives an empty array, not null.
            var artifact = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.ArtifactCacher, Master.Artifact>.Instance().FindFromID(animaArtifactId);
            if (artifact != null)
            {
                if (artifact.activeSkillIds != null)
                {
                    ret.AddRange(artifact.activeSkillIds);
                }
                if (artifact.transcendenceIds != null)
                {
                    ret.AddRange(artifact.transcendenceIds);
                }
                if (artifact.autoattack_skill_id != 0)
                {
                    ret.Add(artifact.autoattack_skill_id);
                }
                // キャンセルスキルIDは含めない
            }
            return ret.ToArray();
        }

        public bool IsAnima1Skill(int skillId)
        {
            if (Anima1SkillIds == null)
            {
                return false;
            }
            return Anima1SkillIds.Any(id => id == skillId);
        }

        public bool IsAnima2Skill(int skillId)
        {
            if (Anima2SkillIds == null)
            {
                return false;
            }
            return Anima2SkillIds.Any(id => id == skillId);
        }

        // 片手剣とスタッフ両方装備出来るかどうか
        public bool CanEquipDualWeapon()
        {
            // True when any passive skill has a master that allows it for the current artifacts
            // and job_id and whose passive content marks dual weapons. A null passiveSkills array
            // gives false.
            return passiveSkills != null && passiveSkills.Any(s => s.Master != null && s.Master.CanPassiveSkill(artifacts, job_id) && s.Master.passive_content != null && s.Master.passive_content.isDualWeapon);
        }

        // 片手剣とスタッフ両方装備しているかどうか
        public bool IsEquipDualWeapon()
        {
            if (!CanEquipDualWeapon())
            {
                return false;
            }
            // The subweapon slot must exist and hold a non-null artifact; that artifact master's
            // isDual flag decides the result.
            if (!artifacts.ContainsKey(Master.Artifact.Position.subweapon.ToString()) || artifacts[Master.Artifact.Position.subweapon.ToString()] == null)
            {
                return false;
            }
            var dualWeapon = artifacts[Master.Artifact.Position.subweapon.ToString()];
            return dualWeapon.Master.isDual;
        }
    }
}
