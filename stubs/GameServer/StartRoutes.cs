// Stands in for the game's server: the paths of the start and the main screen (assets, session,
// the player and others, worlds, chat lists, options, login bonus ...).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		readonly HashSet<string> sessions = new HashSet<string>();

		void AddStartRoutes()
		{
			Route("/asset/list", request => new JObject { ["assets"] = data["assets"].DeepClone(), ["battle_information"] = data["battle_information"].DeepClone() });
			Route("/cert/index", request =>
			{
				var session = Guid.NewGuid().ToString("N");
				sessions.Add(session);
				bySession[session] = Machine(request["bridge_session_id"]);
				return new JObject { ["api_session_id"] = session, ["oauth_token"] = "token-" + session, ["oauth_token_secret"] = "secret-" + session };
			});
			Route("/user/get", request =>
			{
				int cid = request.Int("cid");
				var user = cid == 0 || cid == (int)Status["cid"] ? Player : Need(Section("others"), "cid", cid, "user", "status");
				return new JObject { ["user"] = user.DeepClone(), ["quest_id"] = data["quest_id"], ["room_id"] = data["room_id"], ["guild"] = data["guild"].DeepClone() };
			});
			Route("/user/list", request =>
			{
				var users = new JArray();
				var cids = request.Ints("cids");
				foreach (JObject user in AllUsers())
				{
					if (cids.Length == 0 || Array.IndexOf(cids, (int)user["status"]["cid"]) >= 0)
					{
						users.Add(request["type"] == "profile" ? Profile(user) : user.DeepClone());
					}
				}
				return new JObject { ["users"] = users };
			});
			Route("/user/changeavatar", request =>
			{
				Status["nickname"] = request["nickname"];
				Status["comment"] = request["comment"];
				Status["guild_comment"] = request["guild_comment"];
				Status["enable_invite"] = request["enable_invite"] == "1";
				ChangeAvatar(request["avatar"]);
				return null;
			});
			Route("/user/orbbalance", request => new JObject { ["paid"] = Privacy["pay_orb"], ["free"] = Privacy["orb"] });
			Route("/user/reset", request =>
			{
				// The player starts over from the data file.
				data = Load(dataFile);
				return null;
			});
			Route("/start/login", request =>
			{
				// The first login of a day counts the day and gives its continue bonus.
				var login = (JObject)data["login"];
				string today = DateTime.Now.ToString("yyyy-MM-dd");
				var answer = (JObject)login.DeepClone();
				if ((string)data["last_login_day"] != today)
				{
					data["last_login_day"] = today;
					Privacy["total_login_num"] = (int)Privacy["total_login_num"] + 1;
					login["total_sequence"] = (int)login["total_sequence"] + 1;
					login["continue_sequence"] = (int)login["continue_sequence"] + 1;
					foreach (JObject content in (JArray)login["continue_bonus"])
					{
						Grant(content);
					}
					// Each stamp card counts the day on and gives that day's stamp.
					foreach (JObject stamp in (JArray)login["stamp"])
					{
						stamp["sequence"] = (int)stamp["sequence"] + 1;
						var day = Find((JArray)stamp["bonus"], "sequence", (int)stamp["sequence"]);
						foreach (JObject content in (JArray)day?["rewards"] ?? new JArray())
						{
							Grant(content);
						}
					}
					answer = (JObject)login.DeepClone();
					// The day's report of the players who took the player along as their helper, and what that earned.
					var helped = Footprints("helped");
					if (helped.Count > 0)
					{
						answer["helper_report"] = new JObject { ["count"] = helped.Count, ["users"] = helped, ["lupi"] = data["footprint"]["lupi"], ["exp"] = data["footprint"]["exp"] };
					}
				}
				else
				{
					answer["continue_bonus"] = new JArray();
					answer["total_bonus"] = new JArray();
					answer["stamp"] = new JArray();
				}
				Status["last_access_date"] = Now();
				Status["is_login"] = true;
				return answer;
			});
			Stored("/offerwall/list", "offerwall");
			Route("/offerwall/disable", request =>
			{
				// A disabled offer leaves the list.
				Find((JArray)data["offerwall"]["offerwall_list"], "id", request.Int("offer_id"))?.Remove();
				return null;
			});
			Stored("/feed/list", "feed");
			Route("/feed/read", request =>
			{
				// Read feeds are dropped: those named by ids, or every feed of the list named by type; the notices left are counted.
				var ids = request.Ints("ids");
				foreach (var list in new[] { "notices", "news" })
				{
					var feeds = (JArray)data["feed"][list];
					for (int i = feeds.Count - 1; i >= 0; i--)
					{
						if (request["type"] == list || Array.IndexOf(ids, (int)feeds[i]["id"]) >= 0)
						{
							feeds.RemoveAt(i);
						}
					}
				}
				Player["arrival_counts"]["notices"] = data["feed"]["notices"].Count();
				return null;
			});
			// Footprints are kept as the users' cids: who helped the player, whom the player helped, who played along.
			Route("/footprint/alllist", request => new JObject { ["help"] = Footprints("help"), ["helped"] = Footprints("helped"), ["multi"] = Footprints("multi"), ["lupi"] = data["footprint"]["lupi"], ["exp"] = data["footprint"]["exp"] });
			Stored("/option/get", "option");
			Route("/option/set", request =>
			{
				var option = (JObject)data["option"]["option"];
				foreach (string key in request.Params.AllKeys)
				{
					if (key != null && option[key] != null)
					{
						option[key] = request.Int(key);
					}
				}
				return data["option"].DeepClone();
			});
			Route("/feature/list", request => new JObject { ["features"] = data["features"].DeepClone(), ["boosts"] = data["boosts"].DeepClone() });
			Route("/feature/info", request => new JObject { ["feature_info"] = Need(Section("feature_infos"), "feature_id", request.Int("feature_id"), "feature info").DeepClone() });
			Stored("/popup/list", "popup");
			Route("/popup/disable", request =>
			{
				// The popups shown are disabled, all at once (the client names none).
				((JArray)data["popup"]["popup_list"]).Clear();
				return null;
			});
			Stored("/update/list", "updates");
			Route("/ticker/helper", request => new JObject { ["tickers"] = new JArray() });
			// The poses the player holds, each with its slot (weapon type, subtype, motion type).
			Route("/pose/list", request => new JObject { ["list"] = new JArray(Section("poses").Select(pose => pose["id"])), ["selected"] = Status["poses"].DeepClone() });
			Route("/pose/set", request =>
			{
				// The chosen poses replace the saved ones of their slots; the other slots keep theirs.
				var chosen = request.Ints("ids");
				var slots = chosen.Select(id => (string)Need(Section("poses"), "id", id, "pose")["slot"]).ToArray();
				var kept = Status["poses"].Select(id => (int)id).Where(id => !slots.Contains((string)Find(Section("poses"), "id", id)?["slot"]));
				Status["poses"] = new JArray(kept.Concat(chosen));
				return null;
			});
		}

		JArray Footprints(string list)
		{
			return new JArray(data["footprint"][list].Select(cid => Profile(Need(Section("others"), "cid", (int)cid, "user", "status"))));
		}

		IEnumerable<JObject> AllUsers()
		{
			yield return Player;
			foreach (JObject other in Section("others"))
			{
				yield return other;
			}
		}

		static JObject Need(JArray list, string key, int id, string what, string inner)
		{
			foreach (JObject item in list)
			{
				if ((int?)item[inner][key] == id)
				{
					return item;
				}
			}
			throw new Refusal(1, what + " " + id + " not found");
		}

		/// <summary>
		/// The Friend.Profile view of a stored user: the current job's level, and the sum of all
		/// job levels.
		/// </summary>
		static JObject Profile(JObject user)
		{
			var status = (JObject)user["status"];
			int level = 0, sum = 0;
			foreach (var job in (JArray)status["jobs"])
			{
				sum += (int)job["jl"];
				if ((int)job["ji"] == (int)status["job_id"])
				{
					level = (int)job["jl"];
				}
			}
			return new JObject
			{
				["muid"] = status["muid"], ["cid"] = status["cid"], ["job_id"] = status["job_id"], ["level"] = level,
				["job_sum_level"] = sum, ["name"] = status["nickname"], ["avatar"] = status["avatar"].DeepClone(),
				["comment"] = status["comment"], ["guild_comment"] = status["guild_comment"], ["enable_invite"] = status["enable_invite"],
				["last_access_date"] = status["last_access_date"], ["friendStatus"] = user["friend_status"] ?? "none", ["chatUserStatus"] = 0,
			};
		}

		/// <summary>
		/// The avatar comes as the JSON object Avatar.ToString writes, or as the 13 hex digits of
		/// ConvertAvatarInfo.
		/// </summary>
		void ChangeAvatar(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			var avatar = (JObject)Status["avatar"];
			if (text.StartsWith("{"))
			{
				foreach (var pair in JObject.Parse(text))
				{
					int value;
					avatar[pair.Key] = pair.Key != "voice" && int.TryParse((string)pair.Value, out value) ? value : pair.Value;
				}
				return;
			}
			string[] keys = { "gender", "eye", "eye_color", "mouth", "skin_color", "hair", "hair_color" };
			avatar["gender"] = Convert.ToInt32(text.Substring(0, 1), 16);
			for (int i = 1; i < keys.Length; i++)
			{
				avatar[keys[i]] = Convert.ToInt32(text.Substring(i * 2 - 1, 2), 16);
			}
		}
	}
}
