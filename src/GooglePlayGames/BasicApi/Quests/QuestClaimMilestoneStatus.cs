namespace GooglePlayGames.BasicApi.Quests
{
    /// <summary>
    /// Values 5 and 6 here mean something different from the same numbers in QuestAcceptStatus, so
    /// never convert between the two enums by value.
    /// </summary>
    public enum QuestClaimMilestoneStatus
    {
        /** Call was processed normally */
        Success = 0, // success

        /**
	     * Some of the provided parameters were incorrect, such as a
	     * null or empty identifier, or a quest id that does not exist.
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

        /** The call to load quests timed out */
        Timeout = 4, // client_timeout

        /** The milestone has already been claimed by this player. */
        MilestoneAlreadyClaimed = 5, // ERROR_MILESTONE_ALREADY_CLAIMED

        /** The milestone was not claimed because of some transient error. */
        MilestoneClaimFailed = 6 // ERROR_MILESTONE_CLAIM_FAILED
    }
}
