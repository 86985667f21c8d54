/*
 * Implements paralysis and its neutral variant as timed statuses whose effect is a random chance
 * to fail each skill cast. OnSkillCast returns SkillModuleErrorType.Paralysis when the roll fails
 * and Success otherwise, leaving the caller to act on the result. Duration, start hate, balloon
 * priority and fail chance come from the paralysis or paralysis_neutral config section, read
 * through the config cacher on each access.
 */
using App.Model.Master;
using BattleServer.Logic;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Message.SkillModule;
using BattleServer.Shared.Util;

namespace BattleServer.Shared.Model
{
    public class AbilityParalysis : Ability
    {
        public AbilityParalysis(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
        {
        }

        public override float TimeLimit
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.paralysis.time; }
        }

        public override string IconName
        {
            get { return "icon_mode_15"; }
        }

        public override string StartEffectName
        {
            get { return "hit_paralysis"; }
        }

        public override string StartSeName
        {
            get { return "se_09_hit_paralyze"; }
        }

        public override int StartHate
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.paralysis.hate; }
        }

        public override StatusType ResistType
        {
            get { return StatusType.Paralysis; }
        }

        public override int StartBalloonPriority
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.paralysis.priority; }
        }

        /// <summary>
        /// Fails the cast when the drawn Random.Value is below failProbability; e.g. with 0.3 a
        /// draw of 0.2 returns Paralysis and a draw of 0.5 returns Success. The character and skill
        /// arguments play no part in the roll.
        /// </summary>
        public override SkillModuleErrorType OnSkillCast(BattleCharacter character, BattleSkill skill)
        {
            if(Random.Value < SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.paralysis.failProbability)
            {
                return SkillModuleErrorType.Paralysis;
            }
            return SkillModuleErrorType.Success;
        }
    }

    /// <summary>
    /// Inherits icons, effects, sound and the Paralysis resist type; only neutrality and the config
    /// section differ.
    /// </summary>
    public class AbilityParalysisNeutral : AbilityParalysis
    {
        public AbilityParalysisNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter)
            : base(status, value, sourceCharacter)
        {
        }

        public override bool IsNeutral
        {
            get { return true; }
        }

        public override float TimeLimit
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.paralysis_neutral.time; }
        }

        public override int StartHate
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.paralysis_neutral.hate; }
        }

        public override int StartBalloonPriority
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.paralysis_neutral.priority; }
        }

        /// <summary>
        /// Repeats the base roll in full rather than through a shared helper, reading
        /// paralysis_neutral.failProbability, so a change to the base check has to be mirrored
        /// here.
        /// </summary>
        public override SkillModuleErrorType OnSkillCast(BattleCharacter character, BattleSkill skill)
        {
            if(Random.Value < SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.paralysis_neutral.failProbability)
            {
                return SkillModuleErrorType.Paralysis;
            }
            return SkillModuleErrorType.Success;
        }
    }
}
