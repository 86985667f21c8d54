/*
 * Builds and defines stage-condition abilities. StageAbility.Create turns a StageAbilityModule
 * into one StageAbilityBase subclass chosen by its type, and returns null for a null module or an
 * unhandled type. Every subclass is a good, stage-flagged Ability with no source character and a
 * time limit of float.MaxValue, and each fixes its own group id. Each subclass overrides one hook:
 * periodic damage on the auto-attack interval, a scaled cooldown saving or attack interval,
 * reshaped healing, damage on skill cast, or one extra boost level for an element. Damage and heal
 * values come from the module, while the snow, marsh and thicket factors come from the shared
 * config.
 */
using App.Model.Master;
using BattleServer.Logic;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Message;
using BattleServer.Shared.Util;
using JsonFx;
using System;
using Random = BattleServer.Shared.Util.Random;

namespace BattleServer.Shared.Model
{
    public class StageAbility
    {
        public StageAbility(){}
        public static Ability Create(StageAbilityModule module)
        {
            if (module == null)
            {
                return null;
            }
            switch (module.type)
            {
                case StageStatusType.Volcano: return new StageAbilityVolcano(module);
                case StageStatusType.SnowMountain: return new StageAbilitySnowMountain(module);
                case StageStatusType.Marsh: return new StageAbilityMarsh(module);
                case StageStatusType.Miasma: return new StageAbilityMiasma(module);
                case StageStatusType.Thicket: return new StageAbilityThicket(module);
                case StageStatusType.FireUp: return new StageAbilityFireUp(module);
                case StageStatusType.WaterUp: return new StageAbilityWaterUp(module);
                case StageStatusType.EarthUp: return new StageAbilityEarthUp(module);
                case StageStatusType.WindUp: return new StageAbilityWindUp(module);
                case StageStatusType.ColdUp: return new StageAbilityColdUp(module);
                case StageStatusType.ThunderUp: return new StageAbilityThunderUp(module);
                case StageStatusType.LightUp: return new StageAbilityLightUp(module);
                case StageStatusType.DarkUp: return new StageAbilityDarkUp(module);
                // Unlisted stage types give null, so callers must handle a null ability.
                default: return null;
            }
        }

        /// <summary>
        /// Draws from Random.Range(0, 1.0f) and passes when the draw is at most rate. For example,
        /// rate 0.3 passes for a draw of 0.25 and fails for 0.4.
        /// </summary>
        public static bool CanExecute(float rate)
        {
            return Random.Range(0, 1.0f) <= rate;
        }
    }

    public class StageAbilityBase : Ability
    {
        protected StageAbilityModule Module { get; set; }
        public StageAbilityBase(StageAbilityModule module)
            : base(StatusType.Custom, 0, null)
        {
            Module = module;
        }
        public override bool isGood
        {
            get { return true; }
        }
        public override float TimeLimit
        {
            get { return Single.MaxValue; }
        }
        public override bool IsStage
        {
            get { return true; }
        }
    }

    public class StageAbilityVolcano : StageAbilityBase
    {
        public StageAbilityVolcano(StageAbilityModule module)
            : base(module)
        {

        }

        /// <summary>
        /// Each stage ability has its own fixed group id, from 152 through 164 across the
        /// subclasses.
        /// </summary>
        public override int GroupId
        {
            get { return 152; }
        }

        public override void OnAutoAttackInterval(BattleCharacter character)
        {
            // Skips when the module is missing or the rate roll fails.
            if (Module == null || !StageAbility.CanExecute(Module.rate))
            {
                return;
            }
            float damageRate = Module.damage;
            // The random scaling applies only when min or max is non-zero; with both at 0, the
            // rate stays at Module.damage.
            if (Module.damageRateMin != 0 || Module.damageRateMax != 0)
            {
                damageRate *= Random.Range(Module.damageRateMin, Module.damageRateMax);
            }
            // Damage is MaxHp times the rate, truncated and at least 1, and the character is both
            // source and target. For example, MaxHp 1000 at 0.05 gives 50, or 60 when scaled by a
            // draw of 1.2. MaxHp 10 at 0.05 truncates to 0 and becomes 1.
            character.ExecDamageSend(character, Math.Max((int)(character.Model.Param.MaxHp * damageRate), 1));
        }
    }

    public class StageAbilitySnowMountain : StageAbilityBase
    {
        public StageAbilitySnowMountain(StageAbilityModule module)
            : base(module)
        {

        }

        public override int GroupId
        {
            get { return 153; }
        }

        /// <summary>
        /// Scales the incoming saving rate by the config snow factor: 0.2 with a factor of 0.5
        /// gives 0.1.
        /// </summary>
        public override float OnCalcCoolTimeSavingRate(float savingRate, BattleSkillModel skill)
        {
            float cooltimeRate = ConfigCacher.Instance().Config.stageCondition.snow;
            return savingRate * cooltimeRate;
        }
    }

    public class StageAbilityMarsh : StageAbilityBase
    {
        public StageAbilityMarsh(StageAbilityModule module)
            : base(module)
        {

        }

