namespace GooglePlayGames.BasicApi
{
    /** Where scores start for leaderboards. */
    public enum LeaderboardStart
    {

        /** Scores will start from the best score */
        TopScores = 1,

        /** Scores will be centered around the player */
        PlayerCentered = 2
    };
}
