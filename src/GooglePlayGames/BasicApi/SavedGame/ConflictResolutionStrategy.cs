namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Conflict resolution strategy that can be passed to OpenWithAutomaticConflictResolution.
    /// </summary>
    public enum ConflictResolutionStrategy
    {
        /// <summary>
        /// Indicates that the conflict should be resolved by keeping the values with the
        /// longest duration of play time.
        /// </summary>
        UseLongestPlaytime = 0,

        /// <summary>
        /// Indicates that the conflict should be resolved by keeping the original value to
        /// which changes were made.
        /// </summary>
        UseOriginal = 1,

        /// <summary>
        /// Indicates that the conflict should be resolved by keeping the new save when two
        /// saves conflict.
        /// </summary>
        UseUnmerged = 2

    }
}
