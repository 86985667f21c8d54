/*
 * Declares the skill master asset and SkillJson, the JSON shape its Master attribute names for
 * /master/skill. JsonName maps skill_tree_types and skill_trees onto fields, while skills matches
 * by field name.
 */
using App.Model;
using App.Model.Master;
using App.Util;
using JsonFx;
using UnityEngine;

namespace App.Model.MasterAssets
{
    using Skill = App.Model.Master.Skill;
    [Master("/master/skill", typeof(SkillJson))]
    class SkillAsset : MasterAssetBase
    {
        public Skill[] skills = new Skill[0];
        public SkillTreeType[] skillTreeTypes = new SkillTreeType[0];
        public SkillTree[] skillTrees = new SkillTree[0];
    }


    class SkillJson
    {
        public Skill[] skills = new Skill[0];
        [JsonName(Name = "skill_tree_types")]
        public SkillTreeType[] skillTreeTypes = new SkillTreeType[0];
        [JsonName(Name = "skill_trees")]
        public SkillTree[] skillTrees = new SkillTree[0];
    }
}
