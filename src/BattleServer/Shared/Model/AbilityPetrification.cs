/*
 * Defines two linked statuses, each with a neutral variant: a timed petrification that turns into
 * a stone status when its time runs out, and the stone status itself. Petrification only sets
 * presentation and config values until OnTimeLimit, which adds a Stone ability on the same
 * character with the original source, notifies through OnSendAbility and cancels each non-null
 * skill in SkillList. Stone uses float.MaxValue as its time limit, forbids skills and covering,
 * stops the auto-attack counter, sets IsIllnessFreeze and reports Stone for IsActionWaitCancel.
 * Neutral variants read hate, priority and, for petrification, duration from
 * petrification_neutral.
 */
using App.Model.Master;
using BattleServer.Logic;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Message.SkillModule;
using BattleServer.Shared.Util;

namespace BattleServer.Shared.Model
{
    public class AbilityStone : Ability
    {
        public AbilityStone(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
        {
        }

        /// <summary>
        /// float.MaxValue in place of a config value, so elapsed time alone is not expected to end
        /// stone.
        /// </summary>
        public override float TimeLimit
        {
            get { return float.MaxValue; }
        }

        public override string IconName
        {
            get { return "icon_mode_11"; }
        }

        public override string StartEffectName
        {
            get { return "hit_stone"; }
        }

        public override string StartSeName
        {
            get { return "se_55_hit_mineralization"; }
        }

        public override int StartHate
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.petrification.hate; }
        }

        public override StatusType ResistType
        {
            get { return StatusType.Petrification; }
        }

        public override int StartBalloonPriority
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.petrification.priority; }
        }

        public override bool IsOverwrite
        {
            get { return true; }
        }

        /// <summary>
        /// Unlike the bool flags this yields a SkillModuleErrorType, here Stone; sleep uses the
        /// same property with Sleep.
        /// </summary>
        public override SkillModuleErrorType IsActionWaitCancel
        {
            get { return SkillModuleErrorType.Stone; }
        }

        public override bool CanUseSkill
        {
            get { return false; }
        }

        public override bool IsStopAutoAttackCounter
        {
            get { return true; }
        }

        public override bool CanCover
        {
            get { return false; }
        }

        public override bool IsIllnessFreeze
        {
            get { return true; }
        }
    }

    /// <summary>
    /// Inherits the float.MaxValue time limit, so only hate and priority come from
    /// petrification_neutral.
    /// </summary>
    public class AbilityStoneNeutral : AbilityStone
    {
        public AbilityStoneNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
        {
        }

        public override bool IsNeutral
        {
            get { return true; }
        }

        public override int StartHate
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.petrification_neutral.hate; }
        }

        public override int StartBalloonPriority
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.petrification_neutral.priority; }
        }
    }

    /// <summary>
    /// Timed precursor to AbilityStone: it shares the icon, hit effect, sound, hate and priority
    /// config with stone, but has its own configured duration and adds an icon effect sprite.
    /// </summary>
    public class AbilityPetrification : Ability
    {
        public AbilityPetrification(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
        {
        }

        public override float TimeLimit
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.petrification.time; }
        }

        public override string IconName
        {
            get { return "icon_mode_11"; }
        }

        public override string IconEffectSpriteName
        {
            get { return "icon_mode_effect_09"; }
        }

        public override string StartEffectName
        {
            get { return "hit_stone"; }
        }

        public override string StartSeName
        {
            get { return "se_55_hit_mineralization"; }
        }

        public override int StartHate
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.petrification.hate; }
        }

        public override StatusType ResistType
        {
            get { return StatusType.Petrification; }
        }

        public override int StartBalloonPriority
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.petrification.priority; }
        }

        public override bool IsOverwrite
        {
            get { return true; }
        }

        /// <summary>
        /// Order matters: the stone ability is added first, listeners are told only after
        /// AddAbility has run, and skills are cancelled last. The notification reuses this
        /// ability's GroupId and the same value 1 passed to AddAbility, and the null check makes
        /// the callback optional.
        /// </summary>
        public override void OnTimeLimit(BattleCharacter character)
        {
            character.AbilityCollection.AddAbility(StatusType.Stone, SourceCharacter, 1);
            if(character.OnSendAbility != null)
            {
                character.OnSendAbility(character, StatusType.Stone, GroupId, 1);
            }
            // Null slots in SkillList are skipped; every other skill is passed to Cancel(false)
            // without any check of its state here.
            foreach(var skill in character.SkillList)
            {
                if(skill == null) continue;
                skill.Cancel(false);
            }
        }
    }

    /// <summary>
    /// Neutral petrification keeps the base OnTimeLimit, so it adds the same StatusType.Stone as
    /// the non-neutral one; only duration, hate and priority come from petrification_neutral.
    /// </summary>
    public class AbilityPetrificationNeutral : AbilityPetrification
    {
        public AbilityPetrificationNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
        {
        }

        public override bool IsNeutral
        {
            get { return true; }
        }

        public override float TimeLimit
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.petrification_neutral.time; }
        }

        public override int StartHate
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.petrification_neutral.hate; }
        }

        public override int StartBalloonPriority
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.petrification_neutral.priority; }
        }
    }
}
