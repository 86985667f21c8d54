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
				List<Actor> room;
				if (!relayRooms.TryGetValue(request["room"], out room)) return null;
				room.RemoveAll(a => a.Id == request.Int("actor"));
				foreach (var other in room) other.Inbox.Add(new JObject { ["event"] = "leave", ["actor"] = request.Int("actor") });
				if (room.Count == 0) relayRooms.Remove(request["room"]);
				if (room.Count == 0) gpsRooms.Remove(gpsRooms.FirstOrDefault(p => p.Value == request["room"]).Key ?? "");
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
				return new JObject { ["events"] = events };
			});
		}

		static JObject Joined(Actor actor)
		{
			return new JObject { ["event"] = "join", ["actor"] = actor.Id, ["props"] = actor.Props };
		}
	}
}
