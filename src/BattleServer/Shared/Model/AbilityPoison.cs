/*
 * Implements poison and venom, each with a neutral variant, as timed statuses that damage their
 * own character on every auto-attack interval. Poison deals a fixed fraction of MaxHp per tick,
 * while venom steps through an array of fractions with a per-instance Counter, so later ticks can
 * use different rates. Both cast the product to int, raise it to at least 1, then deliver it
 * through ExecDamageSend with the character as its own source. Neutral variants read duration,
 * hate, priority and damage rates from the poison_neutral and venom_neutral config sections.
 */
using System;
using App.Model.Master;
using BattleServer.Logic;
using BattleServer.Shared.Logic;

namespace BattleServer.Shared.Model
{
    public class AbilityPoison : Ability
    {
        public AbilityPoison(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
        {
        }

        public override float TimeLimit
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.poison.time; }
        }

        public override string IconName
        {
            get { return "icon_mode_13"; }
        }

        public override string StartEffectName
        {
            get { return "hit_poison_1"; }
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
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.poison.priority; }
        }

        public override bool IsOverwrite
        {
            get { return true; }
        }

        /// <summary>
        /// Truncates MaxHp times dmg toward zero, then floors it at 1 so every tick hurts; e.g.
        /// 1234 × 0.05 = 61.7 deals 61, and 10 × 0.05 = 0.5 deals 1. Damage scales with MaxHp, not
        /// current Hp.
        /// </summary>
        public override void OnAutoAttackInterval(BattleCharacter character)
        {
            var rate = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.poison.dmg;
            character.ExecDamageSend(character, Math.Max((int) (character.Model.Param.MaxHp*rate), 1));
        }
    }

    public class AbilityPoisonNeutral : AbilityPoison
    {
        public AbilityPoisonNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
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
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.poison_neutral.priority; }
        }

        /// <summary>
        /// Same formula as the base class but with poison_neutral.dmg; the override replaces the
        /// whole body, so a change to the base formula has to be repeated here.
        /// </summary>
        public override void OnAutoAttackInterval(BattleCharacter character)
        {
            var rate = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.poison_neutral.dmg;
            character.ExecDamageSend(character, Math.Max((int) (character.Model.Param.MaxHp*rate), 1));
        }
    }

    public class AbilityVenom : Ability
    {
        /// <summary>
        /// Number of damage ticks this instance has already applied; it starts at 0 and selects the
        /// dmg entry for the next tick. Protected so the neutral subclass advances the same count.
        /// </summary>
        protected int Counter;

        public AbilityVenom(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
        {
        }

        public override float TimeLimit
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.venom.time; }
        }

        public override string IconName
        {
            get { return "icon_mode_21"; }
        }

        public override string StartEffectName
        {
            get { return "hit_poison_2"; }
        }

        public override string StartSeName
        {
            get { return "se_33_action_poison_b"; }
        }

        public override int StartHate
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.venom.hate; }
        }

        public override StatusType ResistType
        {
            get { return StatusType.Venom; }
        }

        public override int StartBalloonPriority
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.venom.priority; }
        }

        public override bool IsOverwrite
        {
            get { return true; }
        }

        public override void OnAutoAttackInterval(BattleCharacter character)
        {
            var venom = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.venom;
            // Clamps the index to the last entry, so once the array runs out the final rate
            // repeats; with dmg of [0.02, 0.04, 0.08], ticks use 0.02, 0.04, 0.08, 0.08 and so on.
            // The array needs at least one entry, as an empty one gives an index of -1.
            var rate = venom.dmg[Math.Min(Counter, venom.dmg.Length - 1)];
            var damage = Math.Max((int) (character.Model.Param.MaxHp*rate), 1);
            character.ExecDamageSend(character, damage);
            // Incremented only after the damage is sent, so the first tick uses dmg[0].
            Counter++;
        }
    }

    public class AbilityVenomNeutral : AbilityVenom
    {
        public AbilityVenomNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
        {
        }

        public override bool IsNeutral
        {
            get { return true; }
        }

        public override float TimeLimit
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.venom_neutral.time; }
        }

        public override int StartHate
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.venom_neutral.hate; }
        }

        public override int StartBalloonPriority
        {
            get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.venom_neutral.priority; }
        }

        /// <summary>
        /// Mirrors the base venom tick against venom_neutral and shares the inherited Counter, so
        /// its rates step and clamp the same way.
        /// </summary>
        public override void OnAutoAttackInterval(BattleCharacter character)
        {
            var venom = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.venom_neutral;
            var rate = venom.dmg[Math.Min(Counter, venom.dmg.Length - 1)];
            var damage = Math.Max((int) (character.Model.Param.MaxHp*rate), 1);
            character.ExecDamageSend(character, damage);
            Counter++;
        }
    }
}
