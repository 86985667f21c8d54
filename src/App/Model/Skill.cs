/*
 * Holds a skill id and looks up its master record through the skill cache on first access to
 * Master, then reuses that result. A null lookup is retried on every access.
 */
using BattleServer.Shared.Logic;

namespace App.Model
{
    public class Skill : ModelBase
    {
        public int id;
        private App.Model.Master.Skill master;

        public Master.Skill Master
        {
            get
            {
                if (master == null)
                {
                    master = MasterCacher<BattleServer.Shared.Logic.SkillCacher, App.Model.Master.Skill>.Instance().FindMasterFromID(id);
                }
                return master;
            }
        }
    }
}
