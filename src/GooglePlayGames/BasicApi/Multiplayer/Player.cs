/*
 * Subclass of PlayGamesUserProfile that only forwards display name, player ID and avatar URL.
 */
namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Player : PlayGamesUserProfile
    {
        internal Player(string displayName, string playerId, string avatarUrl) : base(displayName, playerId, avatarUrl)
        {

        }

    }
}
