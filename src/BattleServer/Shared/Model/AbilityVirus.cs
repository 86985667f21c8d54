/*
 * Implements virus and its neutral variant as statuses that block all healing by turning any heal
 * amount into 0. Duration and start hate are read from the poison and poison_neutral config
 * sections and resistance is checked as Poison, while balloon priority has its own virus and
 * virus_neutral entries. Unlike poison, no damage is dealt on auto-attack intervals.
 */
using App.Model.Master;
using BattleServer.Logic;
using BattleServer.Shared.Logic;

namespace BattleServer.Shared.Model
{
    public class AbilityVirus : Ability
    {
        public AbilityVirus(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
        {
        }

        /// <summary>
        /// Shares poison's duration, so tuning poison.time also changes how long virus lasts.
        /// </summary>
        public override float TimeLimit
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.poison.time; }
        }

        public override string IconName
        {
            get { return "icon_mode_22"; }
        }

        public override string StartEffectName
        {
            get { return "hit_virus"; }
        }

        public override string StartSeName
        {
            get { return "se_33_action_poison_b"; }
        }

        public override int StartHate
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.poison.hate; }
        }

        public override StatusType ResistType
        {
            get { return StatusType.Poison; }
        }

        public override int StartBalloonPriority
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.virus.priority; }
        }

        public override bool IsOverwrite
        {
            get { return true; }
        }

        //回復受付けられない
        public override int OnHeal(int heal, BattleCharacter character)
        {
            // Returns 0 whatever the incoming amount: a heal of 500 yields 0, as does a heal of 0.
            return 0;
        }
    }

    /// <summary>
    /// Only neutrality, duration, hate and priority change; the zero-heal rule and the Poison
    /// resist type are inherited.
    /// </summary>
    public class AbilityVirusNeutral : AbilityVirus
    {
        public AbilityVirusNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
        {
        }

        public override bool IsNeutral
        {
            get { return true; }
        }

        public override float TimeLimit
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.poison_neutral.time; }
        }

        public override int StartHate
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.poison_neutral.hate; }
        }

        public override int StartBalloonPriority
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.virus_neutral.priority; }
        }
    }
}
