// Stand-in for the Photon client library's ExitGames.Client.Photon types that src/ uses and does not hold
// (Hashtable, StatusCode, DebugLevel, ConnectionProtocol). The other enums of that namespace are in
// src/ExitGames/Client/Photon/Enums.cs.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	/// <summary>Photon's property table: keys and values of any type.</summary>
	public class Hashtable : Dictionary<object, object>
	{
	}

	public enum StatusCode
	{
		ExceptionOnReceive,
	}

	public enum DebugLevel : byte
	{
		OFF = 0,
		ERROR = 1,
		WARNING = 2,
		INFO = 3,
		ALL = 5,
	}

	public enum ConnectionProtocol : byte
	{
		Udp = 0,
		Tcp = 1,
	}
}
