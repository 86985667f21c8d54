/*
 * Pairs a skill with the kind of slot it fills; one constructor takes the kind directly and the
 * other derives it from the skill.
 */
using System;
using App.Model.Master;

namespace App.Model.Artifact
{
    using Skill = App.Model.Master.Skill;
    public class ArtifactSkill : ModelBase
    {
        public ArtifactSkillType type;
        public Skill skill;

        public ArtifactSkill(ArtifactSkillType type, Skill skill)
        {
            this.type = type;
            this.skill = skill;
        }

        /// <summary>
        /// Active skills with the npc use type become npcactive, other active skills become
        /// mainactive, and passive skills become passive; any other skill type leaves type at its
        /// default.
        /// </summary>
        public ArtifactSkill(Skill skill)
        {
            switch (skill.type) {
            case Skill.Type.active:
                type = (skill.use_type == Skill.SkillUseType.npc) ? ArtifactSkillType.npcactive : ArtifactSkillType.mainactive;
                break;
            case Skill.Type.passive:
                type = ArtifactSkillType.passive;
                break;
            }
            this.skill = skill;
        }

        public bool isActive
        {
            get
            {
                return (type != ArtifactSkillType.passive && type != ArtifactSkillType.autoattack);
            }
        }
    }
}
