namespace GooglePlayGames.BasicApi
{
    /** TimeSpans for leaderboards. */
    public enum LeaderboardTimeSpan
    {

        /** Scores in the past day */
        Daily = 1,

        /** Scores in the past week */
        Weekly = 2,

        /** All time scores */
        AllTime = 3
    };
}
