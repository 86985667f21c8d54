/*
 * Plain container of skill dictionaries, job models, slot lists and a current index, filled from
 * outside and with no behavior of its own.
 */
using System.Collections.Generic;

namespace App.Model.Master
{
    public class AllSkillMaster
    {
        public Dictionary<string,Skill> setable;
        public Dictionary<string, Skill> tree;
        public Dictionary<string, Skill> inventory;
        public Dictionary<string, Skill> master_skills;
        public List<JobModel> jobs;
        public List<List<string>> slots;
        public string current_index;
        public List<Skill> skills;

        public AllSkillMaster()
        {
        }
    }
}
