// Stands in for the game's server: chat channels, phrases, friends, the guild, SNS sharing and the
// AP shop, kept in the stored data. Real-time chat goes through Photon, not here.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		void AddSocialRoutes()
		{
			Route("/channel/list", request =>
			{
				// With each friend the player has a personal channel, named after the friend; of the groups, those the player is in.
				var channels = new JArray(Section("channels").Where(c => (string)c["type"] != "group" || ((JArray)c["cids"]).FirstOrNull((int)Status["cid"]) != null).Select(c => c.DeepClone()));
				foreach (JObject friend in Section("others").Where(o => (string)o["friend_status"] == "friend"))
				{
					int me = (int)Status["cid"], cid = (int)friend["status"]["cid"];
					channels.Add(new JObject { ["id"] = "personal_" + Math.Min(me, cid) + "_" + Math.Max(me, cid), ["name"] = friend["status"]["nickname"], ["type"] = "personal", ["owner"] = 0, ["cids"] = new JArray(me, cid) });
				}
				return new JObject { ["channels"] = channels, ["group_max_num"] = data["group_max_num"], ["open_max_id"] = data["open_max_id"] };
			});
			// The player's open channel becomes the one asked for.
			Route("/channel/switch", request =>
			{
				foreach (var channel in Section("channels"))
				{
					if ((string)channel["type"] == "open") channel["id"] = channel["name"] = "open_" + request.Int("open_id");
				}
				return new JObject { ["channel_id"] = request.Int("open_id") };
			});
			Route("/channel/subscribe", request =>
			{
				// The invitation names its group: the player becomes one of its members, as /channel/unsubscribe undoes (a deleted group's is answered as is).
				var cids = (JArray)Section("channels").FirstOrDefault(c => (string)c["id"] == request["request_id"])?["cids"];
				if (cids != null && cids.FirstOrNull((int)Status["cid"]) == null)
				{
					cids.Add(Status["cid"]);
				}
				return new JObject { ["channel_id"] = request.Int("request_id") };
			});
			Route("/channel/unsubscribe", request =>
			{
				var channel = NeedChannel(request["channel_id"]);
				int cid = request.Int("cid", (int)Status["cid"]);
				((JArray)channel["cids"]).Remove(((JArray)channel["cids"]).FirstOrNull(cid));
				return null;
			});
			Route("/channel/create", request =>
			{
				var channel = new JObject
				{
					["id"] = NextId("channel").ToString(), ["name"] = request["name"], ["type"] = request["type"] ?? "group",
					["owner"] = Status["cid"], ["cids"] = new JArray(Status["cid"]),
				};
				Section("channels").Add(channel);
				return new JObject { ["channel"] = channel.DeepClone() };
			});
			Route("/channel/delete", request =>
			{
				var channel = NeedChannel(request["channel_id"]);
				channel.Remove();
				return new JObject { ["channel"] = channel };
			});
			Route("/channel/change", request =>
			{
				var channel = NeedChannel(request["channel_id"]);
				channel["name"] = request["name"];
				return new JObject { ["channel"] = channel.DeepClone() };
			});
			Route("/channel/invite", request =>
			{
				var cids = (JArray)NeedChannel(request["channel_id"])["cids"];
				if (cids.FirstOrNull(request.Int("cid")) == null)
				{
					cids.Add(request.Int("cid"));
				}
				return null;
			});
			Route("/channel/message", request => Chat("channel:" + request["channel_id"], request["message"]));
			// chat is the JSON of the channel (or guild) id and the message under "params"; the message is kept.
			Route("/channel/chatsend", request => Chat("channel:" + JObject.Parse(request["chat"])["channel_id"], JObject.Parse(request["chat"])["params"].ToString(Newtonsoft.Json.Formatting.None)));
			Route("/channel/chathistory", request => new JObject { ["chat"] = History("channel:" + request["channel_id"]) });
			Route("/channel/chatstatus", request => new JObject { ["status"] = true });
			Route("/guild/chatsend", request => Chat("guild:" + JObject.Parse(request["chat"])["guild_id"], JObject.Parse(request["chat"])["params"].ToString(Newtonsoft.Json.Formatting.None)));
			Route("/guild/chathistory", request => new JObject { ["chat"] = History("guild:" + data["guild"]["id"]) });
			Route("/phrase/list", request => new JObject { ["phrases"] = data["phrases"].DeepClone(), ["auto_talk"] = data["auto_talk"].DeepClone() });
			Route("/phrase/edit", request =>
			{
				data["phrases"] = JArray.Parse(request["phrases"] ?? "[]");
				return new JObject { ["phrases"] = data["phrases"].DeepClone() };
			});
			Route("/phrase/autoedit", request =>
			{
				// The client sends each talk's id and new text; its type and name stay.
				foreach (var edit in JArray.Parse(request["phrases"] ?? "[]"))
				{
					foreach (var talk in Section("auto_talk"))
					{
						if ((string)talk["id"] == (string)edit["id"])
						{
							talk["content"] = edit["content"];
						}
					}
				}
				return new JObject { ["phrases"] = data["auto_talk"].DeepClone() };
			});
			Route("/phrase/reset", request =>
			{
				data["phrases"] = data["default_phrases"].DeepClone();
				return new JObject { ["phrases"] = data["phrases"].DeepClone() };
			});
			Route("/phrase/autoreset", request =>
			{
				data["auto_talk"] = data["default_auto_talk"].DeepClone();
				return new JObject { ["phrases"] = data["auto_talk"].DeepClone() };
			});
			Route("/friend/alllist", request => Friends());
			Route("/friend/request", request => Befriend(request.Int("cid"), "waitfor"));
			Route("/friend/accept", request =>
			{
				// One cid, or several comma-separated.
				foreach (var cid in request.Ints("cid"))
				{
					Befriend(cid, "friend");
				}
				return Friends();
			});
			Route("/friend/reject", request => Befriend(request.Int("cid"), "none"));
			Route("/friend/cancel", request => Befriend(request.Int("cid"), "none"));
			Route("/friend/search", request =>
			{
				// By cid, or by a part of the nickname.
				var list = new JArray();
				string keyword = request["keyword"] ?? request["cid"] ?? string.Empty;
				foreach (JObject other in Section("others"))
				{
					if (((string)other["status"]["cid"]) == keyword || ((string)other["status"]["nickname"]).Contains(keyword))
					{
						list.Add(new JObject { ["user"] = Profile(other), ["friendStatus"] = other["friend_status"] ?? "none" });
					}
				}
				return new JObject { ["list"] = list };
			});
			Route("/friend/remove", request => Befriend(request.Int("cid"), "none"));
			Route("/friend/block", request => Befriend(request.Int("cid"), "blacklistmine"));
			Route("/friend/unblock", request => Befriend(request.Int("cid"), "none"));
			Route("/friend/report", request =>
			{
				Console.WriteLine("GameServer: user " + request["cid"] + " reported: " + request["message"]);
				return null;
			});
			Route("/guild/get", request => new JObject { ["guild"] = data["guild"].DeepClone() });
			Route("/guild/profile", request => new JObject { ["guild"] = data["guild"].DeepClone() });
			Route("/guild/other", request =>
			{
				// As the player sees it: "request" with a join request to this guild, "other_request" with one to another.
				var guild = Need(Section("guilds"), "id", request.Int("guild_id"), "guild").DeepClone();
				foreach (JObject row in Section("guild_requests"))
				{
					if ((string)row["kind"] == "join" && (int)row["cid"] == (int)Status["cid"] && (string)guild["status"] != "request")
					{
						guild["status"] = (int)row["guild_id"] == (int)guild["id"] ? "request" : "other_request";
					}
				}
				return new JObject { ["guild"] = guild };
			});
			Func<Request, JToken> search = request =>
			{
				var list = new JArray();
				foreach (JObject guild in Section("guilds"))
				{
					if (string.IsNullOrEmpty(request["keyword"]) || ((string)guild["name"]).Contains(request["keyword"]))
					{
						list.Add(new JObject { ["guild"] = guild.DeepClone() });
					}
				}
				return new JObject { ["list"] = list };
			};
			Route("/guild/search", search);
			Route("/guild/keywordsearch", search);
			Route("/guild/recommend", search);
			// "open" lets the player found a guild (OrganizeGuildDialog enables its button on it).
			Route("/guild/createcondition", request => new JObject { ["status"] = (int)data["guild"]["id"] == 0 ? "open" : "joined", ["lupi"] = data["prices"]["guild_lupi"], ["description"] = "" });
			// Founding: /guild/create pays and makes the player's guild in "init" state; /guild/initialize
			// gives it its settings and opens it to the others.
			Route("/guild/create", request =>
			{
				Spend("lupi", (int)data["prices"]["guild_lupi"]);
				var guild = (JObject)data["guild_template"].DeepClone();
				guild["id"] = NextId("guild");
				guild["status"] = "init";
				guild["leader_cid"] = Status["cid"];
				guild["leader_name"] = Status["nickname"];
				guild["member_cids"] = new JArray(Status["cid"]);
				guild["open_date"] = Now();
				data["guild"] = guild;
				return null;
			});
			Route("/guild/initialize", request =>
			{
				var guild = (JObject)data["guild"];
				if ((string)guild["status"] != "init")
				{
					throw new Refusal(1, "no guild is being founded");
				}
				guild["status"] = "open";
				Section("guilds").Add(guild.DeepClone());
				return GuildSetting(request);
			});
			Route("/guild/setting", request => GuildSetting(request));
			Route("/guild/changename", request =>
			{
				data["guild"]["name"] = request["name"];
				return SavedGuild();
			});
			Func<Request, JToken> join = request =>
			{
				var guild = Need(Section("guilds"), "id", request.Int("guild_id"), "guild");
				((JArray)guild["member_cids"]).Add(Status["cid"]);
				guild["member_count"] = ((JArray)guild["member_cids"]).Count;
				data["guild"] = guild.DeepClone();
				return new JObject { ["guild"] = guild.DeepClone() };
			};
			Route("/guild/join", join);
			Route("/guild/inviteaccept", request =>
			{
				// The invitation is used up.
				DropRequest("invite", request.Int("guild_id"), (int)Status["cid"]);
				return join(request);
			});
			Func<Request, JToken> leave = request =>
			{
				// The player leaves the stored guild too; a dismissed guild goes from the list.
				var left = Find(Section("guilds"), "id", (int)data["guild"]["id"]);
				if (left != null)
				{
					((JArray)left["member_cids"]).Remove(((JArray)left["member_cids"]).FirstOrNull((int)Status["cid"]));
					left["member_count"] = ((JArray)left["member_cids"]).Count;
					if (request.Path == "/guild/dismiss")
					{
						left.Remove();
					}
				}
				data["guild"] = new JObject { ["id"] = 0, ["sub_leader_cids"] = new JArray(), ["member_cids"] = new JArray() };
				return new JObject { ["guild"] = data["guild"].DeepClone() };
			};
			Route("/guild/quit", leave);
			Route("/guild/dismiss", leave);
			Route("/guild/member", request => new JObject { ["list"] = GuildMembers(true) });
			Route("/guild/ownmember", request => new JObject { ["members"] = GuildMembers(false), ["requesting"] = Requests("invite"), ["pending"] = Requests("join") });
			// Join requests to a guild and its invitations are kept as guild_requests rows.
			Route("/guild/joinrequest", request => AddRequest("join", request.Int("guild_id"), (int)Status["cid"], request["message"]));
			Route("/guild/inviterequest", request => AddRequest("invite", (int)data["guild"]["id"], request.Int("cid"), request["message"]));
			Route("/guild/invitecancel", request => DropRequest("invite", (int)data["guild"]["id"], request.Int("cid")));
			Route("/guild/invitereject", request => DropRequest("invite", request.Int("guild_id"), (int)Status["cid"]));
			Route("/guild/requestcancel", request => DropRequest("join", request.Int("guild_id"), (int)Status["cid"]));
			Route("/guild/requestreject", request => DropRequest("join", (int)data["guild"]["id"], request.Int("cid")));
			Route("/guild/requestaccept", request =>
			{
				DropRequest("join", (int)data["guild"]["id"], request.Int("cid"));
				var members = (JArray)data["guild"]["member_cids"];
				members.Add(request.Int("cid"));
				data["guild"]["member_count"] = members.Count;
				return SavedGuild();
			});
			Route("/guild/mission", request => new JObject { ["mission"] = data["guild_missions"].DeepClone() });
			Route("/guild/missionreward", request =>
			{
				var mission = Need(Section("guild_missions"), "id", request.Int("mission_id"), "guild mission");
				if ((int)mission["current_quantity"] < (int)mission["arrival_quantity"])
				{
					throw new Refusal(5, "guild mission " + mission["id"] + " is not cleared");
				}
				foreach (JObject content in (JArray)mission["rewards"])
				{
					Grant(content);
				}
				mission.Remove();
				return new JObject { ["mission"] = data["guild_missions"].DeepClone() };
			});
			Route("/guild/achievement", request => new JObject { ["achievements"] = data["guild_achievements"].DeepClone() });
			Route("/guild/fire", request =>
			{
				((JArray)data["guild"]["member_cids"]).Remove(((JArray)data["guild"]["member_cids"]).FirstOrNull(request.Int("cid")));
				return SavedGuild();
			});
			Route("/guild/transfer", request =>
			{
				data["guild"]["leader_cid"] = request.Int("cid");
				// The new leader is no longer a sub-leader.
				((JArray)data["guild"]["sub_leader_cids"]).Remove(((JArray)data["guild"]["sub_leader_cids"]).FirstOrNull(request.Int("cid")));
				return SavedGuild();
			});
			Route("/guild/subleader", request =>
			{
				var subs = (JArray)data["guild"]["sub_leader_cids"];
				subs.Remove(subs.FirstOrNull(request.Int("cid")));
				if (request["type"] != "2")
				{
					subs.Add(request.Int("cid"));
				}
				return SavedGuild();
			});
			Route("/sns/sharelist", request => data["sns"].DeepClone());
			Route("/sns/sharereward", request =>
			{
				// The share reward is given once: while has_sns_reward is set.
				var counts = Player["arrival_counts"];
				if (!(bool)counts["has_sns_reward"])
				{
					return new JObject { ["content"] = null, ["status"] = "received" };
				}
				counts["has_sns_reward"] = false;
				Grant((JObject)data["sns_reward"]);
				return new JObject { ["content"] = data["sns_reward"].DeepClone(), ["status"] = "success" };
			});
			Route("/shop/restore", request =>
			{
				// ap points come back for orbs, priced as the time they take to recover; 0 fills AP up to its maximum.
				int ap = CurrentAp();
				int points = request.Int("ap") > 0 ? request.Int("ap") : Math.Max(0, (int)Privacy["ap_max"] - ap);
				Spend("orb", OrbsForMinutes((int)data["orb_price"]["recover_ap_seconds"] / 60 * points));
				Privacy["ap"] = ap + points;
				Privacy["last_ap_date"] = Now();
				return null;
			});
		}

		JObject NeedChannel(string id)
		{
			foreach (JObject channel in Section("channels"))
			{
				if ((string)channel["id"] == id)
				{
					return channel;
				}
			}
			throw new Refusal(1, "channel " + id + " not found");
		}

		JToken Chat(string room, string message)
		{
			var history = (JObject)data["chat"];
			if (history[room] == null)
			{
				history[room] = new JArray();
			}
			((JArray)history[room]).Add(message);
			return null;
		}

		JArray History(string room)
		{
			return (JArray)data["chat"][room]?.DeepClone() ?? new JArray();
		}

		/// <summary>
		/// The friend lists, from each other user's friend_status as the player sees it: waitfor
		/// is a request the player sent, waiting one the player has not answered.
		/// </summary>
		JObject Friends()
		{
			var friends = new JArray();
			var requesting = new JArray();
			var pending = new JArray();
			var blacklist = new JArray();
			foreach (JObject other in Section("others"))
			{
				switch ((string)other["friend_status"])
				{
				case "friend": friends.Add(Profile(other)); break;
				case "waitfor": requesting.Add(Profile(other)); break;
				case "waiting": pending.Add(Profile(other)); break;
				case "blacklistmine": blacklist.Add(Profile(other)); break;
				}
			}
			Status["friend_num"] = friends.Count;
			return new JObject { ["friends"] = friends, ["requesting"] = requesting, ["pending"] = pending, ["blacklist"] = blacklist, ["news"] = pending.Count > 0 };
		}

		JObject Befriend(int cid, string status)
		{
			Need(Section("others"), "cid", cid, "user", "status")["friend_status"] = status;
			return Friends();
		}

		JToken AddRequest(string kind, int guildId, int cid, string message)
		{
			Need(Section("guilds"), "id", guildId, "guild");
			Section("guild_requests").Add(new JObject { ["kind"] = kind, ["guild_id"] = guildId, ["cid"] = cid, ["message"] = message });
			return new JObject { ["guild"] = data["guild"].DeepClone() };
		}

		JToken DropRequest(string kind, int guildId, int cid)
		{
			foreach (JObject row in Section("guild_requests"))
			{
				if ((string)row["kind"] == kind && (int)row["guild_id"] == guildId && (int)row["cid"] == cid)
				{
					row.Remove();
					// Its notice in that user's feed (an invite's, or the join request's) goes with it, and from the notices counted.
					var user = cid == (int)Status["cid"] ? data : machines.Values.FirstOrDefault(m => (int)m["player"]["status"]["cid"] == cid);
					user?["feed"]["notices"].Where(n => (string)n["type"] == (kind == "invite" ? "guild_invite" : "guild_requesting") && ((string)n["url"] ?? "").Split('?', '&').Contains("guild_id=" + guildId)).ToList().ForEach(n => n.Remove());
					if (user != null) user["player"]["arrival_counts"]["notices"] = user["feed"]["notices"].Count();
					return new JObject { ["guild"] = data["guild"].DeepClone() };
				}
			}
			throw new Refusal(1, kind + " of " + cid + " to guild " + guildId + " not found");
		}

		/// <summary>
		/// The profiles of the users with a request of that kind to the player's guild.
		/// </summary>
		JArray Requests(string kind)
		{
			var list = new JArray();
			foreach (JObject row in Section("guild_requests"))
			{
				if ((string)row["kind"] == kind && (int)row["guild_id"] == (int)data["guild"]["id"])
				{
					list.Add(Profile(Need(Section("others"), "cid", (int)row["cid"], "user", "status")));
				}
			}
			return list;
		}

		JObject GuildSetting(Request request)
		{
			var guild = (JObject)data["guild"];
			foreach (var key in new[] { "name", "description", "slogan" })
			{
				if (request[key] != null)
				{
					guild[key] = request[key];
				}
			}
			foreach (var key in new[] { "active_day", "active_time", "join_condition" })
			{
				if (request[key] != null)
				{
					guild[key] = request.Int(key);
				}
			}
			if (request["member_type"] != null)
			{
				guild["member_type"] = new JArray(request.Ints("member_type"));
				guild["characteristic"] = new JArray(request.Ints("characteristic"));
				guild["recommend"] = request["recommend"] == "True" || request["recommend"] == "1";
			}
			return SavedGuild();
		}

		/// <summary>
		/// The player's guild as answered, written back to its entry in the guild list as well.
		/// </summary>
		JObject SavedGuild()
		{
			Find(Section("guilds"), "id", (int)data["guild"]["id"])?.Replace(data["guild"].DeepClone());
			return new JObject { ["guild"] = data["guild"].DeepClone() };
		}

		JArray GuildMembers(bool withStatus)
		{
			var list = new JArray();
			foreach (var user in AllUsers())
			{
				if (((JArray)data["guild"]["member_cids"]).FirstOrNull((int)user["status"]["cid"]) != null)
				{
					list.Add(withStatus ? new JObject { ["user"] = Profile(user), ["friend_status"] = user["friend_status"] ?? "none" } : Profile(user));
				}
			}
			return list;
		}
	}

	static class JArrayExtensions
	{
		/// <summary>
		/// The entry equal to the int, or null.
		/// </summary>
		public static JToken FirstOrNull(this JArray array, int value)
		{
			foreach (var token in array)
			{
				if ((int)token == value)
				{
					return token;
				}
			}
			return null;
		}
	}
}
