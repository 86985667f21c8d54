/*
 * Implements a delayed death status: duration, hate and priority come from the death config
 * section, resistance is checked as StatusType.Death, and OnTimeLimit deals the character damage
 * equal to its current Hp.
 */
using App.Model.Master;
using BattleServer.Logic;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Message.SkillModule;
using BattleServer.Shared.Util;

namespace BattleServer.Shared.Model
{
    public class AbilityFate : Ability
    {
        public AbilityFate(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
        {
        }

        public override float TimeLimit
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.death.time; }
        }

        public override string IconName
        {
            get { return "icon_mode_10"; }
        }

        public override string IconEffectSpriteName
        {
            get { return "icon_mode_effect_09"; }
        }

        public override string StartEffectName
        {
            get { return "hit_death"; }
        }

        public override int StartHate
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.death.hate; }
        }

        public override StatusType ResistType
        {
            get { return StatusType.Death; }
        }

        public override int StartBalloonPriority
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.death.priority; }
        }

        /// <summary>
        /// Uses the character as both target and damage source and takes Hp at call time, not
        /// MaxHp; e.g. a character at 340 of 1000 Hp is dealt 340.
        /// </summary>
        public override void OnTimeLimit(BattleCharacter character)
        {
            character.ExecDamageSend(character, character.Model.Param.Hp);
        }
    }
}
