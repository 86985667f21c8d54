/*
 * Implements sleep and its neutral variant as timed statuses that forbid skills and covering, stop
 * the auto-attack counter and report Sleep for IsActionWaitCancel. Starting sleep resets the
 * character's AutoAttackCounter to zero. Each auto-attack interval and each damage taken roll for
 * wake-up, which removes the Sleep status under this ability's GroupId. The neutral subclass
 * changes only neutrality, the config section for duration, hate and priority, and the wake-up
 * chance.
 */
using App.Model.Master;
using BattleServer.Logic;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Message.SkillModule;
using BattleServer.Shared.Util;

namespace BattleServer.Shared.Model
{
    public class AbilitySleep : Ability
    {
        public AbilitySleep(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
        {
        }

        public override float TimeLimit
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.sleep.time; }
        }

        public override string IconName
        {
            get { return "icon_mode_12"; }
        }

        public override string StartEffectName
        {
            get { return "hit_sleep"; }
        }

        public override string StartSeName
        {
            get { return "se_49_hit_sleep_b"; }
        }

        public override int StartHate
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.sleep.hate; }
        }

        public override StatusType ResistType
        {
            get { return StatusType.Sleep; }
        }

        public override int StartBalloonPriority
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.sleep.priority; }
        }

        public override bool IsOverwrite
        {
            get { return true; }
        }

        public override SkillModuleErrorType IsActionWaitCancel
        {
            get { return SkillModuleErrorType.Sleep; }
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

        /// <summary>
        /// Zeroes the counter when sleep begins, so any AutoAttackCounter value built up beforehand
        /// is discarded.
        /// </summary>
        public override void OnStart(BattleCharacter character, BattleSkill skill)
        {
            character.Model.AutoAttackCounter = 0.0f;
        }

        public override void OnAutoAttackInterval(BattleCharacter character)
        {
            WakeUpCheck(character);
        }

        /// <summary>
        /// Rolls for wake-up and passes the damage through unchanged; sleep never reduces or boosts
        /// the hit.
        /// </summary>
        public override int OnDamage(int damage, BattleCharacter character, BattleCharacter damageSourceCharacter)
        {
            WakeUpCheck(character);
            return damage;
        }

        /// <summary>
        /// Wakes the character when the drawn Random.Value is below sleep.removeProbability; e.g.
        /// with 0.4 a draw of 0.35 removes Sleep, while a draw of exactly 0.4 does not, since the
        /// test is strict. Virtual so the neutral variant can read its own entry.
        /// </summary>
        protected virtual void WakeUpCheck(BattleCharacter character)
        {
            var probability = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.sleep.removeProbability;
            if(Random.Value < probability)
            {
                character.RemoveStatusSend(StatusType.Sleep, GroupId);
            }
        }
    }

    public class AbilitySleepNeutral : AbilitySleep
    {
        public AbilitySleepNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
        {
        }

        public override bool IsNeutral
        {
            get { return true; }
        }

        public override float TimeLimit
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.sleep_neutral.time; }
        }

        public override int StartHate
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.sleep_neutral.hate; }
        }

        public override int StartBalloonPriority
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.sleep_neutral.priority; }
        }

        /// <summary>
        /// Same strict roll against sleep_neutral.removeProbability, still removing
        /// StatusType.Sleep with this ability's GroupId.
        /// </summary>
        protected override void WakeUpCheck(BattleCharacter character)
        {
            var probability = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.sleep_neutral.removeProbability;
            if(Random.Value < probability)
            {
                character.RemoveStatusSend(StatusType.Sleep, GroupId);
            }
        }
    }
}
