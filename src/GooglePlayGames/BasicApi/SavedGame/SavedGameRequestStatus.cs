/*
 * Saved game request outcomes: Success is 1, and every failure code is negative.
 */
namespace GooglePlayGames.BasicApi.SavedGame
{
    /** SavedGame request status codes. */
    public enum SavedGameRequestStatus
    {
        Success = 1,

        TimeoutError = -1,

        InternalError = -2,

        AuthenticationError = -3,

        BadInputError = -4
    }
}
