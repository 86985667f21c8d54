// Stands in for Photon's cloud, the relay of PUN's rooms (stubs/Photon's relay mode): rooms by name, each player in it an
// actor with the join's properties. An RPC a player sends goes to the room's first actor, which hosts the battle server's
// room (BattleServer.Logic) as the battle server's plug-in does; one the host's room sends goes to the actors it names.
// Each actor polls for what reached it: joins (with their properties), leaves and RPCs.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		class Actor
		{
			public int Id;
			public string Props;
			public readonly List<JObject> Inbox = new List<JObject>();
		}

		readonly Dictionary<string, List<Actor>> relayRooms = new Dictionary<string, List<Actor>>();
		int lastActor;
		readonly Dictionary<string, string> gpsRooms = new Dictionary<string, string>();
		readonly HashSet<int> dropped = new HashSet<int>();

		void AddRelayRoutes()
		{
			Route("/relay/join", request =>
			{
				List<Actor> room;
				if (!relayRooms.TryGetValue(request["room"], out room)) relayRooms[request["room"]] = room = new List<Actor>();
				var actor = new Actor { Id = ++lastActor, Props = request["props"] };
				room.Add(actor);
				foreach (var other in room.Where(a => a != actor)) other.Inbox.Add(Joined(actor));
				// The newcomer hears of everyone in the room in the order they came, itself last; the first is the host.
				actor.Inbox.AddRange(room.Select(Joined));
				return new JObject { ["actor"] = actor.Id };
			});
			Route("/relay/leave", request =>
			{
				Leave(request["room"], request.Int("actor"));
				return null;
			});
			Route("/relay/rpc", request =>
			{
				List<Actor> room;
				if (!relayRooms.TryGetValue(request["room"], out room) || room.Count == 0) throw new Refusal(404, "room " + request["room"] + " not found");
				var to = request.Ints("to");
				var message = new JObject { ["event"] = "rpc", ["actor"] = request.Int("actor"), ["server"] = request["server"] == "1", ["data"] = request["data"] };
				foreach (var actor in request["server"] == "1" ? room.Where(a => to.Length == 0 || to.Contains(a.Id)) : room.Take(1)) actor.Inbox.Add(message);
				return null;
			});
			Route("/relay/poll", request =>
			{
				List<Actor> room;
				var actor = relayRooms.TryGetValue(request["room"] ?? "", out room) ? room.FirstOrDefault(a => a.Id == request.Int("actor")) : null;
				var events = new JArray();
				if (actor != null)
				{
					actor.Inbox.ForEach(events.Add);
					actor.Inbox.Clear();
				}
				return new JObject { ["events"] = events, ["gone"] = dropped.Remove(request.Int("actor")) };
			});
		}

		void Leave(string name, int actor)
		{
			List<Actor> room;
			// A player already gone (taken out by its retire) is not announced again, as Photon announces a leave once.
			if (!relayRooms.TryGetValue(name, out room) || room.RemoveAll(a => a.Id == actor) == 0) return;
			foreach (var other in room) other.Inbox.Add(new JObject { ["event"] = "leave", ["actor"] = actor });
			if (room.Count == 0) relayRooms.Remove(name);
			if (room.Count == 0) gpsRooms.Remove(gpsRooms.FirstOrDefault(p => p.Value == name).Key ?? "");
		}

		/// <summary>A player who gave up the match (/quest/retire) is taken out of its room, as the battle server does with a
		/// player who went home: the others hear it leave, and its own next poll that it is gone.</summary>
		void DropFromRelayRoom(int uid)
		{
			foreach (var room in relayRooms.ToList())
				foreach (var actor in room.Value.Where(a => (string)JObject.Parse(a.Props)["PlayerUid"] == uid.ToString()).ToList())
				{
					Leave(room.Key, actor.Id);
					dropped.Add(actor.Id);
				}
		}

		static JObject Joined(Actor actor)
		{
			return new JObject { ["event"] = "join", ["actor"] = actor.Id, ["props"] = actor.Props };
		}
	}
}
