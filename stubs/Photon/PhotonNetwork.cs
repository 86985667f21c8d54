// Stand-in for Photon PUN's PhotonNetwork and its connection state (PeerState, DisconnectCause,
// ServerSettings, NetworkingPeer). Photon's cloud can't be had, so PUN works on this machine alone:
// connecting reaches a master server of this process, a room joined or created is this player's own
// (or, when PhotonServerSettings names a server, the relay's room of that name: Relay.cs),
// and the callbacks reach every MonoBehaviour in PUN's order, dispatched on later frames by the
// "PhotonMono" object, as PUN's handler does. It uses PhotonLogLevel from src/0_OnEventParams.cs.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public enum PeerState
{
	Uninitialized,
	PeerCreated,
	ConnectingToMasterserver,
	ConnectedToMaster,
	Joining,
	Joined,
	Leaving,
	Disconnecting,
	Disconnected,
}

public enum DisconnectCause
{
	ExceptionOnReceive,
	DisconnectByServerLogic,
}

public enum PhotonTargets
{
	All,
	Others,
	AllViaServer,
}

public class ServerSettings : ScriptableObject
{
	public string ServerAddress;
	public int ServerPort;
}

public class TypedLobby
{
}

public class RoomOptions
{
	public int maxPlayers;
	public Hashtable customRoomProperties;
}

public class PhotonPlayer
{
	public int ID;
	public string name;
	public Hashtable customProperties = new Hashtable();
}

public class NetworkingPeer
{
	/// <summary>A failure reported by the connection: it ends the connection as PUN does.</summary>
	public void OnStatusChanged(ExitGames.Client.Photon.StatusCode statusCode)
	{
		PhotonNetwork.Fail((DisconnectCause)Enum.Parse(typeof(DisconnectCause), statusCode.ToString()));
	}
}

public static class PhotonNetwork
{
	public static PhotonLogLevel logLevel;
	public static string serverSettingsAssetFile = "PhotonServerSettings";
	public static ServerSettings PhotonServerSettings;
	public static bool autoJoinLobby = true;
	public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();

	public static PeerState connectionStateDetailed = PeerState.PeerCreated;
	static PhotonPlayer player = new PhotonPlayer { ID = -1 };
	static string roomName;
	static Queue<Action> incoming = new Queue<Action>();
	static GameObject handler;

	public static bool connected
	{
		get { return connectionStateDetailed != PeerState.PeerCreated && connectionStateDetailed != PeerState.Disconnected && connectionStateDetailed != PeerState.ConnectingToMasterserver; }
	}

	public static bool connectedAndReady
	{
		get { return connectionStateDetailed == PeerState.ConnectedToMaster || connectionStateDetailed == PeerState.Joined; }
	}

	public static bool inRoom
	{
		get { return connectionStateDetailed == PeerState.Joined; }
	}

	public static string playerName
	{
		get { return player.name; }
		set { player.name = value; }
	}

	public static bool ConnectUsingSettings(string gameVersion)
	{
		if (connectionStateDetailed != PeerState.PeerCreated && connectionStateDetailed != PeerState.Disconnected)
		{
			Debug.LogWarning("ConnectUsingSettings() failed: can only connect while disconnected. Current state: " + connectionStateDetailed);
			return false;
		}
		connectionStateDetailed = PeerState.ConnectingToMasterserver;
		Enqueue(() => {
			connectionStateDetailed = PeerState.ConnectedToMaster;
			SendMonoMessage("OnConnectedToPhoton");
			SendMonoMessage("OnConnectedToMaster");
			if (autoJoinLobby) SendMonoMessage("OnJoinedLobby");
		});
		return true;
	}

	public static void Disconnect()
	{
		if (connectionStateDetailed == PeerState.PeerCreated || connectionStateDetailed == PeerState.Disconnected) return;
		connectionStateDetailed = PeerState.Disconnecting;
		Enqueue(Disconnected);
	}

	public static void SetPlayerCustomProperties(Hashtable customProperties)
	{
		foreach (var pair in customProperties) player.customProperties[pair.Key] = pair.Value;
	}

