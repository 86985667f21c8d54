// Stands in for the game's server: the paths of the client's quest extras (labyrinth, stage info,
// helpers, weekly and event areas, invites (a notice in the invited player's feed), GPS matching, story stage ends), friend search, shop,
// runes, salon, review prompt and rooms, answered from the stored data and changing it.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		void AddServiceRoutes()
		{
			AddQuestExtraRoutes();
			AddShopRoutes();
			AddRuneRoutes();
			Route("/salon/changeavatar", request =>
			{
				if (request["use_ticket"] == "1")
				{
					UseItem(request.Int("item_id"), 1);
				}
				else
				{
					// The orb price of the salon item named (its master's price).
					Spend("orb", (int)data["prices"]["salon_orb"][request["item_id"]]);
				}
				ChangeAvatar(request["avatar"]);
				return null;
			});
			Route("/review/promotion", request => data["review"].DeepClone());
			Route("/review/finish", request =>
			{
				data["review"]["is_review"] = false;
				return null;
			});
			Route("/room/autoentry", request =>
			{
				Need(Section("stages"), "stage_id", request.Int("stage_id"), "stage");
				data["room_id"] = Guid.NewGuid().ToString();
				return null;
			});
			Route("/room/quit", request =>
			{
				data["room_id"] = null;
				return null;
			});
		}

		void AddQuestExtraRoutes()
		{
			Route("/quest/labyrinth", request =>
			{
				// A floor's stages are the labyrinth world's: entered, cleared, and the floor clear with its world area.
				var labyrinth = data["labyrinth"].DeepClone();
				foreach (JObject floor in (JArray)labyrinth["areas"])
				{
					JObject area = null;
					foreach (JObject stage in (JArray)floor["stages"])
					{
						var worldStage = FindStage((int)stage["stage_id"], out area);
						stage["is_challenged"] = worldStage["is_challenged"];
						stage["status"] = worldStage["status"];
					}
					if (area != null && (string)area["status"] == "cleared")
					{
						floor["status"] = "clear";
					}
				}
				return new JObject { ["labyrinth"] = labyrinth };
			});
			Route("/quest/labyrinthstage", request =>
			{
				var stage = Need(Section("stages"), "stage_id", request.Int("stage_id"), "stage");
				JObject area;
				var worldStage = FindStage((int)stage["stage_id"], out area);
				return new JObject { ["labyrinth_stage"] = new JObject { ["stage_id"] = stage["stage_id"], ["is_challenged"] = worldStage["is_challenged"], ["status"] = worldStage["status"], ["use_ap"] = stage["ap"] } };
			});
			Route("/quest/stageinfo", request =>
			{
				var stage = Need(Section("stages"), "stage_id", request.Int("stage_id"), "stage");
				// The monsters (MonsterBase ids) of the waves, each once, and the names of their bonuses.
				var monsters = new JArray();
				var seen = new HashSet<int>();
				var rewards = new JArray();
				foreach (JObject wave in (JArray)stage["waves"])
				{
					foreach (JObject monster in (JArray)wave["monsters"])
					{
						var level = Need(Section("monster_levels"), "monster_level_id", (int)monster["monster_level_id"], "monster level");
						if (seen.Add((int)level["monster_id"]))
						{
							monsters.Add(level["monster_id"]);
						}
						if (monster["bonus"] is JObject bonus)
						{
							rewards.Add(ContentName((JObject)bonus["content"]));
						}
					}
				}
				var firstRewards = new JArray();
				foreach (JObject reward in (JArray)stage["first_clear_reward"])
				{
					firstRewards.Add(ContentName((JObject)reward["content"]));
				}
				return new JObject { ["info"] = new JObject { ["monster_ids"] = monsters, ["rewards"] = rewards, ["first_rewards"] = firstRewards } };
			});
			Route("/quest/helpers", request =>
			{
				// The other users as HelperModel, with their current job's level, their avatar as the 13 hex digits
				// of ConvertAvatarInfo and their HP and MP as the status lines (si) the party slots read.
				var helpers = new JArray();
				foreach (JObject other in Section("others"))
				{
					var profile = Profile(other);
					var a = (JObject)profile["avatar"];
					string info = ((int)a["gender"]).ToString("x");
					foreach (var part in new[] { "eye", "eye_color", "mouth", "skin_color", "hair", "hair_color" })
					{
						info += ((int)a[part]).ToString("x2");
					}
					helpers.Add(new JObject
					{
						["cid"] = profile["cid"], ["nm"] = profile["name"], ["cm"] = profile["comment"], ["ai"] = info,
						["si"] = new JArray { new JObject { ["l"] = "HP", ["v"] = other["hp"].ToString() }, new JObject { ["l"] = "MP", ["v"] = other["mp"].ToString() } },
						["ad"] = profile["last_access_date"], ["job_id"] = profile["job_id"], ["hp"] = other["hp"], ["mp"] = other["mp"], ["lv"] = profile["level"],
						["skills"] = new JArray(), ["wp"] = new JArray(),
					});
				}
				return new JObject { ["npcs"] = data["npcs"].DeepClone(), ["helpers"] = helpers };
			});
			Route("/quest/weeklyarea", request => new JObject { ["weekly_areas"] = data["weekly_areas"].DeepClone() });
			Route("/quest/eventarea", request => new JObject { ["event_areas"] = data["event_areas"].DeepClone() });
			// An invitation is a quest_invite notice in the invited player's feed, naming the room to join.
			Route("/quest/invite", request =>
			{
				foreach (var cid in request.Ints("cids"))
				{
					Need(Section("others"), "cid", cid, "user", "status");
					var invited = machines.Values.FirstOrDefault(m => (int)m["player"]["status"]["cid"] == cid);
					if (invited == null) continue;
					var notice = new JObject
					{
						["id"] = (int)invited["feed"]["notices"].Max(n => (int?)n["id"]).GetValueOrDefault() + 1, ["type"] = "quest_invite",
						["message"] = Status["nickname"], ["url"] = "quest?room_id=" + Uri.EscapeDataString(request["room_id"]), ["ins_date"] = Now(),
						["sender"] = new JObject { ["cid"] = Status["cid"], ["name"] = Status["nickname"], ["job_id"] = Status["job_id"], ["level"] = CurrentJob()["jl"], ["is_gm"] = Status["is_gm"] },
					};
					((JArray)invited["feed"]["notices"]).Add(notice);
					invited["player"]["arrival_counts"]["notices"] = invited["feed"]["notices"].Count();
				}
				return null;
			});
			Route("/quest/invitegroup", request =>
			{
				NeedChannel(request["channel_id"]);
				return null;
			});
			// GPS matching: the other users who allow invites are the ones near by.
			Func<Request, JToken> gps = request =>
			{
				var members = new JArray { Profile(Player) };
				foreach (JObject other in Section("others"))
				{
					if ((bool?)other["status"]["enable_invite"] == true && Array.IndexOf(request.Ints("cids"), (int)other["status"]["cid"]) < 0)
					{
						members.Add(Profile(other));
					}
				}
				// Players matching by GPS near by (the same hundredth of a degree) meet in the open GPS room of that place,
				// until it empties on the relay.
				string place = Math.Round(double.Parse(request["latitude"] ?? "0", System.Globalization.CultureInfo.InvariantCulture), 2) + "," + Math.Round(double.Parse(request["longitude"] ?? "0", System.Globalization.CultureInfo.InvariantCulture), 2);
				if (request["room_id"] == null && !gpsRooms.ContainsKey(place)) gpsRooms[place] = Guid.NewGuid().ToString();
				return new JObject { ["completed"] = "done", ["room_id"] = request["room_id"] ?? gpsRooms[place], ["mode"] = "opened", ["room_count"] = 1, ["members"] = members };
			};
			Route("/quest/gpsmatch", gps);
			Route("/quest/gpsreopen", gps);
			Route("/quest/close", request =>
			{
				data["room_id"] = null;
				return null;
			});
			Route("/quest/retire", request =>
			{
				data["room_id"] = null;
				DropFromRelayRoom((int)Status["uid"]);
				return null;
			});
			Route("/quest/exitscenario", request =>
			{
				// A story stage's end: its exp, lupi and first clear reward the first time; the stage is then cleared.
				var stage = Need(Section("stages"), "stage_id", request.Int("stage_id"), "stage");
				JObject area;
				var worldStage = FindStage((int)stage["stage_id"], out area);
				if ((string)worldStage["status"] == "cleared")
				{
					return new JObject { ["exp"] = 0, ["lupi"] = 0, ["stage_treasure"] = new JArray() };
				}
				GiveExp((int)stage["exp"]);
				Add("lupi", (int)stage["lupi"]);
				foreach (JObject reward in (JArray)stage["first_clear_reward"])
				{
					Grant((JObject)reward["content"]);
				}
				ClearStage(worldStage, area, stage);
				return new JObject { ["exp"] = stage["exp"], ["lupi"] = stage["lupi"], ["stage_treasure"] = stage["first_clear_reward"].DeepClone() };
			});
		}

		static string ContentName(JObject content)
		{
			return (string)content["name"] ?? content["type"] + " " + content["id"] + " x" + content["quantity"];
		}

		void AddShopRoutes()
		{
			Route("/shop/list", request => data["shop"].DeepClone());
			Route("/shop/buy", request =>
			{
				var item = Need((JArray)data["shop"]["items"], "id", request["id"], "shop item");
				if ((int)item["orb"] > 0)
				{
					Spend("orb", (int)item["orb"]);
				}
				else if ((int)item["lupi"] > 0)
				{
					Spend("lupi", (int)item["lupi"]);
				}
				else
				{
					// Bought with money only through the store, which answers unpaid.
					throw new Refusal(2, "shop item " + item["id"] + " is paid through the store");
				}
				Grant(new JObject { ["type"] = "item", ["id"] = item["item_bundle_id"], ["quantity"] = item["quantity"] });
				return null;
			});
			Route("/shop/premiumbuy", request => BuyPremium("premium", "orb", request));
			Route("/shop/tokenbuy", request => BuyPremium("token", "token_coin", request));
			Route("/shop/guildbuy", request => BuyPremium("guild", "guild_coin", request));
		}

		/// <summary>
		/// A premium, token or guild item: lack when the price is not held, over_limit when none
		/// remain, else the package is granted with the item's quantity (and addition) of orbs.
		/// </summary>
		JToken BuyPremium(string list, string field, Request request)
		{
			var item = Need((JArray)data["shop"][list], "id", request["id"], "shop item");
			int quantity = request.Int("quantity", 1);
			int price = (int)item["price"] * quantity;
			string status = "purchased";
			if ((int)item["remain_count"] < quantity)
			{
				status = "over_limit";
			}
			else if ((int)Privacy[field] < price)
			{
				status = "lack";
			}
			else
			{
				Spend(field, price);
				item["remain_count"] = (int)item["remain_count"] - quantity;
				for (int i = 0; i < quantity; i++)
				{
					foreach (JObject content in (JArray)item["package"])
					{
						Grant(content);
					}
					// The package as the client lists it: its contents, the item's orbs and their addition.
					Add("orb", ((int?)item["quantity"] ?? 0) + ((int?)item["addition"] ?? 0));
				}
			}
			return new JObject { ["status"] = status };
		}

		static JObject Need(JArray list, string key, string id, string what)
		{
			foreach (JObject item in list)
			{
				if ((string)item[key] == id)
				{
					return item;
				}
			}
			throw new Refusal(1, what + " " + id + " not found");
		}

		void AddRuneRoutes()
		{
			Route("/rune/list", request => new JObject { ["runes"] = Section("runes").DeepClone() });
			Route("/rune/sell", request =>
			{
				TakeRune(request.Int("id"), request.Int("quantity"));
				Add("lupi", (int)data["prices"]["rune_sell_lupi"][request["id"]] * request.Int("quantity"));
				return null;
			});
			Route("/rune/packagesell", request =>
			{
				var ids = request.Ints("ids");
				var quantities = request.Ints("quantities");
				for (int i = 0; i < ids.Length; i++)
				{
					TakeRune(ids[i], quantities[i]);
					Add("lupi", (int)data["prices"]["rune_sell_lupi"][ids[i].ToString()] * quantities[i]);
				}
				return null;
			});
			Route("/rune/analyze", request => Analysis(request.Int("id")));
			Route("/rune/disassemble", request =>
			{
				int quantity = request.Int("quantity");
				TakeRune(request.Int("id"), quantity);
				var analysis = Analysis(request.Int("id"));
				var constant = (JObject)analysis["constant_item"];
				var items = new JArray { new JObject { ["i"] = constant["i"], ["q"] = (int)constant["q"] * quantity, ["b"] = 0, ["e"] = null } };
				Grant(new JObject { ["type"] = "item", ["id"] = constant["i"], ["quantity"] = (int)constant["q"] * quantity });
				return new JObject { ["items"] = items };
			});
			Route("/rune/expand", request => Expand("max_rune_num", request["type"], "rune"));
		}

		/// <summary>
		/// What disassembling the rune gives: its stored material, always; no extra item.
		/// </summary>
		JObject Analysis(int runeId)
		{
			var rune = Need(Section("runes"), "i", runeId, "rune");
			return new JObject { ["constant_item"] = new JObject { ["i"] = data["prices"]["rune_material_item"], ["q"] = 1, ["b"] = 0, ["e"] = null }, ["addition_item"] = null, ["addition_rate"] = 0 };
		}

		void TakeRune(int runeId, int quantity)
		{
			var rune = Need(Section("runes"), "i", runeId, "rune");
			int held = (int)rune["q"];
			if (held < quantity)
			{
				throw new Refusal(2, "not enough rune " + runeId);
			}
			rune["q"] = held - quantity;
			if (held == quantity)
			{
				rune.Remove();
			}
		}
	}
}
