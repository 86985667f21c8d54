namespace GooglePlayGames.BasicApi
{
    /** The leaderboard collection to display scores for */
    public enum LeaderboardCollection
    {

        /** Scores will include all players */
        Public = 1, // "public"

        /** Scores will be only the player's friends and the player */
        Social = 2 // social
    };
}
