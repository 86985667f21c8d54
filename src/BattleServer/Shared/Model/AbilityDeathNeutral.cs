/*
 * Marks the death status inherited from AbilityDeath as neutral and reads its start hate and
 * balloon priority from the death_neutral config section, leaving every other property and hook to
 * the base class.
 */
using App.Model.Master;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Message.SkillModule;

namespace BattleServer.Shared.Model
{
    public class AbilityDeathNeutral : AbilityDeath
    {
        public AbilityDeathNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
        {
        }

        public override bool IsNeutral
        {
            get { return true; }
        }

        public override int StartHate
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.death_neutral.hate; }
        }

        public override int StartBalloonPriority
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.death_neutral.priority; }
        }
    }
}
