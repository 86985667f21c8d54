/*
 * Lists the character battle events as one enum with implicit values from 0 in declaration order
 * (OnSelectCommand is 0, OnDamage is 6), so inserting a member renumbers every later one.
 */
namespace BattleClient.Logic.Event
{
    public enum CharacterEvent
    {
        OnSelectCommand,
        OnCommandCancel,
        OnAction,
        OnStepIn,
        OnActionEnd,
        OnCoolDown,
        OnDamage,
        OnDamageMP,
        OnHeal,
        OnHealMP,
        OnStatus,
        OnRemoveStatus,
        OnDead,
        OnRevive,
        OnTargetCursorVisible,
        OnTargetChange,
        OnReflection,
        OnThrift,
        OnCover,
        OnGuts,
        OnPlasmaBirth,
        OnPlasmaDead,
        OnLevelUp,
        OnEscape,
        OnBossAppear,
        OnUpdateHate,
        OnChangeLeader,
        OnDisconnect,
        OnRetire,
        OnGenerateSkillToken,
        OnRemoveSkillToken,
        OnExceedThresholdSkillToken
    }
}
