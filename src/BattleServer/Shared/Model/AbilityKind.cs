namespace BattleServer.Shared.Model
{
    /// <summary>
    /// 状態のグループID (UpdateAbilityServerMessage の group)。
    /// 既定の Ability.GroupId と同じく StatusType の値。
    /// </summary>
    public static class AbilityKind
    {
        public const int sleep = (int)StatusType.Sleep;
    }
}
