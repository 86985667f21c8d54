namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Resolves a saved game conflict by choosing one of the conflicting versions.
    /// </summary>
    public interface IConflictResolver
    {
        /// <summary>
        /// Chooses the metadata that should be kept.
        /// </summary>
        /// <param name="chosenMetadata">The metadata of the version to keep.</param>
        void ChooseMetadata(ISavedGameMetadata chosenMetadata);
    }
}
