/*
 * Merges skill-change boost master rows into one accumulated boost per skill id and applies such a
 * boost to a skill's module list. Add spreads a master row over each of its skill ids. Each merge
 * adds levels, appends modules and combines the damage rate into the entry for that id, creating
 * the entry on first use. Get returns null for ids never added.
 */
namespace BattleServer.Shared.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using App.Model;
    using Master = App.Model.Master;
    using BattleServer.Shared.Logic;

    /// <summary>
    /// Accumulated boost for one skill; damage starts at 1.0, the neutral value for the additive
    /// merge in Add.
    /// </summary>
    public class SkillChangeBoost
    {
        public int element = 0;
        public int elementLevel = 0;
        public SkillModule[] addModule;
        public SkillModule[] replaceModule;
		public int replaceElement = 0;
        public int race = 0;
        public int raceLevel = 0;
        public Master.Skill.SkillDamageType damageType;
        public float damage = 1.0f;
    }

    public class SkillChangeBoosts
    {
        public Dictionary<int, SkillChangeBoost> list =  new Dictionary<int, SkillChangeBoost>();

        public SkillChangeBoosts(){
        }

        public void Add(Master.SkillChangeBoost boost)
        {
            // A row without skill ids adds nothing.
            if (boost.skillIds == null)
            {
                return;
            }
            foreach (int skillId in boost.skillIds)
            {
                Add(skillId, boost);
            }
        }

        public void Add(int skillId, Master.SkillChangeBoost boost)
        {
            SkillChangeBoost skillChangeBoost = new SkillChangeBoost();
            if (!list.ContainsKey(skillId))
            {
                list.Add(skillId, skillChangeBoost);
            }
            skillChangeBoost = list[skillId];
            // replaceElement, and damageType below, are overwritten, so the last row merged wins.
            skillChangeBoost.replaceElement = boost.replaceElement;

            // A different element replaces the current one and restarts its level. For example,
            // element 2 at level 3 plus a row for element 2 level 1 gives level 4, but a row for
            // element 5 level 2 gives element 5 at level 2. Race follows the same rule below.
            if (skillChangeBoost.element != boost.element)
            {
                skillChangeBoost.element = boost.element;
                skillChangeBoost.elementLevel = 0;
            }
            skillChangeBoost.elementLevel += boost.elementLevel;

            // Modules from each row are appended after those already merged, in merge order.
            if (boost.addModule != null && boost.addModule.Length > 0)
            {
                List<SkillModule> addModules = skillChangeBoost.addModule == null
                    ? new List<SkillModule>()
                    : new List<SkillModule>(skillChangeBoost.addModule);
                addModules.AddRange(boost.addModule);
                skillChangeBoost.addModule = addModules.ToArray();
            }
            if (boost.replaceModule != null && boost.replaceModule.Length > 0)
            {
                List<SkillModule> replaceModules = skillChangeBoost.replaceModule == null
                    ? new List<SkillModule>()
                    : new List<SkillModule>(skillChangeBoost.replaceModule);
                replaceModules.AddRange(boost.replaceModule);
                skillChangeBoost.replaceModule = replaceModules.ToArray();
            }
            // Damage rates stack additively around 1.0: starting at 1.0, a row of 1.2 gives 1.2,
            // and another of 1.3 then gives 1.5.
            skillChangeBoost.damage = skillChangeBoost.damage + boost.damage - 1.0f;
            if (skillChangeBoost.race != boost.race)
            {
				skillChangeBoost.race = boost.race;
				skillChangeBoost.raceLevel = 0;
            }
			skillChangeBoost.raceLevel += boost.raceLevel;
			skillChangeBoost.damageType = boost.damageType;
        }

        /// <summary><see cref="list"/>からキーを指定して要素を取得する</summary>
        /// <param name="skillId">skillId</param>
        public SkillChangeBoost Get(int skillId)
        {
            if (this.list.ContainsKey(skillId))
            {
                return this.list[skillId];
            }
            return null;
        }

        /// <summary>skillChangeBoostのClassMemberの検査をして、Modulesの変更リストを返す</summary>
        public List<SkillModule> GetSkillModuleListReflectSkillChange(List<SkillModule> moduleList, SkillChangeBoost changeBoost)
        {
            // A null changeBoost returns the list untouched. A replacement list, when present,
            // discards the given modules, and added modules are then appended. With no
            // replacement, the additions go into the caller's own list object, which is also the
            // one returned.
            if (changeBoost != null)
            {
                if (changeBoost.replaceModule != null)
                {
                    moduleList = changeBoost.replaceModule.ToList();
                }
                if (changeBoost.addModule != null)
                {
                    moduleList.AddRange(changeBoost.addModule);
                }
            }
            return moduleList;
        }
    }
}