	/// <summary>The room of this name is this player's own: created, then joined.</summary>
	public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (connectionStateDetailed != PeerState.ConnectedToMaster)
		{
			Debug.LogError("JoinOrCreateRoom failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnConnectedToMaster.");
			return false;
		}
		connectionStateDetailed = PeerState.Joining;
		Enqueue(() => {
			PhotonNetwork.roomName = roomName;
			player.ID = 1;
			if (PhotonRelay.Server != null)
			{
				PhotonRelay.Join(roomName, player.customProperties, roomOptions.customRoomProperties);
			}
			connectionStateDetailed = PeerState.Joined;
			SendMonoMessage("OnCreatedRoom");
			SendMonoMessage("OnJoinedRoom");
		});
		return true;
	}

	/// <summary>Runs a PunRPC on the view's own object: everyone in the room is this player.</summary>
	internal static void RPC(PhotonView view, string methodName, PhotonTargets target, object[] parameters)
	{
		if (!inRoom)
		{
			Debug.LogWarning("RPC method '" + methodName + "' not sent: not in a room.");
			return;
		}
		if (target == PhotonTargets.Others) return;
		if (PhotonRelay.Server != null)
		{
			PhotonRelay.Rpc((byte[])parameters[0], false, null);
			return;
		}
		if (target == PhotonTargets.AllViaServer)
			Enqueue(() => ExecuteRpc(view, methodName, parameters));
		else
			ExecuteRpc(view, methodName, parameters);
	}

	static void ExecuteRpc(PhotonView view, string methodName, object[] parameters)
	{
		if (view == null) return;
		bool found = false;
		foreach (var behaviour in view.GetComponents<MonoBehaviour>())
		{
			foreach (var method in behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (method.Name != methodName || !method.IsDefined(typeof(PunRPC), true) || !Fits(method, parameters)) continue;
				method.Invoke(behaviour, parameters);
				found = true;
			}
		}
		if (!found)
			Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + methodName + "\" marked with the [PunRPC] property that takes these arguments.");
	}

	/// <summary>What the relay's room sent this player: the RPC on the room's view (PUN's view 1).</summary>
	internal static void Received(byte[] bytes)
	{
		foreach (PhotonView view in UnityEngine.Object.FindObjectsOfType(typeof(PhotonView)))
			if (view.viewID == 1) ExecuteRpc(view, "OnReceive", new object[] { bytes });
	}

	internal static void PlayerConnected(PhotonPlayer other)
	{
		SendMonoMessage("OnPhotonPlayerConnected", other);
	}

	static bool Fits(MethodInfo method, object[] parameters)
	{
		var types = method.GetParameters();
		if (types.Length != parameters.Length) return false;
		for (int i = 0; i < types.Length; i++)
			if (parameters[i] != null && !types[i].ParameterType.IsInstanceOfType(parameters[i])) return false;
		return true;
	}

	internal static void Fail(DisconnectCause cause)
	{
		if (connectionStateDetailed == PeerState.PeerCreated || connectionStateDetailed == PeerState.Disconnected) return;
		bool wasConnecting = connectionStateDetailed == PeerState.ConnectingToMasterserver;
		connectionStateDetailed = PeerState.Disconnecting;
		Enqueue(() => {
			SendMonoMessage(wasConnecting ? "OnFailedToConnectToPhoton" : "OnConnectionFail", cause);
			Disconnected();
		});
	}

	static void Disconnected()
	{
		bool wasInRoom = roomName != null;
		if (wasInRoom && PhotonRelay.Server != null) PhotonRelay.Leave();
		roomName = null;
		player.ID = -1;
		connectionStateDetailed = PeerState.Disconnected;
		if (wasInRoom) SendMonoMessage("OnLeftRoom");
		SendMonoMessage("OnDisconnectedFromPhoton");
	}

	internal static void Enqueue(Action action)
	{
		if (handler == null)
		{
			handler = new GameObject("PhotonMono");
			handler.AddComponent<PhotonHandler>();
			UnityEngine.Object.DontDestroyOnLoad(handler);
		}
		lock (incoming) incoming.Enqueue(action);
	}

	/// <summary>Runs what arrived before this frame; what it causes arrives on a later frame.</summary>
	internal static void DispatchIncoming()
	{
		int n;
		lock (incoming) n = incoming.Count;
		for (; n > 0; n--)
		{
			Action action;
			lock (incoming) action = incoming.Dequeue();
			action();
		}
	}

	/// <summary>Calls the named callback on every active MonoBehaviour that has it.</summary>
	static void SendMonoMessage(string methodName, params object[] parameters)
	{
		foreach (MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType(typeof(MonoBehaviour)))
		{
			var method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method != null && Fits(method, parameters)) method.Invoke(behaviour, parameters);
		}
	}
}

/// <summary>PUN's handler on "PhotonMono": dispatches what the connection received, once a frame.</summary>
public class PhotonHandler : MonoBehaviour
{
	void Update()
	{
		PhotonNetwork.DispatchIncoming();
		PhotonRelay.Update(Time.deltaTime);
	}
}
