// Stand-in for PUN's connection to Photon's cloud when PhotonServerSettings names a server (ServerAddress, ServerPort > 0):
// the room's operations and RPCs go over HTTP to the relay of the stand-in game server (stubs/GameServer/RelayRoutes.cs),
// and a thread polls it for what reached this player. The room's first player hosts the battle server's room
// (BattleServer.Logic.Room.Create, as the battle server's plug-in does): it joins each player with the properties the
// player joined with, takes the players' messages and sends its own to the players it names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using BattleServer.Shared.Message;
using BattleServer.Shared.Model;
using BattleServer.Shared.Packer;
using Newtonsoft.Json.Linq;
using Hashtable = ExitGames.Client.Photon.Hashtable;

static class PhotonRelay
{
	static readonly HttpClient http = new HttpClient();
	static string room;
	static int actor;
	static int host;
	static Thread poller;
	static BattleServer.Logic.Room battleRoom;
	static readonly Dictionary<int, int> actorOfUid = new Dictionary<int, int>();

	public static string Server
	{
		get
		{
			var settings = PhotonNetwork.PhotonServerSettings;
			return settings != null && settings.ServerPort > 0 ? "http://" + settings.ServerAddress + ":" + settings.ServerPort : null;
		}
	}

	static JObject Post(string path, Dictionary<string, string> form)
	{
		var answer = http.PostAsync(Server + path, new FormUrlEncodedContent(form)).Result;
		return JObject.Parse(answer.Content.ReadAsStringAsync().Result);
	}

	/// <summary>Joins the room with this player's and the room's properties; what the room holds arrives by polling.</summary>
	public static void Join(string roomName, Hashtable playerProps, Hashtable roomProps)
	{
		var props = new JObject();
		foreach (var table in new[] { playerProps, roomProps })
			foreach (var pair in table) props[pair.Key.ToString()] = pair.Value is int[] ints ? new JArray(ints) : JToken.FromObject(pair.Value == null ? "" : pair.Value.ToString());
		room = roomName;
		host = 0;
		battleRoom = null;
		actorOfUid.Clear();
		actor = (int)Post("/relay/join", new Dictionary<string, string> { { "room", room }, { "props", props.ToString() } })["actor"];
		string polled = room;
		poller = new Thread(() => Poll(polled, actor)) { IsBackground = true };
		poller.Start();
	}

	public static void Leave()
	{
		if (room == null) return;
		Post("/relay/leave", new Dictionary<string, string> { { "room", room }, { "actor", actor.ToString() } });
		room = null;
		battleRoom = null;
	}

	/// <summary>A player's RPC goes to the room's host; the host's room's to the actors of the uids it names.</summary>
	public static void Rpc(byte[] bytes, bool fromRoom, int[] uids)
	{
		var form = new Dictionary<string, string> { { "room", room }, { "actor", actor.ToString() }, { "data", Convert.ToBase64String(bytes) } };
		if (fromRoom)
		{
			form["server"] = "1";
			form["to"] = uids == null ? "" : string.Join(",", uids.Where(actorOfUid.ContainsKey).Select(uid => actorOfUid[uid]));
			if (uids != null && form["to"] == "") return;
		}
		Post("/relay/rpc", form);
	}

	static void Poll(string polled, int me)
	{
		while (room == polled && actor == me)
		{
			try
			{
				var answer = JObject.Parse(http.GetStringAsync(Server + "/relay/poll?room=" + Uri.EscapeDataString(polled) + "&actor=" + me).Result);
				foreach (JObject e in answer["events"])
					PhotonNetwork.Enqueue(() => { if (room == polled) Handle(e); });
				// Taken out of the room by the server: the connection ends, as PUN's does when the server drops a player.
				if ((bool?)answer["gone"] == true) PhotonNetwork.Enqueue(() => { if (room == polled) PhotonNetwork.Fail(DisconnectCause.DisconnectByServerLogic); });
			}
			catch (Exception) { }
			Thread.Sleep(50);
		}
	}

	static void Handle(JObject e)
	{
		int from = (int)e["actor"];
		switch ((string)e["event"])
		{
			case "join":
				if (host == 0) host = from;
				var props = JObject.Parse((string)e["props"]);
				actorOfUid[int.Parse((string)props["PlayerUid"])] = from;
				if (host == actor)
				{
					var property = Property(props);
					if (battleRoom == null) battleRoom = BattleServer.Logic.Room.Create(property, (uids, message) => Rpc(PackerManager.Pack(message), true, uids));
					battleRoom.OnJoin(property);
				}
				if (from != actor) PhotonNetwork.PlayerConnected(new PhotonPlayer { ID = from, name = (string)props["PlayerUid"] });
				break;
			case "leave":
				int uid = actorOfUid.FirstOrDefault(pair => pair.Value == from).Key;
				actorOfUid.Remove(uid);
				if (battleRoom != null) battleRoom.OnClose(uid.ToString());
				break;
			case "rpc":
				var bytes = Convert.FromBase64String((string)e["data"]);
				if ((bool)e["server"]) PhotonNetwork.Received(bytes);
				else if (battleRoom != null) battleRoom.OnReceive(PackerManager.Unpack(bytes));
				break;
		}
	}

	/// <summary>The join's properties as the battle server reads them from the player's and the room's.</summary>
	static JoinRoomProperty Property(JObject props)
	{
		return new JoinRoomProperty {
			uid = int.Parse((string)props["PlayerUid"]), cid = Int(props, "Cid"), roomId = room, mode = Enum<QuestMode>(props, "Mode"),
			stageId = Int(props, "StageId"), count = Int(props, "Count"), mapId = Int(props, "MapId"), questId = Int(props, "QuestId"),
			helpers = props["Helpers"] is JArray helpers ? helpers.Select(h => (int)h).ToArray() : null, waveIndex = Int(props, "WaveIndex"),
			featureId = Int(props, "FeatureId"), featureAreaId = Int(props, "FeatureAreaId"), featureNodeId = Int(props, "FeatureNodeId"),
			phase = Enum<BattleServer.Shared.Message.Phase.QuestStatePhase>(props, "Phase"), syncState = Enum<BattleServer.Shared.Message.Phase.PartySyncState>(props, "SyncState"),
			motivation = Enum<JoinMotivation>(props, "Motivation"),
		};
	}

	static int Int(JObject props, string key)
	{
		int value;
		return int.TryParse((string)props[key], out value) ? value : 0;
	}

	static T Enum<T>(JObject props, string key) where T : struct
	{
		T value;
		return System.Enum.TryParse((string)props[key], out value) ? value : default(T);
	}

	/// <summary>The host's room runs on this player's frames.</summary>
	public static void Update(float deltaTime)
	{
		if (battleRoom != null) battleRoom.RunUpdate(deltaTime);
	}
}
