/*
 * Implements confusion and its neutral variant as abilities that keep skills usable but accept
 * only the character's own attack skill and forbid covering. Each auto-attack interval and each
 * damage taken trigger a random wake-up roll that may remove the status, passing this ability's
 * GroupId to RemoveStatusSend. The neutral subclass inherits this flow and the presentation
 * strings, and swaps in the confusion_neutral config section for duration, hate, priority and,
 * through an overridden WakeUpCheck, the wake-up chance.
 */
using App.Model.Master;
using BattleServer.Logic;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Message.SkillModule;
using BattleServer.Shared.Util;

namespace BattleServer.Shared.Model
{
    public class AbilityConfusion : Ability
    {
        public AbilityConfusion(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
        {
        }

        public override float TimeLimit
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.confusion.time; }
        }

        public override string IconName
        {
            get { return "icon_mode_14"; }
        }

        public override string StartEffectName
        {
            get { return "hit_confusion"; }
        }

        public override string StartSeName
        {
            get { return "se_33_action_confuse"; }
        }

        public override int StartHate
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.confusion.hate; }
        }

        public override StatusType ResistType
        {
            get { return StatusType.Confusion; }
        }

        public override int StartBalloonPriority
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.confusion.priority; }
        }

        public override bool IsOverwrite
        {
            get { return true; }
        }

        public override bool CanUseSkill
        {
            get { return true; }
        }


        public override bool CanCover
        {
            get { return false; }
        }


        /// <summary>
        /// Compares the skill's master id with the character's attack skill id: the attack skill
        /// yields true, every other skill yields false.
        /// </summary>
        public override bool OnSkillUse(BattleCharacterModel character, BattleSkillModel skill)
        {
            if(skill.Data.id != character.Param.AttackSkill.id)
            {
                return false;
            }
            return true;
        }

        public override void OnAutoAttackInterval(BattleCharacter character)
        {
            WakeUpCheck(character);
        }

        /// <summary>
        /// Rolls for wake-up before returning the damage unchanged, so confusion never alters the
        /// amount, even when the roll removes the status during this same hit.
        /// </summary>
        public override int OnDamage(int damage, BattleCharacter character, BattleCharacter damageSourceCharacter)
        {
            WakeUpCheck(character);
            return damage;
        }

        /// <summary>
        /// Removes confusion when the drawn Random.Value is below removeProbability; e.g. against
        /// 0.25 a draw of 0.1 removes it and a draw of 0.3 keeps it. Virtual so the neutral variant
        /// can read a different config entry.
        /// </summary>
        protected virtual void WakeUpCheck(BattleCharacter character)
        {
            var probability = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.confusion.removeProbability;
            if(Random.Value < probability)
            {
                character.RemoveStatusSend(StatusType.Confusion, GroupId);
            }
        }
    }

    public class AbilityConfusionNeutral : AbilityConfusion
    {
        public AbilityConfusionNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
        {
        }

        public override bool IsNeutral
        {
            get { return true; }
        }

        public override float TimeLimit
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.confusion_neutral.time; }
        }

        public override int StartHate
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.confusion_neutral.hate; }
        }

        public override int StartBalloonPriority
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.confusion_neutral.priority; }
        }

        /// <summary>
        /// Same strict roll as the base check but against confusion_neutral.removeProbability; it
        /// still removes StatusType.Confusion with this ability's GroupId.
        /// </summary>
        protected override void WakeUpCheck(BattleCharacter character)
        {
            var probability = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.confusion_neutral.removeProbability;
            if(Random.Value < probability)
            {
                character.RemoveStatusSend(StatusType.Confusion, GroupId);
            }
        }
    }
}
