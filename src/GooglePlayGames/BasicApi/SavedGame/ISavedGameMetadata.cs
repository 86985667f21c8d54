using System;

namespace GooglePlayGames.BasicApi.SavedGame
{

    /** Metadata about a saved game.
    This contains information you can use to display information about the saved game
    in a UI, such as the cover image and description, and the last modified timestamp.
    */
    public interface ISavedGameMetadata
    {

        /** Whether or not this saved game is open. */
        bool IsOpen { get; }

        /** The name of the file for this saved game. */
        string Filename { get; }

        /** The description of this saved game. */
        string Description { get; }

        /** Gets the cover image's URL. */

        string CoverImageURL { get; }

        /** Gets the length of time this saved game has been played. */
        TimeSpan TotalTimePlayed { get; }

        /** Gets the timestamp that this saved game was last modified. */
        DateTime LastModifiedTimestamp { get; }
    }
}
