// Stand-in for the Google Play Games plug-in pieces that src/ names but does not hold (src/GooglePlayGames
// and src/Com hold the rest): PlayGamesPlatform.Activate, which signs in to nothing here, and the types
// the held interfaces name in their signatures, as plain holders.
namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		public static void Activate()
		{
		}
	}

	public class PlayGamesUserProfile
	{
		public PlayGamesUserProfile(string displayName, string playerId, string avatarUrl)
		{
		}
	}
}

namespace GooglePlayGames.Native.PInvoke
{
	public class PlatformConfiguration
	{
	}
}

namespace GooglePlayGames.BasicApi
{
	public enum CommonStatusCodes
	{
	}

	public enum ResponseStatus
	{
	}

	public class PlayerStats
	{
	}
}

namespace GooglePlayGames.BasicApi.Events
{
	public interface IEvent
	{
	}
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
	public class Invitation
	{
	}

	public class TurnBasedMatch
	{
	}
}

namespace GooglePlayGames.BasicApi.Nearby
{
	public struct EndpointDetails
	{
	}
}

namespace GooglePlayGames.BasicApi.SavedGame
{
	public struct SavedGameMetadataUpdate
	{
	}
}

namespace Com.Google.Android.Gms.Common.Api
{
	public class Status
	{
	}

	public class GoogleApiClient
	{
	}

	public class PendingResult<R>
	{
	}
}

namespace Com.Google.Android.Gms.Games.Stats
{
	public class PlayerStats
	{
	}

	public class Stats_LoadPlayerStatsResultObject
	{
	}
}
