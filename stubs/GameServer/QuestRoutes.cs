// Stands in for the game's server: worlds, matching (callers paired), entering and leaving a quest, and its reward.
// A quest is built from the stored stage's waves and the players asked for; its result, sent on
// exit, decides the reward that /quest/reward applies to the stored player.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>
		/// An entered quest: its stage, the cids in it, and what exit or leaveroom reported.
		/// </summary>
		class Quest
		{
			public int Id;
			public int StageId;
			public string RoomId;
			public int[] Cids;
			public JObject Result;
			public bool Ended;
			public int ContinueCount;
			/// <summary>The players yet to take their reward: a quest of several ends once each has.</summary>
			public List<int> Unrewarded;
		}

		readonly Dictionary<int, Quest> quests = new Dictionary<int, Quest>();
		/// <summary>Random matching: who waits (by cid) for which stage and mode, since when; the answers kept for those paired.</summary>
		readonly Dictionary<int, Tuple<string, DateTime>> waitingMatches = new Dictionary<int, Tuple<string, DateTime>>();
		readonly Dictionary<int, JObject> matched = new Dictionary<int, JObject>();

		void AddQuestRoutes()
		{
			Route("/quest/world", request => new JObject { ["world"] = data["worlds"].DeepClone() });
			Route("/quest/helperlist", request =>
			{
				var helpers = new JArray();
				foreach (JObject other in Section("others"))
				{
					helpers.Add(other["status"].DeepClone());
				}
				return new JObject { ["npcs"] = data["npcs"].DeepClone(), ["helpers"] = helpers };
			});
			// Random matching pairs its callers as a matching server does: a caller waits (matching) until another asks for the
			// same stage and mode; both are then handed one new room for the two. Alone for matching_seconds, its matching has failed.
			Func<Request, JToken> match = request =>
			{
				Need(Section("stages"), "stage_id", request.Int("stage_id"), "stage");
				int cid = (int)Status["cid"];
				string key = request["stage_id"] + "/" + request["mode"];
				JObject answer;
				if (matched.TryGetValue(cid, out answer) && matched.Remove(cid)) return answer;
				answer = new JObject { ["completed"] = "matching", ["stage_id"] = request.Int("stage_id"), ["mode"] = request["mode"], ["room_count"] = 2 };
				int partner = waitingMatches.FirstOrDefault(w => w.Key != cid && w.Value.Item1 == key).Key;
				if (partner != 0)
				{
					waitingMatches.Remove(partner);
					waitingMatches.Remove(cid);
					answer["completed"] = "done";
					answer["room_id"] = Guid.NewGuid().ToString();
					matched[partner] = (JObject)answer.DeepClone();
				}
				else if (!waitingMatches.ContainsKey(cid) || waitingMatches[cid].Item1 != key) waitingMatches[cid] = Tuple.Create(key, DateTime.Now);
				else if (DateTime.Now - waitingMatches[cid].Item2 > TimeSpan.FromSeconds((int)data["matching_seconds"]))
				{
					waitingMatches.Remove(cid);
					answer["completed"] = "failed";
				}
				return answer;
			};
			Route("/quest/match", match);
			Route("/quest/quickmatch", match);
			Route("/quest/cancel", request =>
			{
				waitingMatches.Remove((int)Status["cid"]);
				return null;
			});
			Route("/quest/changestage", request =>
			{
				bool known = Find(Section("stages"), "stage_id", request.Int("stage_id")) != null;
				return new JObject { ["completed"] = known, ["message"] = known ? null : "unknown stage" };
			});
			Route("/battle/quest/enter", request => Enter(request.Int("stage_id"), request["room_id"], request.Int("leader_cid"), request.Ints("online_cids"), request.Ints("helper_cids")));
			Route("/battle/quest/exit", request =>
			{
				var quest = NeedQuest(request.Int("quest_id"));
				quest.Result = JObject.Parse(request["quest_result"] ?? "{}");
				UseItems(quest.Result);
				return null;
			});
			Route("/battle/quest/leaveroom", request =>
			{
				Quest quest;
				if (quests.TryGetValue(request.Int("quest_id"), out quest))
				{
					if (!string.IsNullOrEmpty(request["quest_result"]))
					{
						quest.Result = JObject.Parse(request["quest_result"]);
						UseItems(quest.Result);
					}
					quest.Ended = quest.Ended || request["retired"] == "True";
				}
				data["room_id"] = null;
				return null;
			});
			Route("/battle/quest/rejoin", request =>
			{
				var quest = NeedQuest(request.Int("quest_id"));
				return new JObject { ["room_id"] = quest.RoomId, ["stage_id"] = quest.StageId };
			});
			Route("/battle/quest/continuecount", request => new JObject { ["continue_count"] = NeedQuest(request.Int("quest_id")).ContinueCount });
			Route("/quest/continue", request =>
			{
				var quest = NeedQuest(request.Int("quest_id"));
				Spend("orb", (int)data["continue_orb"]);
				quest.ContinueCount++;
				Privacy["quest_continue_num"] = (int)Privacy["quest_continue_num"] + 1;
				return new JObject { ["result"] = true };
			});
			Route("/quest/status", request => new JObject { ["cleared"] = Cleared(NeedQuest(request.Int("quest_id"))) });
			Route("/quest/reward", request => Reward(NeedQuest(request.Int("quest_id"))));
			Route("/battle/user/list", request =>
			{
				var users = new JArray();
				var cids = request.Ints("cids");
				foreach (var user in AllUsers())
				{
					if (Array.IndexOf(cids, (int)user["status"]["cid"]) >= 0)
					{
						users.Add(user.DeepClone());
					}
				}
				return new JObject { ["users"] = users };
			});
			Route("/tutorial/enter", request =>
			{
				var tutorial = Need(Section("tutorials"), "progress_id", request.Int("progress_id"), "tutorial");
				return Enter((int)tutorial["stage_id"], Guid.NewGuid().ToString(), (int)Status["cid"], new int[0], new int[0]);
			});
			Route("/tutorial/reward", request =>
			{
				var rewards = NoReward();
				foreach (var id in request.Ints("progress_id"))
				{
					var tutorial = Need(Section("tutorials"), "progress_id", id, "tutorial");
					foreach (JObject item in (JArray)tutorial["rewards"])
					{
						Grant((JObject)item["content"]);
						((JArray)rewards["first_clear_reward"]).Add(item.DeepClone());
					}
					Privacy["tutorial"] = Math.Max((int)Privacy["tutorial"], id);
				}
				// The tutorial battle has no exit of its own: its reward ends the quest it entered.
				quests.Remove((int)data["quest_id"]);
				data["quest_id"] = 0;
				data["room_id"] = null;
				return new JObject { ["rewards"] = rewards };
			});
		}

		Quest NeedQuest(int id)
		{
			Quest quest;
			if (!quests.TryGetValue(id, out quest))
			{
				throw new Refusal(3, "quest " + id + " not found");
			}
			return quest;
		}

		JObject FindStage(int stageId, out JObject area)
		{
			foreach (JObject world in Section("worlds"))
			{
				foreach (JObject grade in (JArray)world["area_groups"])
				{
					foreach (JObject candidate in (JArray)grade["areas"])
					{
						var stage = Find((JArray)candidate["stages"], "stage_id", stageId);
						if (stage != null)
						{
							area = candidate;
							return stage;
						}
					}
				}
			}
			area = null;
			return null;
		}

		JObject FindArea(int areaId)
		{
			foreach (JObject world in Section("worlds"))
			{
				foreach (JObject grade in (JArray)world["area_groups"])
				{
					var area = Find((JArray)grade["areas"], "area_id", areaId);
					if (area != null)
					{
						return area;
					}
				}
			}
			throw new Refusal(1, "area " + areaId + " not found");
		}

		/// <summary>
		/// Builds the quest of a stage for the leader and the players asked for, spends the stage's
		/// AP and marks the stage challenged.
		/// </summary>
		JObject Enter(int stageId, string roomId, int leaderCid, int[] onlineCids, int[] helperCids)
		{
			var stage = Need(Section("stages"), "stage_id", stageId, "stage");
			if (leaderCid != (int)Status["cid"])
			{
				throw new Refusal(1, "leader " + leaderCid + " is not the player");
			}
			JObject area;
			var worldStage = FindStage(stageId, out area) ?? MazeStage(stageId);
			if (worldStage == null)
			{
				return new JObject { ["completed"] = false, ["message"] = "stage " + stageId + " is not open" };
			}
			SpendAp((int)stage["ap"]);
			var cids = new List<int> { leaderCid };
			cids.AddRange(onlineCids);
			cids.AddRange(helperCids);
			var users = new JArray();
			foreach (var cid in cids.ToArray())
			{
				if (users.Count > 0 && cid == leaderCid)
				{
					cids.Remove(cid);
					continue;
				}
				users.Add(BattleUser(cid == leaderCid ? Player : Need(Section("others"), "cid", cid, "user", "status")));
			}
			var quest = new Quest { Id = NextId("quest"), StageId = stageId, RoomId = roomId, Cids = cids.ToArray(), Unrewarded = onlineCids.Union(new[] { leaderCid }).ToList() };
			quests[quest.Id] = quest;
			bool cleared = (string)worldStage["status"] == "cleared";
			worldStage["is_challenged"] = 1;
			if ((string)worldStage["status"] == "newly")
			{
				worldStage["status"] = "challenged";
			}
			data["quest_id"] = quest.Id;
			data["room_id"] = roomId;
			Privacy["last_access_stage_id"] = stageId;
			Privacy["quest_challenge_num"] = (int)Privacy["quest_challenge_num"] + 1;
			var info = new JObject
			{
				["stage_id"] = stageId, ["quest_id"] = quest.Id, ["waves"] = stage["waves"].DeepClone(), ["users"] = users,
				["ghost_cids"] = new JArray(helperCids), ["npcs"] = new JArray(), ["cleared"] = cleared, ["raid_info"] = null,
			};
			return new JObject { ["completed"] = true, ["message"] = null, ["quest"] = info };
		}

		/// <summary>
		/// The AP held now, counted as User.GetCurrentAp counts it: below the maximum, a point comes
		/// back every orb_price.recover_ap_seconds since last_ap_date, up to the maximum.
		/// </summary>
		int CurrentAp()
		{
			int ap = (int)Privacy["ap"], max = (int)Privacy["ap_max"];
			if (ap >= max)
			{
				return ap;
			}
			var since = DateTime.Now - DateTime.Parse((string)Privacy["last_ap_date"]);
			return Math.Min(max, ap + (int)since.TotalSeconds / (int)data["orb_price"]["recover_ap_seconds"]);
		}

		/// <summary>
		/// Spends AP from what is held now; its recovery counts from this moment.
		/// </summary>
		void SpendAp(int amount)
		{
			int ap = CurrentAp();
			if (ap < amount)
			{
				throw new Refusal(2, "not enough ap");
			}
			Privacy["ap"] = ap - amount;
			Privacy["last_ap_date"] = Now();
		}

		/// <summary>
		/// BattleUserStatus: the user's status with the highest and the summed job levels.
		/// </summary>
		static JObject BattleUser(JObject user)
		{
			var status = (JObject)user["status"].DeepClone();
			int max = 0, sum = 0;
			foreach (var job in (JArray)status["jobs"])
			{
				max = Math.Max(max, (int)job["jl"]);
				sum += (int)job["jl"];
			}
			status["job_max_level"] = max;
			status["job_sum_level"] = sum;
			status["install_ts"] = (int)DateTimeOffset.Parse((string)user["privacy"]["ins_date"] ?? "2000-01-01T00:00:00").ToUnixTimeSeconds();
			return status;
		}

		/// <summary>
		/// The player's part of a quest result (QuestResultForAll is keyed by cid).
		/// </summary>
		JObject OwnResult(Quest quest)
		{
			return quest.Result == null ? null : (JObject)quest.Result[((int)Status["cid"]).ToString()];
		}

		bool Cleared(Quest quest)
		{
			var result = OwnResult(quest);
			return result != null && (bool)result["cleared"];
		}

		/// <summary>
		/// Items used in battle (item_results: item id to count, in the player's part of /battle/quest/exit's result, keyed by
		/// cid, or in the leaving player's own result of /battle/quest/leaveroom) leave the player's items.
		/// </summary>
		void UseItems(JObject result)
		{
			var own = result[((int)Status["cid"]).ToString()] as JObject ?? result;
			if (own == null || !(own["item_results"] is JObject))
			{
				return;
			}
			foreach (var pair in (JObject)own["item_results"])
			{
				var item = Find((JArray)Status["items"], "i", int.Parse(pair.Key));
				if (item != null)
				{
					item["q"] = Math.Max(0, (int)item["q"] - (int)pair.Value);
					// The player's revive count (revive_skill_cnt) is the revive items held.
					if (pair.Key == (string)data["revive_item"]) Status["revive_skill_cnt"] = item["q"];
				}
			}
		}

		static JObject NoReward()
		{
			return new JObject
			{
				["job_id"] = 0, ["battle_exp"] = 0, ["battle_lupi"] = 0, ["stage_exp"] = 0, ["stage_lupi"] = 0, ["leader_exp"] = 0, ["leader_lupi"] = 0,
				["premium_exp"] = 0, ["premium_lupi"] = 0, ["beginner_exp"] = 0, ["battle_reward"] = new JArray(), ["first_clear_reward"] = new JArray(),
				["explore_mission_reward"] = new JArray(), ["ep_reward"] = 0, ["chest_id"] = 0, ["treasure_id"] = 0, ["keys"] = new JArray(),
			};
		}

		/// <summary>
		/// The reward of a finished quest: exp and lupi of the monsters the player defeated (wave
		/// index to monster numbers) and their bonus items, the stage's exp and lupi, its first
		/// clear reward and chest. All of it is given to the player, and the quest is over.
		/// </summary>
		JObject Reward(Quest quest)
		{
			var rewards = NoReward();
			var stage = Need(Section("stages"), "stage_id", quest.StageId, "stage");
			bool cleared = Cleared(quest);
			rewards["job_id"] = Status["job_id"];
			if (cleared)
			{
				var waves = (JArray)stage["waves"];
				var own = OwnResult(quest);
				foreach (var pair in (JObject)own["wave_results"] ?? new JObject())
				{
					var monsters = (JArray)waves[int.Parse(pair.Key)]["monsters"];
					foreach (var number in (JArray)pair.Value)
					{
						var monster = Find(monsters, "number", (int)number);
						var level = Find(Section("monster_levels"), "monster_level_id", (int)monster["monster_level_id"]);
						rewards["battle_exp"] = (int)rewards["battle_exp"] + (int)level["exp"];
						rewards["battle_lupi"] = (int)rewards["battle_lupi"] + (int)level["lupi"];
						if (monster["bonus"] is JObject)
						{
							((JArray)rewards["battle_reward"]).Add(monster["bonus"].DeepClone());
						}
					}
				}
				rewards["stage_exp"] = stage["exp"];
				rewards["stage_lupi"] = stage["lupi"];
				JObject area;
				var worldStage = FindStage(quest.StageId, out area) ?? MazeStage(quest.StageId);
				if ((string)worldStage["status"] != "cleared")
				{
					rewards["first_clear_reward"] = stage["first_clear_reward"].DeepClone();
				}
				ClearStage(worldStage, area, stage);
				if ((int)stage["chest_id"] > 0)
				{
					rewards["chest_id"] = stage["chest_id"];
					rewards["treasure_id"] = AddChest((int)stage["chest_id"]);
				}
				GiveExp((int)rewards["battle_exp"] + (int)rewards["stage_exp"]);
				Privacy["lupi"] = (int)Privacy["lupi"] + (int)rewards["battle_lupi"] + (int)rewards["stage_lupi"];
				foreach (var list in new[] { "battle_reward", "first_clear_reward" })
				{
					foreach (JObject item in (JArray)rewards[list])
					{
						Grant((JObject)item["content"]);
					}
				}
				Privacy["quest_clear_num"] = (int)Privacy["quest_clear_num"] + 1;
			}
			quest.Unrewarded.Remove((int)Status["cid"]);
			if (quest.Unrewarded.Count == 0) quests.Remove(quest.Id);
			data["quest_id"] = 0;
			data["room_id"] = null;
			return new JObject { ["cleared"] = cleared, ["rewards"] = rewards };
		}

		/// <summary>
		/// Marks the stage cleared, opens the stages it unlocks, and clears its area once every
		/// stage there is cleared.
		/// </summary>
		void ClearStage(JObject worldStage, JObject area, JObject stage)
		{
			worldStage["status"] = area == null ? "clear" : "cleared";
			if (area == null)
			{
				// A maze stage: its area's state is the event's own.
				return;
			}
			foreach (var next in (JArray)stage["unlocks"] ?? new JArray())
			{
				JObject nextArea;
				var open = FindStage((int)next, out nextArea);
				if (open == null)
				{
					var target = Need(Section("stages"), "stage_id", (int)next, "stage");
					nextArea = FindArea((int)target["area_id"]);
					((JArray)nextArea["stages"]).Add(new JObject { ["stage_id"] = next, ["is_challenged"] = 0, ["status"] = "newly" });
				}
			}
			foreach (var other in (JArray)area["stages"])
			{
				if ((string)other["status"] != "cleared")
				{
					return;
				}
			}
			area["status"] = "cleared";
		}

		/// <summary>
		/// Adds exp to the job (the current one unless named); its level is the highest of the job's levels whose exp
		/// it has reached, and each level gained adds that level's skill points.
		/// </summary>
		void GiveExp(int exp, JObject job = null)
		{
			job = job ?? CurrentJob();
			int total = (int)job["jx"] + exp;
			job["jx"] = total;
			foreach (JObject level in Section("job_levels"))
			{
				if ((int)level["ji"] == (int)job["ji"] && (int)level["jl"] > (int)job["jl"] && (int)level["exp"] <= total)
				{
					job["jl"] = level["jl"];
					job["sp"] = (int)job["sp"] + (int)level["sp"];
				}
			}
		}
	}
}
