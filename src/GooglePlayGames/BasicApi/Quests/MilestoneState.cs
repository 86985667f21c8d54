namespace GooglePlayGames.BasicApi.Quests
{
    /** The state of a Milestone. */
    public enum MilestoneState
    {

        /* Initial state, not completed yet. */
        NotStarted = 1,

        /* Started but not completed. */
        NotCompleted = 2,

        /* Completed, but not claimed. */
        CompletedNotClaimed = 3,

        /* Completed and has been claimed. */
        Claimed = 4
    };
}
