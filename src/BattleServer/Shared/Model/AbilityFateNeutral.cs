/*
 * Neutral variant of AbilityFate that swaps in the death_neutral config section for duration,
 * start hate and balloon priority, while inheriting the icons, the Death resist type and the
 * OnTimeLimit damage equal to current Hp.
 */
using App.Model.Master;
using BattleServer.Shared.Logic;

namespace BattleServer.Shared.Model
{
    public class AbilityFateNeutral : AbilityFate
    {
        public AbilityFateNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
        {
        }

        public override bool IsNeutral
        {
            get { return true; }
        }

        /// <summary>
        /// Reads death_neutral.time instead of death.time, so the neutral timer can be tuned
        /// separately from the base one.
        /// </summary>
        public override float TimeLimit
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.death_neutral.time; }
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