        public override int GroupId
        {
            get { return 154; }
        }

        /// <summary>
        /// Multiplies the interval by the config marsh factor: 2.0 with a factor of 1.5 gives 3.0.
        /// </summary>
        public override float OnCalcAutoAttackInterval(float interval)
        {
            float cooltimeRate = ConfigCacher.Instance().Config.stageCondition.marsh;
            return interval * cooltimeRate;
        }
    }

    public class StageAbilityMiasma : StageAbilityBase
    {
        public StageAbilityMiasma(StageAbilityModule module)
            : base(module)
        {

        }

        public override int GroupId
        {
            get { return 155; }
        }

        public override int OnHeal(int heal, BattleCharacter character)
        {
            // Without a module, healing passes through unchanged.
            if (Module == null)
            {
                return heal;
            }
            // Heal 100 with rate 0.5 and add 10 gives 60; a positive cap of 40 lowers it to 40,
            // and the cast then drops any fraction. The module defaults (rate 1, add 0, cap 0)
            // leave heal unchanged.
            float value = heal * Module.recoverRate + Module.recoverAddValue;
            if (Module.recoverMaxLimit > 0)
            {
                value = Math.Min(value, Module.recoverMaxLimit);
            }
            return (int)value;
        }
    }

    public class StageAbilityThicket : StageAbilityBase
    {
        public StageAbilityThicket(StageAbilityModule module)
            : base(module)
        {

        }

        public override int GroupId
        {
            get { return 156; }
        }

        public override Message.SkillModule.SkillModuleErrorType OnSkillCast(BattleCharacter character, BattleSkill skill)
        {
            // Unlike Volcano, this ignores Module and the rate roll. Every cast costs the caster
            // MaxHp times the config thicket factor, at least 1, before the base result is
            // returned.
            float damageRate = ConfigCacher.Instance().Config.stageCondition.thicket;

            character.ExecDamageSend(character, Math.Max((int)(character.Model.Param.MaxHp * damageRate), 1));
            return base.OnSkillCast(character, skill);
        }
    }

    public class StageAbilityFireUp : StageAbilityBase
    {
        public StageAbilityFireUp(StageAbilityModule module)
            : base(module)
        {

        }

        public override int GroupId
        {
            get { return 157; }
        }

        public override void OnUpdateParam(FinalParameter param)
        {
            // Adds one level at the Fire index of the param it is given; each other Up class does
            // the same for its own element.
            param.BoostElementLevel[(int)ElementType.Fire]++;
        }
    }

    public class StageAbilityWaterUp : StageAbilityBase
    {
        public StageAbilityWaterUp(StageAbilityModule module)
            : base(module)
        {

        }

        public override int GroupId
        {
            get { return 158; }
        }

        public override void OnUpdateParam(FinalParameter param)
        {
            param.BoostElementLevel[(int)ElementType.Water]++;
        }
    }

    public class StageAbilityEarthUp : StageAbilityBase
    {
        public StageAbilityEarthUp(StageAbilityModule module)
            : base(module)
        {

        }

        public override int GroupId
        {
            get { return 159; }
        }

        public override void OnUpdateParam(FinalParameter param)
        {
            param.BoostElementLevel[(int)ElementType.Earth]++;
        }
    }

    public class StageAbilityWindUp : StageAbilityBase
    {
        public StageAbilityWindUp(StageAbilityModule module)
            : base(module)
        {

        }

        public override int GroupId
        {
            get { return 160; }
        }

        public override void OnUpdateParam(FinalParameter param)
        {
            param.BoostElementLevel[(int)ElementType.Wind]++;
        }
    }

    public class StageAbilityColdUp : StageAbilityBase
    {
        public StageAbilityColdUp(StageAbilityModule module)
            : base(module)
        {

        }

        public override int GroupId
        {
            get { return 161; }
        }

        public override void OnUpdateParam(FinalParameter param)
        {
            param.BoostElementLevel[(int)ElementType.Cold]++;
        }
    }

    public class StageAbilityThunderUp : StageAbilityBase
    {
        public StageAbilityThunderUp(StageAbilityModule module)
            : base(module)
        {

        }

        public override int GroupId
        {
            get { return 162; }
        }

        public override void OnUpdateParam(FinalParameter param)
        {
            param.BoostElementLevel[(int)ElementType.Thunder]++;
        }
    }

    public class StageAbilityLightUp : StageAbilityBase
    {
        public StageAbilityLightUp(StageAbilityModule module)
            : base(module)
        {

        }

        public override int GroupId
        {
            get { return 163; }
        }

        public override void OnUpdateParam(FinalParameter param)
        {
            param.BoostElementLevel[(int)ElementType.Light]++;
        }
    }

    public class StageAbilityDarkUp : StageAbilityBase
    {
        public StageAbilityDarkUp(StageAbilityModule module)
            : base(module)
        {

        }

        public override int GroupId
        {
            get { return 164; }
        }

        public override void OnUpdateParam(FinalParameter param)
        {
            param.BoostElementLevel[(int)ElementType.Dark]++;
        }
    }
}
