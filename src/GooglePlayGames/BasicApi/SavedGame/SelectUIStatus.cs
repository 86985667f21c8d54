namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Show UI status codes.
    /// </summary>
    public enum SelectUIStatus
    {
        /// <summary>
        /// Saved game selected from the UI.
        /// </summary>
        SavedGameSelected = 1,

        /// <summary>
        /// User dismissed the UI.
        /// </summary>
        UserClosedUI = 2,

        /// <summary>
        /// Internal error, unable to display UI.
        /// </summary>
        InternalError = -1,

        /// <summary>
        /// API timed out, unable to display UI.
        /// </summary>
        TimeoutError = -2,

        /// <summary>
        /// Not logged in, unable to display UI.
        /// </summary>
        AuthenticationError = -3,

        /// <summary>
        /// Bad input, unable to display UI.
        /// </summary>
        BadInputError = -4
    }   
}
