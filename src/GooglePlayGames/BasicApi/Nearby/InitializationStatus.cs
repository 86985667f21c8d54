namespace GooglePlayGames.BasicApi.Nearby
{
    /// <summary>
    /// Status to indicate success or failure on initialization.
    /// </summary>
    public enum InitializationStatus
    {
        /// <summary>
        /// Indicates that initialization completed successfully.
        /// </summary>
        Success = 0,

        /// <summary>
        /// Indicates that initialization failed because the client needs to be
        /// upgraded to a newer version.
        /// </summary>
        VersionUpdateRequired,

        /// <summary>
        /// Indicates that initialization failed because of an internal error.
        /// </summary>
        InternalError
    }
}
