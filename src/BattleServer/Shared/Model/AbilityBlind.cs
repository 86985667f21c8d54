/*
 * Defines the blind status effect, whose duration, start hate and balloon priority are read from
 * the blind section of the client config on each property access, while icon, effect and sound
 * names are fixed strings. Its one behavioural hook lowers a hit probability by a configured
 * amount.
 */
using App.Model.Master;
using BattleServer.Logic;
using BattleServer.Shared.Logic;

namespace BattleServer.Shared.Model
{
    public class AbilityBlind : Ability
    {
        public AbilityBlind(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
        {
        }

        public override float TimeLimit
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.blind.time; }
        }

        public override string IconName
        {
            get { return "icon_mode_16"; }
        }

        public override string StartEffectName
        {
            get { return "hit_blindness"; }
        }

        public override string StartSeName
        {
            get { return "se_47_hit_dark_b"; }
        }

        public override int StartHate
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.blind.hate; }
        }

        public override StatusType ResistType
        {
            get { return StatusType.Blind; }
        }

        public override int StartBalloonPriority
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.blind.priority; }
        }

        /// <summary>
        /// Subtracts the configured hitFactor from the incoming probability; e.g. 0.9 with a
        /// hitFactor of 0.3 yields 0.6. The result is not clamped here, so it can go below zero.
        /// </summary>
        public override float OnCalcHitProbability(float probability)
        {
            return probability - SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.blind.hitFactor;
        }
    }
}
