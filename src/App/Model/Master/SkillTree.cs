/*
 * Skill tree node row tying a job and node id to a skill and point value; the Skill property looks
 * the skill up by skill_id in the skill master cache on every read.
 */
using BattleServer.Shared.Logic;

namespace App.Model.Master
{
    [System.Serializable]
    public class SkillTree : ModelBase
    {
        public enum Enable
        {
            can,
            read,
            lack,
            restrict,
            done,
        }

        public int job_id;
        public int node_id;
        public int skill_id;
        public int point;
        public string ins_date;

        public Skill Skill { get { return MasterCacher<SkillCacher, Skill>.Instance().FindMasterFromID(this.skill_id); } }
    }
}
