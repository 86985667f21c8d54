namespace GooglePlayGames.BasicApi.Quests
{
    /** Possible status from accepting a quest. */
    public enum QuestAcceptStatus
    {

        /** Call was processed normally */
        Success = 0, // success

        /** The quest was not current. */
        QuestNoLongerAvailable = 5, // OK_QUEST_NO_LONGER_AVAILABLE

        /** The quest was not started yet. */
        QuestNotStarted = 6, // OK_QUEST_NOT_STARTED

        /**
         * Some of the provided parameters were incorrect, such as a
         * null or empty identifier.
         */
        BadInput = 1, // client_input_error

        /**
         * The local game client experienced an error while processing the call.
         */
        InternalError = 2, // client_reconnect_required

        /**
         * The quest is not enabled for this game.
         */
        NotAuthorized = 3, // client_not_authorized

        /** The call to load quests timed out. */
        Timeout = 4, // client_timeout
    }
}
