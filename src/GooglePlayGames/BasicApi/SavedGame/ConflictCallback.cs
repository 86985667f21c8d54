using System;

namespace GooglePlayGames.BasicApi.SavedGame
{

    /** Delegate for conflict callbacks. */
    public delegate void ConflictCallback(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData, ISavedGameMetadata unmerged, byte[] unmergedData);
}
