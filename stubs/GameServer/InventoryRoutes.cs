// Stands in for the game's server: the player's artifacts (equip, enhance, evolve, sell, runes,
// synthesis, sets, dyeing), items, jobs and skills, changed in the stored player.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>
		/// Artifact.Position names, as the client's equip requests name slots, to the short keys of
		/// EquipmentStatus.
		/// </summary>
		static readonly Dictionary<string, string> Slots = new Dictionary<string, string>
		{
			{ "mainweapon", "m" }, { "subweapon", "s" }, { "head", "h" }, { "body", "b" }, { "arm", "a" }, { "waist", "w" },
			{ "leggings", "l" }, { "foot", "ft" }, { "face", "fe" }, { "ring_1", "r1" }, { "ring_2", "r2" }, { "bracelet_1", "bt1" },
			{ "bracelet_2", "bt2" }, { "special", "sp" }, { "anima", "an" }, { "anima_1", "an1" }, { "anima_2", "an2" }, { "jobanima", "jan" },
		};

		void AddInventoryRoutes()
		{
			Route("/artifact/list", request => new JObject { ["artifacts"] = data["artifacts"].DeepClone() });
			Route("/artifact/equip", request =>
			{
				var job = CurrentJob();
				Stealth(request["stealth"]);
				job["eq"] = Equipment(request["equips"]);
				job["dr"] = Equipment(request["dress"]);
				return new JObject();
			});
			Route("/artifact/enhance", request =>
			{
				var artifact = NeedArtifact(request.Int("id"));
				// Each level gained costs that level's price (prices.enhance_lupi by level, from 1).
				int level = (int)artifact["l"], lupi = 0;
				for (int to = level + request.Int("diff_level"); level < to; level++)
				{
					lupi += (int)data["prices"]["enhance_lupi"][level];
				}
				Spend("lupi", lupi);
				artifact["l"] = level;
				Reequip(artifact);
				return new JObject();
			});
			Route("/artifact/evolve", request => new JObject { ["after_id"] = Evolve(NeedArtifact(request.Int("id"))) });
			Route("/artifact/evolvebysynthesize", request =>
			{
				var artifact = NeedArtifact(request.Int("id"));
				foreach (var id in request.Ints("material_ids"))
				{
					RemoveArtifact(id);
				}
				return new JObject { ["after_id"] = Evolve(artifact) };
			});
			Route("/artifact/bulkevolvebysynthesize", request =>
			{
				// Two pieces of one master make one evolved piece: the first evolves, the second is used up, for the
				// pair's price by level and evolved rarity (Artifact.GetEvolveSynthesizeLupi).
				var after = new JArray();
				foreach (var pair in request.Ints("ids").Select(NeedArtifact).GroupBy(a => (int)a["a"]).SelectMany(g => g.Chunk(2)).Where(p => p.Length == 2))
				{
					var to = Need(Section("evolutions"), "from", (int)pair[0]["a"], "evolution")["to"];
					Spend("lupi", (int)data["prices"]["evolve_synthesis_lupi"][(int)pair[0]["l"] - 1] + (int)data["prices"]["rarity_evolve_synthesis_lupi"][Rarity(to) - 1]);
					RemoveArtifact((int)pair[1]["i"]);
					pair[0]["a"] = to;
					pair[0]["c"] = data["artifact_colors"][(string)to].DeepClone();
					pair[0]["l"] = 1;
					Reequip(pair[0]);
					after.Add(pair[0]["i"]);
				}
				return new JObject { ["after_ids"] = after };
			});
			Route("/artifact/transcend", request =>
			{
				var artifact = NeedArtifact(request.Int("id"));
				RemoveArtifact(request.Int("material_id"));
				// The price of its level plus that of its master's rarity (Artifact.GetTranscendenceLupi).
				Spend("lupi", (int)data["prices"]["transcend_lupi"][(int)artifact["l"] - 1] + (int)data["prices"]["rarity_transcend_lupi"][Rarity(artifact["a"]) - 1]);
				artifact["tc"] = (int)artifact["tc"] + 1;
				Reequip(artifact);
				return new JObject { ["id"] = artifact["i"], ["tc"] = artifact["tc"] };
			});
			Route("/artifact/sell", request =>
			{
				foreach (var id in request.Ints("ids"))
				{
					// The price of its level plus that of its master's rarity.
					var artifact = NeedArtifact(id);
					int lupi = (int)data["prices"]["artifact_sell_lupi"][(int)artifact["l"] - 1] + (int)data["prices"]["rarity_sell_lupi"][(int)data["artifact_rarities"][(string)artifact["a"]] - 1];
					RemoveArtifact(id);
					Add("lupi", lupi);
				}
				return null;
			});
			Route("/artifact/lock", request =>
			{
				var artifact = NeedArtifact(request.Int("id"));
				artifact["lk"] = string.Equals(request["lock"], "true", StringComparison.OrdinalIgnoreCase);
				Reequip(artifact);
				return null;
			});
			Route("/artifact/expand", request => Expand("max_af_num", request["type"], "artifact"));
			Route("/artifact/allsynthesizes", request => new JObject { ["skill_ids"] = data["synthesize_skill_ids"].DeepClone() });
			Route("/artifact/synthesize", request =>
			{
				// The material is an artifact; the price is that of the base's level plus its rarity's (Artifact.GetSynthesizeLupi).
				var artifact = NeedArtifact(request.Int("id"));
				RemoveArtifact(request.Int("material_id"));
				Spend("lupi", (int)data["prices"]["synthesis_lupi"][(int)artifact["l"] - 1] + (int)data["prices"]["rarity_synthesis_lupi"][Rarity(artifact["a"]) - 1]);
				var skills = (JArray)data["synthesize_skill_ids"];
				return new JObject { ["passive_skill_id"] = skills[random.Next(skills.Count)] };
			});
			Route("/artifact/selectsynthesize", request =>
			{
				var artifact = NeedArtifact(request.Int("id"));
				SetSlot((JArray)artifact["sy"], request.Int("slot_index"), request.Int("skill_id"));
				Reequip(artifact);
				return new JObject { ["passive_skill_id"] = request.Int("skill_id") };
			});
			Route("/artifact/removesynthesis", request =>
			{
				var artifact = NeedArtifact(request.Int("id"));
				SetSlot((JArray)artifact["sy"], request.Int("slot_index"), 0);
				Reequip(artifact);
				return null;
			});
			Route("/artifact/equiprune", request =>
			{
				var artifact = NeedArtifact(request.Int("id"));
				Spend("lupi", (int)data["prices"]["rune_equip_lupi"][request["rune_id"]]);
				SetSlot((JArray)artifact["r"], request.Int("slot_index"), request.Int("rune_id"));
				Reequip(artifact);
				return new JObject { ["rune_id"] = request.Int("rune_id"), ["status"] = "success" };
			});
			Route("/artifact/removerune", request =>
			{
				var artifact = NeedArtifact(request.Int("id"));
				SetSlot((JArray)artifact["r"], request.Int("slot_index"), 0);
				Reequip(artifact);
				return null;
			});
			Route("/artifact/convertrune", request =>
			{
				var runes = new JArray();
				foreach (var id in request.Ints("ids"))
				{
					// Each artifact becomes the rune its master's row names, for the master's rune lupi.
					var conversion = Need(Section("rune_conversions"), "from", (int)NeedArtifact(id)["a"], "rune conversion");
					RemoveArtifact(id);
					Spend("lupi", (int)conversion["lupi"]);
					var rune = Find(Section("runes"), "i", (int)conversion["rune"]);
					if (rune == null)
					{
						Section("runes").Add(new JObject { ["i"] = conversion["rune"], ["q"] = 1 });
					}
					else
					{
						rune["q"] = (int)rune["q"] + 1;
					}
					runes.Add(conversion["rune"]);
				}
				return new JObject { ["rune_id"] = runes };
			});
			Route("/artifact/setlist", request => new JObject { ["artifactsets"] = data["artifact_sets"].DeepClone() });
			Route("/artifact/saveset", request =>
			{
				var sets = Section("artifact_sets");
				var set = Find(sets, "id", request.Int("id"));
				if (set == null)
				{
					set = new JObject { ["id"] = request.Int("id") };
					sets.Add(set);
				}
				set["name"] = request["name"];
				set["equips"] = Equipment(request["equips"]);
				set["dress"] = Equipment(request["dress"]);
				set["stealth"] = string.IsNullOrEmpty(request["stealth"]) ? new JObject() : JObject.Parse(request["stealth"]);
				return new JObject();
			});
			Route("/artifact/dying", request =>
			{
				foreach (JObject dye in JArray.Parse(request["dyings"] ?? "[]"))
				{
					var artifact = NeedArtifact(int.Parse((string)dye["aid"]));
					var colors = (JArray)artifact["c"];
					foreach (JObject color in (JArray)dye["color"])
					{
						// Item -1 is the master's own colour, back for no item.
						bool original = (int)color["id"] == -1;
						if (!original && request["type"] == "orb")
						{
							Spend("orb", (int)data["prices"]["dye_orb"]);
						}
						else if (!original)
						{
							UseItem((int)color["id"], (int)color["qty"]);
						}
						while (colors.Count <= (int)color["idx"])
						{
							colors.Add(null);
						}
						colors[(int)color["idx"]] = original ? data["artifact_colors"][(string)artifact["a"]][(int)color["idx"]] : data["prices"]["dye_colors"][(string)color["id"]];
					}
					Reequip(artifact);
				}
				return new JObject { ["items"] = Status["items"].DeepClone() };
			});
			Route("/items/list", request => new JObject { ["items"] = Status["items"].DeepClone() });
			Route("/items/sell", request =>
			{
				// The item's price (its master's lupi_sell), or a refusal before anything is taken.
				var price = data["prices"]["item_sell_lupi"][request["item_id"]] ?? throw new Refusal(1, "item " + request["item_id"] + " has no price");
				UseItem(request.Int("item_id"), request.Int("quantity"));
				Add("lupi", request.Int("quantity") * (int)price);
				return null;
			});
			Route("/items/expand", request => Expand("max_item_num", request["type"], "item"));
			Route("/items/exchange", request =>
			{
				var rule = Need(Section("item_exchanges"), "from", request.Int("item_id"), "exchange");
				int quantity = request.Int("quantity");
				UseItem((int)rule["from"], quantity * (int)rule["rate"]);
				Grant(new JObject { ["type"] = "item", ["id"] = rule["to"], ["quantity"] = quantity });
				var items = (JArray)Status["items"];
				return new JObject { ["from"] = Find(items, "i", (int)rule["from"]).DeepClone(), ["to"] = Find(items, "i", (int)rule["to"]).DeepClone(), ["items"] = items.DeepClone() };
			});
			Route("/job/change", request =>
			{
				int jobId = request.Int("job_id");
				var jobs = (JArray)Status["jobs"];
				if (Find(jobs, "ji", jobId) == null)
				{
					var job = (JObject)CurrentJob().DeepClone();
					job["ji"] = jobId;
					job["jl"] = 1;
					job["jx"] = 0;
					job["sp"] = 0;
					job["jr"] = 0;
					job["sl"] = new JArray();
					job["learned"] = new JArray();
					jobs.Add(job);
				}
				Status["job_id"] = jobId;
				Status["sub_job_id"] = request.Int("sub_job_id");
				return null;
			});
			Route("/job/setcommand", request =>
			{
				// The first array of ids goes in the job's command slots ("sl", 0 an empty slot).
				var slots = new JArray();
				foreach (var id in JArray.Parse(request["command"] ?? "[[]]")[0])
				{
					slots.Add(new JObject { ["id"] = id });
				}
				CurrentJob()["sl"] = slots;
				return null;
			});
			Route("/skill/list", request => SkillList());
			Route("/skill/learn", request =>
			{
				var job = Need((JArray)Status["jobs"], "ji", request.Int("job_id"), "job");
				var skill = Need(Section("skill_costs"), "id", request.Int("skill_id"), "skill");
				int points = (int)job["sp"];
				if (points < (int)skill["sp"])
				{
					throw new Refusal(2, "not enough skill points");
				}
				job["sp"] = points - (int)skill["sp"];
				var skills = (JArray)job["learned"];
				if (Find(skills, "id", (int)skill["id"]) == null)
				{
					skills.Add(new JObject { ["id"] = skill["id"] });
				}
				return new JObject { ["jobs"] = Status["jobs"].DeepClone(), ["skills"] = skills.DeepClone() };
			});
			Route("/skill/reset", request =>
			{
				var job = Need((JArray)Status["jobs"], "ji", request.Int("job_id"), "job");
				UseItem(request.Int("item_id"), 1);
				ResetSkills(job);
				return null;
			});
		}

		/// <summary>The job forgets its learned skills and gets their points back.</summary>
		void ResetSkills(JObject job)
		{
			int points = (int)job["sp"];
			var skills = (JArray)job["learned"];
			for (int i = skills.Count - 1; i >= 0; i--)
			{
				var cost = Find(Section("skill_costs"), "id", (int)skills[i]["id"]);
				if (cost != null)
				{
					points += (int)cost["sp"];
					skills.RemoveAt(i);
				}
			}
			job["sp"] = points;
		}

		JObject NeedArtifact(int id)
		{
			return Need(Section("artifacts"), "i", id, "artifact");
		}

		/// <summary>
		/// An EquipmentStatus from the slot-name to artifact-id map the client sends.
		/// </summary>
		JObject Equipment(string json)
		{
			var equipment = new JObject();
			if (string.IsNullOrEmpty(json))
			{
				return equipment;
			}
			foreach (var pair in JObject.Parse(json))
			{
				string key;
				if (!Slots.TryGetValue(pair.Key, out key))
				{
					throw new Refusal(1, "unknown slot " + pair.Key);
				}
				equipment[key] = NeedArtifact((int)pair.Value).DeepClone();
			}
			return equipment;
		}

		void Stealth(string json)
		{
			if (string.IsNullOrEmpty(json))
			{
				return;
			}
			foreach (var pair in JObject.Parse(json))
			{
				NeedArtifact(int.Parse(pair.Key))["st"] = (bool)pair.Value;
			}
		}

		/// <summary>
		/// Copies a changed artifact into every job slot that holds it.
		/// </summary>
		void Reequip(JObject artifact)
		{
			foreach (JObject job in (JArray)Status["jobs"])
			{
				foreach (var part in new[] { "eq", "dr" })
				{
					var equipment = job[part] as JObject;
					if (equipment == null)
					{
						continue;
					}
					foreach (var pair in new List<KeyValuePair<string, JToken>>(equipment))
					{
						if (pair.Value is JObject && (int?)pair.Value["i"] == (int)artifact["i"])
						{
							equipment[pair.Key] = artifact.DeepClone();
						}
					}
				}
			}
		}

		void RemoveArtifact(int id)
		{
			var artifact = NeedArtifact(id);
			foreach (JObject job in (JArray)Status["jobs"])
			{
				foreach (var part in new[] { "eq", "dr" })
				{
					foreach (var pair in (JObject)job[part] ?? new JObject())
					{
						if ((int?)pair.Value["i"] == id)
						{
							throw new Refusal(6, "artifact " + id + " is equipped");
						}
					}
				}
			}
			if ((bool)artifact["lk"])
			{
				throw new Refusal(6, "artifact " + id + " is locked");
			}
			artifact.Remove();
		}

		/// <summary>
		/// Turns the artifact into the master its evolution row names, with that master's colours, for the
		/// evolve lupi of each rarity above its own up to the new one's (Artifact.GetEvolveLupi); returns its id.
		/// </summary>
		int Evolve(JObject artifact)
		{
			var evolution = Need(Section("evolutions"), "from", (int)artifact["a"], "evolution");
			int lupi = 0;
			for (int rarity = Rarity(artifact["a"]) + 1; rarity <= Rarity(evolution["to"]); rarity++)
			{
				lupi += (int)data["prices"]["rarity_evolve_lupi"][rarity - 1];
			}
			Spend("lupi", lupi);
			artifact["a"] = evolution["to"];
			artifact["c"] = data["artifact_colors"][(string)evolution["to"]].DeepClone();
			artifact["l"] = 1;
			Reequip(artifact);
			return (int)artifact["i"];
		}

		int Rarity(JToken artifactMasterId)
		{
			return (int)data["artifact_rarities"][(string)artifactMasterId];
		}

		void UseItem(int itemId, int quantity)
		{
			var item = Find((JArray)Status["items"], "i", itemId);
			if (item == null || (int)item["q"] < quantity)
			{
				throw new Refusal(2, "not enough of item " + itemId);
			}
			item["q"] = (int)item["q"] - quantity;
			if (itemId == (int)data["revive_item"]) Status["revive_skill_cnt"] = item["q"];
		}

		/// <summary>
		/// Raises a holding limit by the step of the tier after the current one (ExpansionCost: the
		/// last of the kind whose count is at most the limit, then its next_id), paid with that
		/// tier's orbs or, with type "lupi" (ConsumeType), its lupi.
		/// </summary>
		JToken Expand(string field, string type, string kind)
		{
			var costs = Section("expansion_costs");
			JToken now = null;
			foreach (var cost in costs)
			{
				if ((string)cost["type"] == kind && (int)cost["count"] <= (int)Privacy[field])
				{
					now = cost;
				}
			}
			var next = Need(costs, "id", now == null ? 0 : (int)now["next_id"], "expansion");
			string pay = type == "lupi" ? "lupi" : "orb";
			Spend(pay, (int)next[pay]);
			Add(field, (int)next["step"]);
			return null;
		}

		static void SetSlot(JArray slots, int index, int value)
		{
			while (slots.Count <= index)
			{
				slots.Add(0);
			}
			slots[index] = value;
		}

		JObject SkillList()
		{
			var active = new JArray();
			foreach (var skill in (JArray)CurrentJob()["learned"])
			{
				active.Add(skill.DeepClone());
			}
			return new JObject { ["active_skills"] = active, ["passive_skills"] = Status["passive_skills"].DeepClone() };
		}
	}
}
