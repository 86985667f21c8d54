/// <summary>
/// Internal enum of four join kinds, numbered 0 to 3 in declaration order.
/// </summary>
internal enum JoinType
{
    CreateGame,
    JoinGame,
    JoinRandomGame,
    JoinOrCreateOnDemand
}
