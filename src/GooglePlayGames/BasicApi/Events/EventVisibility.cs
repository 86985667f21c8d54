namespace GooglePlayGames.BasicApi.Events
{
    /** Enumerates the possible visibility values for events. */
    public enum EventVisibility
    {
        /** The event is hidden. */
        Hidden = 1,

        /** The event is revealed. */
        Revealed = 2
    };
}
