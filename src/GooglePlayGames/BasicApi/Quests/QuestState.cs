namespace GooglePlayGames.BasicApi.Quests
{
    /** The state of a Quest. */
    public enum QuestState
    {

        /** The quest has not yet been accepted. It is coming soon. */
        Upcoming = 1,

        /** The player can accept this quest. */
        Open = 2,

        /** The player has accepted the quest. */
        Accepted = 3,

        /** The player has completed the quest entirely. All milestones are claimed. */
        Completed = 4,

        /** The quest has expired. */
        Expired = 5,

        /** The player has failed the quest. */
        Failed = 6
    };
}
