/*
 * Pairs a skill with an index and, optionally, an artifact; the constructor only stores the three
 * values.
 */
namespace App.Model.Artifact
{
    public class SynthesizeSkill : ModelBase
    {
        public int index;
        public App.Model.Master.Skill skill;
        public Artifact artifact;

        public SynthesizeSkill(int index, App.Model.Master.Skill skill, Artifact artifact = null)
        {
            this.index = index;
            this.skill = skill;
            this.artifact = artifact;
        }
    }
}
