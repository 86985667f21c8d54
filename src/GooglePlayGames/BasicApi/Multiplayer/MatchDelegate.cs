namespace GooglePlayGames.BasicApi.Multiplayer
{
    /** Callback for match update indications. */
    public delegate void MatchDelegate(TurnBasedMatch match, bool shouldAutoLaunch);
}
