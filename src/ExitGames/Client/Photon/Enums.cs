/// <summary>
/// Specific enumeration types used in Photon that have independent value meaning to be used as parameter in operations or event
/// </summary>
namespace ExitGames.Client.Photon
{
	using System;

	/// <summary>Options for how a room is picked when joining a random room.</summary>
	public enum MatchmakingMode : byte
	{
			/// <summary>
			/// FillRoom is 0, the value a new MatchmakingMode holds by default.
			/// </summary>
			FillRoom,
			SerialMatching,
			RandomMatching
	}


	/// <summary>
	/// Flags for property types.
	/// </summary>
	[Flags]
	public enum PropertyTypeFlag : byte
	{
			/// <summary>
			/// None has no bits set, so test individual flags with a bitwise AND, not with
			/// equality.
			/// </summary>
			None = 0x00,
			/// <summary>Get or set properties of a game (by string-key).</summary>
			Game = 0x01,
			/// <summary>Get or set properties of an actor / player (by int-key).</summary>
			Actor = 0x02,
			/// <summary>
			/// Equals 0x03, so a bitwise check for Game or for Actor also matches this value.
			/// </summary>
			GameAndActor = Game | Actor
	}


	/// <summary>
	/// Defines receiver groups for events and task replys (when available).
	/// </summary>
	public enum ReceiverGroup : byte
	{
			/// <summary>
			/// The default value.
			/// </summary>
			Others = 0,

			/// <summary>
			/// An event may be sent back to the sender (along with other receivers).
			/// </summary>
			All = 1,

			/// <summary>
			/// An event may just go to the room's master client, regardless which client this is. The master client changes when the current master leaves the room.
			/// </summary>
			MasterClient = 2
	}


	/// <summary>
	/// These operations control how players join or create rooms on Master- and Game-Servers.
	/// </summary>
	public enum JoinMode : byte
	{
			/// <summary>
			/// The default value.
			/// </summary>
			Default = 0,

			/// <summary>Tells the server to create a room on OpJoin if it does not exist.</summary>
			CreateIfNotExists = 1,

			/// <summary>Joins a room or rejoins it when the player was in it before.</summary>
			JoinOrRejoin = 2,

			/// <summary>Similar to joinOrRejoin, but only rejoins if the player is currently being inactive (waiting for a rejoin) in that room.</summary>
			RejoinOnly = 3
	}
}
