/*
 * Defines a battle status effect whose settings and behavior come from public data fields: plain
 * values feed the overridden Ability properties, and each hook runs a list of command strings.
 * Each hook builds its AbilityCommandScript from its list the first time it is called and caches
 * it. If the list is missing or empty, the hook falls back to the base behavior or does nothing.
 * Every script gets the shared triggerCounter by reference, and the damage hooks and OnSkillEnd
 * update totalDamage and skillCount. IsEndOfLife reads these counters to decide when the effect
 * expires, and ClearLife resets them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JsonFx;
using BattleServer.Logic;
using BattleServer.Shared.Util;
using BattleServer.Shared.UnityWrap;
using static App.Model.Master.Skill;
using App.Model.Master;
using BattleServer.Shared.Message.SkillModule;

namespace BattleServer.Shared.Model
{
	[Serializable]
	public class CustomAbility : Ability
{
    /// <summary>
    /// Sentinel default; OnJudgeCover compares this value with the group id passed in, so an unset
    /// group matches only callers that pass int.MinValue.
    /// </summary>
    public int group_id = int.MinValue;
    public int group_rank = 1;
    /// <summary>
    /// Seconds of lifetime; Duplicate copies it into Timer, and IsEndOfLife ends the effect once
    /// Timer reaches zero or below.
    /// </summary>
    public float time_limit = 30f;
    public string name_key = "StatusTypeUnique";
    public string icon_name = "icon_mode_10";
    public string start_effect = "hit_death";
    public string loop_effect;
    public bool is_good = true;
    public bool is_neutral;
    public int hate = 10;
    public StatusType resist_type;
    public int balloon_priority = 4;
    public string balloon_string_key = string.Empty;
    public bool is_over_write = true;
    public SkillModuleErrorType is_actionwait_cancel;
    public bool can_use_skill = true;
    public bool is_stop_auto_attack;
    public bool can_cover = true;
    public bool is_stage;
    public float charge_dam_mag = 1f;

    //***** 寿命システム用データ *****//
    /** ターン数 */
    public int life_count;
    /** 技回数 */
    public int life_skill;
    /** 被ダメージ(割合) */
    public float life_hp;
    /** 被ダメージ(固定値) */
    public float life_hp_value;
    /// <summary>
    /// Accumulated damage as a fraction of a character's MaxHp, summed by the damage calculation
    /// hooks and compared against life_hp.
    /// </summary>
    protected float totalDamage;
    /// <summary>
    /// Flat damage absorbed so far, kept between 0 and life_hp_value by DamageLifeHpValue.
    /// </summary>
    float totalDamageValue;

    /// <summary>
    /// Multipliers applied to a hit's damage to build reflected damage; the atk_ pair is used by
    /// OnCalcAttackDamage and the def_ pair by OnCalcDefenseDamage, one of each pair chosen by the
    /// skill's damage type.
    /// </summary>
    public float atk_phy_reflect;
    public float atk_mag_reflect;
    public float def_phy_reflect;
    public float def_mag_reflect;
    
    /// <summary>
    /// Passed by reference into every command script, so scripts can advance it; checked against
    /// life_count.
    /// </summary>
    protected int triggerCounter;
    protected int skillCount;
    /// <summary>
    /// Set in OnStart, so that OnSkillEnd does not count the skill that applied this effect toward
    /// life_skill.
    /// </summary>
    protected int ownerSkillId;
    /// <summary>
    /// Set in OnStart by the AI; when set, OnJudgeCover limits cover to this character.
    /// </summary>
    protected BattleCharacter coverTarget;


    /// <summary>
    /// Makes the copy through a JSON round trip, so the copy has only what JsonWriter emits;
    /// anything it leaves out starts at its default. The timer is then restarted from TimeLimit and
    /// the new source character is attached.
    /// </summary>
    public override Ability Duplicate(BattleCharacterModel sourceCharacter)
    {
        string jsonText = JsonWriter.Serialize(this);
        CustomAbility inst = BattleServer.Shared.Util.JsonSerializer.Deserialize<CustomAbility>(jsonText);
        inst.Timer = TimeLimit;
        inst.SourceCharacter = sourceCharacter;
        return inst;
    }

    #region override properties

    public override int GroupId { get { return group_id; } }

    public override int GroupRank { get { return group_rank; } }

    public override float TimeLimit { get { return time_limit; } }

    public override string NameStringKey { get { return name_key; } }

    public override string IconName { get { return icon_name; } }

    public override string StartEffectName { get { return start_effect; } }

    public override string LoopEffectName { get { return loop_effect; } }

    public override bool isGood { get { return is_good; } }

    public override bool IsNeutral { get { return is_neutral; } }

    public override int StartHate { get { return hate; } }

    public override StatusType ResistType { get { return resist_type; } }

    public override int StartBalloonPriority { get { return balloon_priority; } }

    public override string StartBalloonStringKey { get { return balloon_string_key; } }

    public override bool IsOverwrite { get { return is_over_write; } }

    public override SkillModuleErrorType IsActionWaitCancel {get {return is_actionwait_cancel;} }

    public override bool CanUseSkill { get { return can_use_skill; } }

    public override bool IsStopAutoAttackCounter { get { return is_stop_auto_attack; } } 

    public override bool CanCover { get { return can_cover; } }

    public override bool IsStage { get { return is_stage; } }

    public override float ChargeDamageMag { get { return charge_dam_mag; } }

    /// <summary>
    /// Expires on the first limit met, in this order: timer, damage ratio, flat damage, trigger
    /// count, skill count. Example: life_count 3 ends the effect once the scripts have raised
    /// triggerCounter to 3.
    /// </summary>
    public override bool IsEndOfLife
    {
        get
        {
            if (this.Timer <= 0)
            {
                return true;
            }
            if (this.life_hp > 0 && totalDamage >= life_hp)
            {
                return true;
            }
            if (this.life_hp_value > 0 && totalDamageValue >= life_hp_value)
            {
                return true;
            }
            if (this.life_count > 0 && triggerCounter >= life_count)
            {
                return true;
            }
            if (this.life_skill > 0 && skillCount >= life_skill)
            {
                return true;
            }
            return false;
        }
    }
    #endregion
    /// <summary>
    /// Adds damage to the flat budget and returns only the part that goes past it. Example:
    /// life_hp_value 100, already 80, damage 30: ret = 30 - 20 = 10, and the total is clamped to
    /// 100, so 10 is returned. Damage inside the budget returns 0.
    /// </summary>
    public float DamageLifeHpValue(float damage)
    {
        float ret = damage - (life_hp_value - totalDamageValue);
        totalDamageValue = MathUtil.Clamp(totalDamageValue + damage, 0, life_hp_value);
        return ret <= 0f ? 0f : ret;
    }

    /// <summary>
    /// Resets only the usage counters; ownerSkillId and coverTarget stay as they are.
    /// </summary>
    public override void ClearLife()
    {
        base.ClearLife();
        totalDamage = 0f;
        totalDamageValue = 0f;
        triggerCounter = 0;
        skillCount = 0;
    }

    /// <summary>
    /// Drops the cached scripts, so the next call to each hook rebuilds its script from its current
    /// command list; needed after a list is replaced.
    /// </summary>
    public void ClearCommandCache()
    {
        onStartScript = null;
        onTimeLimitScript = null;
        onRemoveScript = null;
        onUpdateParamScript = null;
        onAutoAttackIntervalScript = null;
        onDamageScript = null;
        onHealScript = null;
        onPaySkillMpScript = null;
        onSkillUseScript = null;
        onSkillCastScript = null;
        onJudgeCoverScript = null;
        onCalcAttackDamageScript = null;
        onCalcDefenseDamageScript = null;
        onCalcHitProbabilityScript = null;
        onCalcCriticalProbabilityScript = null;
        onCalcResistProbabilityScript = null;
        onCalcCastTimeSavingRateScript = null;
    }
    #region OnStart
    public List<string> onStart;

    AbilityCommandScript onStartScript;

    /// <summary>
    /// The skill id and cover target are recorded before the script check, so they are set even
    /// when onStart has no commands.
    /// </summary>
    public override void OnStart(BattleCharacter character, BattleSkill skill)
    {
        ownerSkillId = skill.Model.Data.id;
        if (IsStopAutoAttackCounter)
        {
            character.Model.AutoAttackCounter = 0f;
        }
        if (character.Ai != null)
        {
            // Picks one other player as the only character this effect will cover; see
            // OnJudgeCover.
            coverTarget = character.Ai.SelectTarget(skill, TargetType.ALL_OTHER_PLAYER, SkillAi.AiType.AutoTarget);
        }
        if(onStartScript == null)
        {
            // With no commands the script stays null, so this check runs again on every call.
            if (onStart == null || onStart.Any() == false) { return; }
            onStartScript = new AbilityCommandScript(this, onStart);
        }
        // This hook has no numeric result, so a throwaway value fills the script's by-reference
        // slot.
        Single dummy = 0f;
        onStartScript.Execute(ref dummy, ref triggerCounter, character, null, null);
    }
    #endregion
    #region OnTimeLimit
    public List<string> onTimeLimit;

    AbilityCommandScript onTimeLimitScript;

    public override void OnTimeLimit(BattleCharacter character)
    {
        if (onTimeLimitScript == null)
        {
            if (onTimeLimit == null || onTimeLimit.Any() == false) { return; }
            onTimeLimitScript = new AbilityCommandScript(this, onTimeLimit);
        }
        Single dummy = 0f;
        onTimeLimitScript.Execute(ref dummy, ref triggerCounter, character, null, null);
    }
    #endregion
    #region OnRemove
    public List<string> onRemove;

    AbilityCommandScript onRemoveScript;

    public override void OnRemove(BattleCharacter character)
    {
        if (onRemoveScript == null)
        {
            if (onRemove == null || onRemove.Any() == false) { return; }
            onRemoveScript = new AbilityCommandScript(this, onRemove);
        }
        Single dummy = 0f;
        onRemoveScript.Execute(ref dummy, ref triggerCounter, character, null, null);
    }
    #endregion
    #region OnUpdateParam
    public List<string> onUpdateParam;

    AbilityCommandScript onUpdateParamScript;

    public override void OnUpdateParam(FinalParameter param)
    {
        if (onUpdateParamScript == null)
        {
            if (onUpdateParam == null || onUpdateParam.Any() == false) { return; }
            onUpdateParamScript = new AbilityCommandScript(this, onUpdateParam);
        }
        Single dummy = 0f;
        // The parameter block is passed where other hooks pass a character, so the script can
        // change the final parameters directly.
        onUpdateParamScript.Execute(ref dummy, ref triggerCounter, param, null, null);
    }
    #endregion
    #region OnAutoAttackInterval
    public List<string> onAutoAttackInterval;

    AbilityCommandScript onAutoAttackIntervalScript;

    public override void OnAutoAttackInterval(BattleCharacter character)
    {
        if (onAutoAttackIntervalScript == null)
        {
            if (onAutoAttackInterval == null || onAutoAttackInterval.Any() == false) { return; }
            onAutoAttackIntervalScript = new AbilityCommandScript(this, onAutoAttackInterval);
        }
        Single dummy = 0f;
        onAutoAttackIntervalScript.Execute(ref dummy, ref triggerCounter, character, null, null);
    }
    #endregion
    #region OnDamage
    public List<string> onDamage;

    AbilityCommandScript onDamageScript;

    /// <summary>
    /// The script edits the damage as a float; the cast back to int drops the fraction, e.g. 99.7
    /// becomes 99.
    /// </summary>
    public override int OnDamage(int damage, BattleCharacter character, BattleCharacter damageSourceCharacter)
    {
        if (onDamageScript == null)
        {
            if (onDamage == null || onDamage.Any() == false) { return base.OnDamage(damage, character, damageSourceCharacter); }
            onDamageScript = new AbilityCommandScript(this, onDamage);
        }
        Single value = damage;
        onDamageScript.Execute(ref value, ref triggerCounter, character, damageSourceCharacter, null);
        // Truncation toward zero, same as the other integer hooks.
        return (int)value;
    }
    #endregion
    #region OnDamageEnd
    public List<string> onDamageEnd;

    AbilityCommandScript onDamageEndScript;

    public override int OnDamageEnd(int damage, BattleCharacter character, BattleCharacter damageSourceCharacter)
    {
        if (onDamageEndScript == null)
        {
            if (onDamageEnd == null || onDamageEnd.Any() == false) { return base.OnDamageEnd(damage, character, damageSourceCharacter); }
            onDamageEndScript = new AbilityCommandScript(this, onDamageEnd);
        }
        Single value = damage;
        onDamageEndScript.Execute(ref value, ref triggerCounter, character, damageSourceCharacter, null);
        return (int)value;
    }
    #endregion
    #region OnHeal
    public List<string> onHeal;

    AbilityCommandScript onHealScript;

    public override int OnHeal(int heal, BattleCharacter character)
    {
        if (onHealScript == null)
        {
            if (onHeal == null || onHeal.Any() == false) { return base.OnHeal(heal, character); }
            onHealScript = new AbilityCommandScript(this, onHeal);
        }
        Single value = heal;
        onHealScript.Execute(ref value, ref triggerCounter, character, null, null);
        return (int)value;
    }
    #endregion
    #region OnPaySkillMp
    public List<string> onPaySkillMp;

    AbilityCommandScript onPaySkillMpScript;

    /// <summary>
    /// The script receives the MP cost and may change it; its result is truncated back to int.
    /// </summary>
    public override int OnPaySkillMp(int useMp, BattleCharacterModel character, BattleSkillModel skill)
    {
        if (onPaySkillMpScript == null)
        {
            if (onPaySkillMp == null || onPaySkillMp.Any() == false) { return base.OnPaySkillMp(useMp, character, skill); }
            onPaySkillMpScript = new AbilityCommandScript(this, onPaySkillMp);
        }
        Single value = useMp;
        onPaySkillMpScript.Execute(ref value, ref triggerCounter, character, null, skill);
        return (int)value;
    }
    #endregion
    #region OnSkillUse
    public List<string> onSkillUse;

    AbilityCommandScript onSkillUseScript;

    /// <summary>
    /// Returns the script's boolean result, so the script decides whether the skill use is allowed.
    /// </summary>
    public override bool OnSkillUse(BattleCharacterModel character, BattleSkillModel skill)
    {
        if (onSkillUseScript == null)
        {
            if (onSkillUse == null || onSkillUse.Any() == false) { return base.OnSkillUse(character, skill); }
            onSkillUseScript = new AbilityCommandScript(this, onSkillUse);
        }
        Single dummy = 0f;
        return onSkillUseScript.Execute(ref dummy, ref triggerCounter, character, null, skill);
    }
    #endregion
    #region OnSkillCast
    public List<string> onSkillCast;

    AbilityCommandScript onSkillCastScript;

    /// <summary>
    /// Converts the script's boolean into Success or Other; no other error type comes from the
    /// script path.
    /// </summary>
    public override SkillModuleErrorType OnSkillCast(BattleCharacter character, BattleSkill skill)
    {
        if (onSkillCastScript == null)
        {
            if (onSkillCast == null || onSkillCast.Any() == false) { return base.OnSkillCast(character, skill); }
            onSkillCastScript = new AbilityCommandScript(this, onSkillCast);
        }
        Single dummy = 0f;
        if (onSkillCastScript.Execute(ref dummy, ref triggerCounter, character, null, skill))
        {
            return SkillModuleErrorType.Success;
        }
        return SkillModuleErrorType.Other;
    }
    #endregion
    #region OnSkillEnd
    /// <summary>
    /// Counts finished skills toward life_skill, skipping the skill that applied this effect and
    /// the character's auto-attack skill. Example: life_skill 2 ends the effect after two other
    /// skills finish.
    /// </summary>
    public override void OnSkillEnd(BattleCharacterModel character, BattleSkillModel skill)
    {
        if (skill.Data.id != this.ownerSkillId && character.Param.AttackSkillId != skill.Data.id)
        {
            skillCount++;
        }
    }
    #endregion
    #region OnJudgeCover
    public List<string> onJudgeCover;

    AbilityCommandScript onJudgeCoverScript;

    /// <summary>
    /// Checks run in order: wrong group, then the target is not the chosen cover target (compared
    /// by UserID), then the script. Only the script, or the base call when there are no commands,
    /// can return true.
    /// </summary>
    public override bool OnJudgeCover(BattleCharacter character, BattleCharacter skillTargetCharacter, BattleCharacter skillUseCharacter, BattleSkill skill, int groupId)
    {
        if(this.GroupId != groupId) { return false; }
        
        // Coverしないキャラクター判定
        if (coverTarget != null
        && skillTargetCharacter != null
        && skillTargetCharacter.Model.Param.UserID != coverTarget.Model.Param.UserID)
        {
            return false;
        }

        if (onJudgeCoverScript == null)
        {
            if (onJudgeCover == null || onJudgeCover.Any() == false) { return base.OnJudgeCover(character, skillTargetCharacter, skillUseCharacter, skill, groupId); }
            onJudgeCoverScript = new AbilityCommandScript(this, onJudgeCover);
        }
        Single dummy = 0f;
        return onJudgeCoverScript.Execute(ref dummy, ref triggerCounter, character, skillTargetCharacter, skill);
    }
    #endregion
    #region OnCalcAttackDamage
    public List<string> onCalcAttackDamage;

    AbilityCommandScript onCalcAttackDamageScript;

    /// <summary>
    /// Adds this effect's attack-side reflection, then lets the script adjust damage. Example:
    /// damageValue 200, physical skill, atk_phy_reflect 0.25 adds 50 to refrectDamage. When there
    /// are no commands, the method returns before totalDamage is updated.
    /// </summary>
    public override bool OnCalcAttackDamage(BattleCharacter attacker, BattleCharacter defender, ref int damageValue, ref int refrectDamage, BattleSkill skill)
    {
        // Needed because totalDamage later divides by attacker.Model.Param.MaxHp.
        if (attacker == null) { return false; }
        Boolean execResult = base.OnCalcAttackDamage(attacker, defender, ref damageValue, ref refrectDamage, skill);

        // The pre-script damage is kept so totalDamage counts the incoming hit, not the amount the
        // script changed it to.
        int orgDamageValue = damageValue;
        if (damageValue != 0)
        {
            // Physical and magical are exclusive branches; other damage types add no reflection.
            if (skill.Model.Data.damage_type == SkillDamageType.phy && atk_phy_reflect != 0f)
            {
                float dmg = damageValue * atk_phy_reflect;
                DebugWrap.Log("atk_phy_reflect damage : " + dmg);
                refrectDamage += (int)dmg;
                execResult = true;
            }
            else if (skill.Model.Data.damage_type == SkillDamageType.mag && atk_mag_reflect != 0f)
            {
                float dmg = damageValue * atk_mag_reflect;
                DebugWrap.Log("atk_mag_reflect damage : " + dmg);
                refrectDamage += (int)dmg;
                execResult = true;
            }
        }

        if (onCalcAttackDamageScript == null)
        {
            if (onCalcAttackDamage == null || onCalcAttackDamage.Any() == false) { return execResult; }
            onCalcAttackDamageScript = new AbilityCommandScript(this, onCalcAttackDamage);
        }
        float value = damageValue;
        execResult |= onCalcAttackDamageScript.Execute(ref value, ref triggerCounter, attacker, defender, skill);
        damageValue = (int)value;
        // refrectDamage may already be nonzero from earlier calls, which also counts. Example: 200
        // damage on a 1000 MaxHp attacker adds 0.2 toward life_hp.
        if(refrectDamage != 0 || execResult == true)
        {
            this.totalDamage += (float)orgDamageValue / (attacker.Model.Param.MaxHp);
            return true;
        }
        return false;
    }
    #endregion
    #region OnCalcDefenseDamage
    public List<string> onCalcDefenseDamage;

    AbilityCommandScript onCalcDefenseDamageScript;

    /// <summary>
    /// Same flow as OnCalcAttackDamage, but it does not call the base, uses the def_ multipliers,
    /// measures against the defender's MaxHp and passes the defender to the script first. It
    /// returns execResult even when only refrectDamage is nonzero.
    /// </summary>
    public override bool OnCalcDefenseDamage(BattleCharacter attacker, BattleCharacter defender, ref int damageValue, ref int refrectDamage, BattleSkill skill)
    {
        Boolean execResult = false;
        
        int orgDamageValue = damageValue;
        if (damageValue != 0)
        {
            if (skill.Model.Data.damage_type == SkillDamageType.phy && def_phy_reflect != 0f)
            {
                refrectDamage += (int)(damageValue * def_phy_reflect);
                execResult = true;
            }
            else if (skill.Model.Data.damage_type == SkillDamageType.mag && def_mag_reflect != 0f)
            {
                refrectDamage += (int)(damageValue * def_mag_reflect);
                execResult = true;
            }
        }
        if (onCalcDefenseDamageScript == null)
        {
            if (onCalcDefenseDamage == null || onCalcDefenseDamage.Any() == false) { return execResult; }
            onCalcDefenseDamageScript = new AbilityCommandScript(this, onCalcDefenseDamage);
        }
        float value = damageValue;
        execResult |= onCalcDefenseDamageScript.Execute(ref value, ref triggerCounter, defender, attacker, skill);
        damageValue = (int)value;
        if (refrectDamage != 0 || execResult == true)
        {
            // The ratio is taken against the defender's MaxHp, so life_hp counts hits this
            // character received as a share of its own health.
            this.totalDamage += (float)orgDamageValue / (defender.Model.Param.MaxHp);
        }
        return execResult;
    }
    #endregion
    #region OnCalcHitProbability
    public List<string> onCalcHitProbability;

    AbilityCommandScript onCalcHitProbabilityScript;

    /// <summary>
    /// Unlike the hooks above, only null falls back to the base; an empty list still builds a
    /// script. The probability is the only input; no characters or skill are passed.
    /// </summary>
    public override Single OnCalcHitProbability(Single probability)
    {
        if (onCalcHitProbabilityScript == null)
        {
            if (onCalcHitProbability == null) { return base.OnCalcHitProbability(probability); }
            onCalcHitProbabilityScript = new AbilityCommandScript(this, onCalcHitProbability);
        }
        float value = probability;
        onCalcHitProbabilityScript.Execute(ref value, ref triggerCounter, null, null, null);
        return value;
    }
    #endregion
    #region OnCalcCriticalProbability
    public List<string> onCalcCriticalProbability;

    AbilityCommandScript onCalcCriticalProbabilityScript;

    /// <summary>
    /// Same pattern as hit probability: the script gets only the critical probability value and its
    /// possibly changed value is returned.
    /// </summary>
    public override Single OnCalcCriticalProbability(Single probability)
    {
        if (onCalcCriticalProbabilityScript == null)
        {
            if (onCalcCriticalProbability == null) { return base.OnCalcCriticalProbability(probability); }
            onCalcCriticalProbabilityScript = new AbilityCommandScript(this, onCalcCriticalProbability);
        }
        float value = probability;
        onCalcCriticalProbabilityScript.Execute(ref value, ref triggerCounter, null, null, null);
        return value;
    }
    #endregion
    #region OnCalcResistProbability
    public List<string> onCalcResistProbability;

    AbilityCommandScript onCalcResistProbabilityScript;

    /// <summary>
    /// Returns the script's adjusted resist probability; a null list uses the base calculation.
    /// </summary>
    public override Single OnCalcResistProbability(Single probability)
    {
        if (onCalcResistProbabilityScript == null)
        {
            if (onCalcResistProbability == null) { return base.OnCalcResistProbability(probability); }
            onCalcResistProbabilityScript = new AbilityCommandScript(this, onCalcResistProbability);
        }
        float value = probability;
        onCalcResistProbabilityScript.Execute(ref value, ref triggerCounter, null, null, null);
        return value;
    }
    #endregion
    #region OnCalcCastTimeSavingRate
    public List<string> onCalcCastTimeSavingRate;

    AbilityCommandScript onCalcCastTimeSavingRateScript;

    /// <summary>
    /// The skill is passed to the base fallback but not to the script, which sees only the saving
    /// rate.
    /// </summary>
    public override Single OnCalcCastTimeSavingRate(Single savingRate, BattleSkillModel skill)
    {
        if (onCalcCastTimeSavingRateScript == null)
        {
            if (onCalcCastTimeSavingRate == null) { return base.OnCalcCastTimeSavingRate(savingRate, skill); }
            onCalcCastTimeSavingRateScript = new AbilityCommandScript(this, onCalcCastTimeSavingRate);
        }
        float value = savingRate;
        onCalcCastTimeSavingRateScript.Execute(ref value, ref triggerCounter, null, null, null);
        return value;
    }
	#endregion

    #region constractor
    /// <summary>
    /// Lets a caller pick the status type, value and source, instead of the fixed Custom setup in
    /// the parameterless constructor.
    /// </summary>
    public CustomAbility(StatusType status, int value, BattleCharacterModel sourceBattleCharacter) : base(status, value, sourceBattleCharacter)
    {
    }
    /// <summary>
    /// Fixes the status to Custom with value 1 and no source character; Duplicate attaches the
    /// source after deserializing.
    /// </summary>
    public CustomAbility() : base(StatusType.Custom, 1, null)
    {
    }
    #endregion
}
}
