using System;
using System.Collections.Generic;

namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Interface of the class that acts as an interface to saved games for the game.
    /// </summary>
    public interface ISavedGameClient
    {
        /// <summary>
        /// This method opens an existing saved game with a given name or creates a new one
        /// if one does not exist. If there is a conflict, it is resolved automatically by
        /// using the given conflict resolution strategy.
        /// </summary>
        /// <param name="filename">The file name</param>
        /// <param name="source">What source to include in loading. If source is ReadCacheOrNetwork,
        /// gets the cached data if found. Otherwise, it refreshes the data.</param>
        /// <param name="resolutionStrategy">The conflict resolution strategy.</param>
        /// <param name="callback">Function to handle success and failure.</param>
        void OpenWithAutomaticConflictResolution(string filename, DataSource source,
                                                 ConflictResolutionStrategy resolutionStrategy,
                                                 Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

        /// <summary>
        /// This method opens an existing saved game with a given name or creates a new one
        /// if one does not exist. If there is a conflict, it is resolved with the help of
        /// the user.
        /// </summary>
        /// <param name="filename">The file name</param>
        /// <param name="source">What source to include in loading. If source is ReadCacheOrNetwork,
        /// gets the cached data if found. Otherwise, it refreshes the data.</param>
        /// <param name="prefetchDataOnConflict">If true, the data for conflicting saved games
        /// is prefetched.</param>
        /// <param name="conflictCallback">Function to handle conflict resolution.</param>
        /// <param name="completedCallback">Function to handle success and failure.</param>
        void OpenWithManualConflictResolution(string filename, DataSource source,
                                              bool prefetchDataOnConflict,
                                              ConflictCallback conflictCallback,
                                              Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);

        /// <summary>
        /// Reads the data from a saved game. Data is returned via Action.
        /// </summary>
        /// <param name="metadata">Metadata.</param>
        /// <param name="completedCallback">Function to handle success and failure.</param>
        void ReadBinaryData(ISavedGameMetadata metadata,
                            Action<SavedGameRequestStatus, byte[]> completedCallback);

        /// <summary>
        /// Show the UI to select a saved game.
        /// </summary>
        /// <param name="uiTitle">User interface title.</param>
        /// <param name="maxDisplayedSavedGames">Max number of save games to show in the UI.</param>
        /// <param name="showCreateSaveUI">If set to <c>true</c> show create save button.</param>
        /// <param name="showDeleteSaveUI">If set to <c>true</c> show delete save button.</param>
        /// <param name="callback">Function to handle success and failure.</param>
        void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames,
                                   bool showCreateSaveUI, bool showDeleteSaveUI,
                                   Action<SelectUIStatus, ISavedGameMetadata> callback);

        /// <summary>
        /// Updates the saved game metadata and associated data to be the given values.
        /// </summary>
        /// <param name="metadata">ISavedGameMetadata associated with this update.</param>
        /// <param name="updateForMetadata">Updates to make to this file.</param>
        /// <param name="updatedBinaryData">Data to update for this file.</param>
        /// <param name="callback">Function to handle success and failure.</param>
        void CommitUpdate(ISavedGameMetadata metadata,
                          SavedGameMetadataUpdate updateForMetadata,
                          byte[] updatedBinaryData,
                          Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

        /// <summary>
        /// Fetches all saved games for the logged in user. The list of saved
        /// games is returned via Action.
        /// </summary>
        /// <param name="source">What source to include in loading. If source is ReadCacheOrNetwork,
        /// gets the cached data if found. Otherwise, it refreshes the data.</param>
        /// <param name="callback">Function to handle success and failure.</param>
        void FetchAllSavedGames(DataSource source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback);

        /// <summary>
        /// Deletes a specified saved game.
        /// </summary>
        /// <param name="metadata">Metadata.</param>
        void Delete(ISavedGameMetadata metadata);

    }
}
