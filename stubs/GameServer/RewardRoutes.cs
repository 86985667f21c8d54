// Stands in for the game's server: presents, gacha, treasure boxes and missions, and the granting
// of a BonusContent (lupi, orbs, exp, items, artifacts, chests ...) to the stored player.
using System;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		readonly Random random = new Random();

		void AddRewardRoutes()
		{
			Route("/present/list", request => Presents(null));
			Route("/present/take", request =>
			{
				var results = new JArray();
				var presents = (JArray)data["presents"]["status"];
				foreach (var id in request.Ints("present_ids"))
				{
					var present = Find(presents, "id", id);
					string status = "failure";
					if (present != null && string.CompareOrdinal((string)present["expiration_date"], Now()) < 0)
					{
						status = "expiration";
					}
					else if (present != null)
					{
						Grant((JObject)present["content"]);
						status = "success";
					}
					if (present != null)
					{
						presents.Remove(present);
					}
					results.Add(new JObject { ["id"] = id, ["status"] = status });
				}
				Player["arrival_counts"]["presents"] = presents.Count;
				return Presents(results);
			});
			Route("/gacha/list", request => new JObject { ["gachas"] = Gachas() });
			Route("/gacha/lot", request => Lot(request.Int("gacha_id"), request["pay_type"], request.Int("lot_count", 1)));
			Stored("/gacha/exchangelist", "gacha_exchange");
			Route("/gacha/exchange", request =>
			{
				JObject offer = null;
				foreach (JObject series in (JArray)data["gacha_exchange"]["series"])
				{
					if ((int)series["id"] == request.Int("id"))
					{
						offer = Find((JArray)series["artifacts"], "id", request.Int("artifact_id"));
					}
				}
				if (offer == null)
				{
					throw new Refusal(1, "exchange " + request["id"] + "/" + request["artifact_id"] + " not found");
				}
				Spend("gacha_mileage", (int)offer["point"]);
				var content = new JObject { ["type"] = "artifact", ["id"] = offer["id"], ["quantity"] = 1, ["name"] = null, ["add_contents"] = new JArray() };
				Grant(content);
				return new JObject { ["results"] = new JArray(content) };
			});
			Route("/treasurebox/list", request => new JObject { ["chest"] = data["chests"].DeepClone(), ["salary"] = data["salary"].DeepClone() });
			Route("/treasurebox/unlock", request =>
			{
				var chest = Need(Section("chests"), "id", request.Int("id"), "chest");
				foreach (var other in Section("chests"))
				{
					if ((string)other["status"] == "open" && other != chest)
					{
						return new JObject { ["result"] = false };
					}
				}
				var kind = Need(Section("chest_kinds"), "chest_id", (int)chest["chest_id"], "chest kind");
				chest["status"] = "open";
				chest["start_date"] = Now();
				chest["end_date"] = DateTime.Now.AddMinutes((int)kind["minutes"]).ToString("yyyy-MM-ddTHH:mm:ss");
				return new JObject { ["result"] = true };
			});
			Route("/treasurebox/shorten", request =>
			{
				var chest = Need(Section("chests"), "id", request.Int("id"), "chest");
				// The time left (from now, or from the start if it is later) is priced in orbs.
				var start = DateTime.Parse((string)chest["start_date"]);
				Spend("orb", OrbsForMinutes((DateTime.Parse((string)chest["end_date"]) - (DateTime.Now > start ? DateTime.Now : start)).TotalMinutes));
				return OpenChest("chest", chest);
			});
			Route("/treasurebox/receive", request =>
			{
				string type = request["type"] ?? "chest";
				var chest = Need(Section(type == "salary" ? "salary" : "chests"), "id", request.Int("id"), type);
				if ((type != "salary" && (string)chest["status"] != "open") || string.CompareOrdinal((string)chest["end_date"], Now()) > 0)
				{
					throw new Refusal(4, "chest " + chest["id"] + " is still locked");
				}
				return OpenChest(type, chest);
			});
			Route("/mission/explore", request => Missions());
			Route("/mission/letter", request => Missions());
			Route("/mission/reward", request =>
			{
				var mission = NeedMission(request.Int("mission_id"));
				// A letter mission is cleared when its count reaches its target.
				if ((int?)mission["current_quantity"] < (int?)mission["arrival_quantity"])
				{
					throw new Refusal(5, "mission " + mission["id"] + " is not cleared");
				}
				foreach (JObject content in (JArray)mission["rewards"])
				{
					Grant(content);
				}
				RemoveMission(mission);
				Player["arrival_counts"]["letters"] = ((JArray)data["missions"]["letter"]).Count;
				return Missions();
			});
			Route("/mission/delete", request =>
			{
				RemoveMission(NeedMission(request.Int("mission_id")));
				return Missions();
			});
		}

		JObject Presents(JArray results)
		{
			var list = new JObject { ["max"] = data["presents"]["max"], ["status"] = data["presents"]["status"].DeepClone() };
			if (results != null)
			{
				list["receive_result"] = results;
			}
			return list;
		}

		/// <summary>
		/// Draws lot_count contents from the gacha's pool, paid as its pay info of that type and
		/// count says (orbs, paid orbs, or tickets from the items), and gives them to the player.
		/// </summary>
		JObject Lot(int gachaId, string payType, int count)
		{
			var gacha = Need(Section("gachas"), "id", gachaId, "gacha");
			var pool = Need(Section("gacha_pools"), "gacha_id", gachaId, "gacha pool");
			JObject pay = null;
			foreach (JObject info in (JArray)gacha["pay_infos"])
			{
				if ((string)info["type"] == payType && (int)info["count"] == count)
				{
					pay = info;
				}
			}
			if (pay == null)
			{
				throw new Refusal(1, "gacha " + gachaId + " has no " + payType + " x" + count);
			}
			int cost = (int)pay["need_amount"];
			if (payType == "ticket")
			{
				var ticket = Find((JArray)Status["items"], "i", (int)pool["ticket_item_id"]);
				if (ticket == null || (int)ticket["q"] < cost)
				{
					throw new Refusal(2, "not enough tickets");
				}
				ticket["q"] = (int)ticket["q"] - cost;
			}
			else
			{
				Spend(payType == "pay_orb" ? "pay_orb" : "orb", cost);
			}
			Privacy["gacha_mileage"] = (int)Privacy["gacha_mileage"] + ((int?)pay["mileage"] ?? 0);
			var contents = (JArray)pool["contents"];
			var results = new JArray();
			for (int i = 0; i < count; i++)
			{
				var content = (JObject)contents[random.Next(contents.Count)].DeepClone();
				Grant(content);
				results.Add(content);
			}
			return new JObject { ["results"] = results };
		}

		/// <summary>
		/// The gachas with each pay info's stock_amount: what the player holds of what it pays with.
		/// </summary>
		JArray Gachas()
		{
			var gachas = (JArray)data["gachas"].DeepClone();
			foreach (JObject gacha in gachas)
			{
				var ticket = Find((JArray)Status["items"], "i", (int?)Find(Section("gacha_pools"), "gacha_id", (int)gacha["id"])?["ticket_item_id"] ?? 0);
				foreach (JObject pay in (JArray)gacha["pay_infos"])
				{
					string type = (string)pay["type"];
					if (type == "ticket")
					{
						pay["stock_amount"] = (int?)ticket?["q"] ?? 0;
					}
					else if (type == "orb" || type == "pay_orb")
					{
						pay["stock_amount"] = Privacy[type];
					}
				}
			}
			return gachas;
		}

		/// <summary>
		/// The orbs that stand for a time, on the orb_price curve (the client's ClientConfig
		/// convertToOrb.timeToOrb): gradient x minutes^degree + intercept, rounded up.
		/// </summary>
		int OrbsForMinutes(double minutes)
		{
			var curve = data["orb_price"];
			return (int)Math.Ceiling((float)curve["gradient"] * Math.Pow(minutes, (float)curve["degree"]) + (float)curve["intercept"]);
		}

		JObject OpenChest(string type, JObject chest)
		{
			var kind = Need(Section("chest_kinds"), "chest_id", (int)chest["chest_id"], "chest kind");
			foreach (JObject content in (JArray)kind["contents"])
			{
				Grant(content);
			}
			Section(type == "salary" ? "salary" : "chests").Remove(chest);
			if (type == "salary")
			{
				// The next salary comes due after its kind's minutes; the list always holds one.
				Section("salary").Add(new JObject { ["id"] = NextId("chest"), ["chest_id"] = chest["chest_id"], ["start_date"] = Now(), ["end_date"] = DateTime.Now.AddMinutes((int)kind["minutes"]).ToString("yyyy-MM-ddTHH:mm:ss") });
			}
			return new JObject { ["type"] = type, ["result"] = kind["contents"].DeepClone() };
		}

		/// <summary>
		/// Puts a new, locked chest of the kind into the player's treasure boxes; returns its id.
		/// </summary>
		int AddChest(int chestId)
		{
			int id = NextId("chest");
			Section("chests").Add(new JObject { ["id"] = id, ["chest_id"] = chestId, ["start_date"] = Now(), ["end_date"] = Now(), ["status"] = "init" });
			return id;
		}

		JObject Missions()
		{
			return new JObject { ["letter"] = data["missions"]["letter"].DeepClone(), ["explore"] = data["missions"]["explore"].DeepClone() };
		}

		JObject NeedMission(int id)
		{
			foreach (var list in new[] { "letter", "explore" })
			{
				var mission = Find((JArray)data["missions"][list], "id", id);
				if (mission != null)
				{
					return mission;
				}
			}
			throw new Refusal(1, "mission " + id + " not found");
		}

		static void RemoveMission(JObject mission)
		{
			mission.Remove();
		}

		/// <summary>
		/// Gives one BonusContent (and its add_contents) to the player.
		/// </summary>
		void Grant(JObject content)
		{
			int id = (int?)content["id"] ?? 0;
			int quantity = (int?)content["quantity"] ?? 1;
			switch ((string)content["type"])
			{
			case "lupi": Add("lupi", quantity); break;
			case "orb": case "orb_additional": Add("orb", quantity); break;
			case "ap": Add("ap", quantity); break;
			case "guild_coin": Add("guild_coin", quantity); break;
			case "token": Add("token_coin", quantity); break;
			case "mileage": Add("gacha_mileage", quantity); break;
			case "exp": GiveExp(quantity); break;
			case "item":
				var item = Find((JArray)Status["items"], "i", id);
				if (item == null)
				{
					((JArray)Status["items"]).Add(new JObject { ["i"] = id, ["q"] = quantity, ["b"] = 0, ["e"] = null });
				}
				else
				{
					item["q"] = (int)item["q"] + quantity;
				}
				if (id == (int)data["revive_item"]) Status["revive_skill_cnt"] = Find((JArray)Status["items"], "i", id)["q"];
				break;
			case "artifact":
				for (int i = 0; i < quantity; i++)
				{
					Section("artifacts").Add(NewArtifact(id));
				}
				break;
			case "chest":
				for (int i = 0; i < quantity; i++)
				{
					AddChest(id);
				}
				break;
			default:
				Console.WriteLine("GameServer: bonus " + content["type"] + " " + id + " is not kept");
				break;
			}
			foreach (JObject more in (JArray)content["add_contents"] ?? new JArray())
			{
				Grant(more);
			}
		}

		void Add(string field, int amount)
		{
			Privacy[field] = (int)Privacy[field] + amount;
		}

		JObject NewArtifact(int masterId)
		{
			return new JObject
			{
				["i"] = NextId("artifact"), ["a"] = masterId, ["l"] = 1, ["c"] = data["artifact_colors"][masterId.ToString()]?.DeepClone() ?? new JArray(), ["r"] = new JArray(), ["ce"] = false, ["ec"] = "#FFFFFF",
				["st"] = false, ["lk"] = false, ["sy"] = new JArray(), ["tc"] = 0, ["ins"] = Now(),
			};
		}
	}
}
