/*
 * Wraps the backend HTTP endpoints the battle server calls as callback-style methods, built on the
 * GET and POST helpers inherited from WebServiceQueue. Each method gets its URL from
 * DependencyResolver, may build a form dictionary of string keys and values, and passes two
 * lambdas to HttpGet or HttpPost. The success lambda deserializes the body with the shared
 * JsonSerializer into a private Response class and passes selected fields to succeed. The failure
 * lambda wraps the url and body in an HttpResponse and sends it through HandleError to failed.
 * Player-session calls pass sessionId and userAgent, and server-side calls pass null for both; the
 * class adds no fields, so calls keep no shared state here.
 */
using System;
using System.Collections.Generic;
 
namespace BattleServer.Logic
{
	/// <summary>
	/// Every public method follows the same contract: succeed receives the deserialized result, and
	/// failed receives an integer code and a message. Nothing here checks succeed for null, so a
	/// null succeed raises a NullReferenceException from inside the success callback once the
	/// response arrives.
	/// </summary>
	public class WebService : WebServiceQueue
	{
		/// <summary>
		/// Turns a failed HttpResponse into the (code, message) pair that callers receive. The
		/// checks run in a fixed order: missing meta gives code 0 with the url appended to the
		/// message, a maintenance flag gives code 0 with "maintenance", and any other case passes
		/// meta.errcode and meta.message straight through. Code 0 therefore covers both the unknown
		/// and maintenance cases, so callers must read the message to tell them apart. Every call
		/// site builds the HttpResponse from only the url and raw body, so whether meta is filled
		/// depends on HttpResponse itself.
		/// </summary>
		private static void HandleError(BattleServer.Shared.Logic.HttpResponse response, Action<int, string> callback)
		{
			// A null failure callback is a programming error, so it throws instead of dropping the
			// error, and the exception surfaces inside the HTTP failure path.
			if (callback == null)
			{
				throw new Exception("callback is null");
			}
			var meta = response.meta;
			if (meta == null)
			{
				// The url is concatenated onto the text, so a failure against the config endpoint
				// reads "Unknown Error:" followed by that endpoint's URL.
				callback(0, "Unknown Error:" + response.url);
				return;
			}
			if (meta.maintenance)
			{
				// This test comes before errcode is read, so while the maintenance flag is set the
				// server's own errcode and message are never reported.
				callback(0, "maintenance");
				return;
			}
			callback(meta.errcode, meta.message);
		}
		
		public void RequestConfig(Action<App.Model.Master.ClientConfig> succeed, Action<int, string> failed)
		{
			// Loads the client configuration and hands back only its config field.
			string url = DependencyResolver.GetConfigURL();
			// This call passes one more null than the other GET calls in this class, so C#
			// overload resolution picks a different HttpGet overload of the base class.
			HttpGet(url, null, null, null, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseConfig>(responseBody);
				succeed(response.config);
			}, responseBody =>
			{
				// Like every failure lambda in this class, it passes only the url and body; the
				// remaining HttpResponse arguments are null or zero.
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// Fetches the session's user and also returns the response's quest_id. When the JSON has
		/// no quest_id field, the default int 0 is passed.
		/// </summary>
		public void RequestUser(string sessionId, string userAgent, Action<App.Model.User, int> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetUserURL();
			HttpGet(url, sessionId, userAgent, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseUser>(responseBody);
				succeed(response.user, response.quest_id);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// Overload that looks up a specific user by cid, built into the URL, and returns only the
		/// user and not the quest id.
		/// </summary>
		public void RequestUser(string sessionId, string userAgent, int cid, Action<App.Model.User> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetUserURL(cid);
			HttpGet(url, sessionId, userAgent, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseUser>(responseBody);
				succeed(response.user);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		public void RequestUserList(int[] cids, Action<App.Model.User[]> succeed, Action<int, string> failed)
		{
			// The cid list goes into the URL through DependencyResolver, and no session is sent,
			// so this runs as a server-side lookup.
			string url = DependencyResolver.GetUserListURL(cids);
			HttpGet(url, null, null, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseUserList>(responseBody);
				succeed(response.users);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// Posts the amount of AP to restore as a decimal string under "ap"; for example ap 30 is
		/// sent as "30". The response body is ignored on success.
		/// </summary>
		public void RestoreAp(string sessionId, string userAgent, int ap, Action succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetRestoreApURL();
			var parameter = new Dictionary<string, string>
			{
				{"ap", ap.ToString()},
			};
			HttpPost(url, sessionId, userAgent, parameter, responseBody =>
			{
				succeed();
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// The master-data loaders from here on all send GET with no session or user agent and
		/// unwrap one or more arrays from the response. A field missing from the JSON reaches
		/// succeed as null.
		/// </summary>
		public void RequestMonsterMaster(Action<App.Model.Master.MonsterBase[]> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetMonsterMasterURL();
			HttpGet(url, null, null, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseMonsterMaster>(responseBody);
				succeed(response.monsters);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		public void RequestMonsterLevelMaster(Action<App.Model.Master.MonsterLevel[]> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetMonsterLevelMasterURL();
			HttpGet(url, null, null, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseMonsterLevelMaster>(responseBody);
				succeed(response.levels);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		public void RequestNpcMaster(Action<App.Model.Master.NpcBase[]> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetNpcMasterURL();
			HttpGet(url, null, null, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseNpcMaster>(responseBody);
				succeed(response.npcs);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		public void RequestNpcLevelMaster(Action<App.Model.Master.NpcLevel[]> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetNpcLevelMasterURL();
			HttpGet(url, null, null, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseNpcLevelMaster>(responseBody);
				succeed(response.levels);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		public void RequestSkillMaster(Action<App.Model.Master.Skill[]> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetSkillMasterURL();
			HttpGet(url, null, null, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseSkillMaster>(responseBody);
				succeed(response.skills);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// Two arrays come back from one request, so jobs and their level tables are always
		/// delivered together from the same response.
		/// </summary>
		public void RequestJobMaster(Action<App.Model.Master.Job[], App.Model.Master.JobLevel[]> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetJobMasterURL();
			HttpGet(url, null, null, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseJobMaster>(responseBody);
				succeed(response.jobs, response.job_levels);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// Returns three related arrays from a single response, in the order artifacts, series,
		/// anima, which matches the callback's type parameters.
		/// </summary>
		public void RequestArtifactMaster(Action<App.Model.Master.Artifact[], App.Model.Master.ArtifactSeries[], App.Model.Master.ArtifactAnima[]> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetArtifactMasterURL();
			HttpGet(url, null, null, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseArtifactMaster>(responseBody);
				succeed(response.artifacts, response.artifact_series, response.artifact_anima);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// Stage master rows; RequestMatchRoom and RequestHelperList refer to a stage by string id,
		/// while other methods use an int id.
		/// </summary>
		public void RequestStageMaster(Action<App.Model.Master.Stage[]> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetStageMasterURL();
			HttpGet(url, null, null, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseStageMaster>(responseBody);
				succeed(response.stages);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		public void RequestMissionMaster(Action<App.Model.Master.ExploreMissionMaster[]> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetMissionMasterURL();
			HttpGet(url, null, null, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseMissionMaster>(responseBody);
				succeed(response.explore);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		public void RequestAreaMaster(Action<App.Model.Master.Area[]> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetAreaMasterURL();
			HttpGet(url, null, null, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseAreaMaster>(responseBody);
				succeed(response.areas);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		public void RequestWeeklyAreaMaster(Action<App.Model.Master.WeeklyQuest[]> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetWeeklyAreaMasterURL();
			HttpGet(url, null, null, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseWeeklyAreaMaster>(responseBody);
				succeed(response.weekly_areas);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		public void RequestWorldMaster(Action<App.Model.Master.World[]> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetWorldMasterURL();
			HttpGet(url, null, null, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseWorldMaster>(responseBody);
				succeed(response.worlds);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// Items and item bundles come from one endpoint and are passed together, as in
		/// RequestJobMaster.
		/// </summary>
		public void RequestItemMaster(Action<App.Model.Master.Item[], App.Model.Master.ItemBundle[]> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetItemMasterURL();
			HttpGet(url, null, null, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseItemMaster>(responseBody);
				succeed(response.items, response.item_bundles);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		public void RequestRuneMaster(Action<App.Model.Master.Rune[]> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetRuneMasterURL();
			HttpGet(url, null, null, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseRuneMaster>(responseBody);
				succeed(response.runes);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// Posts with no form body (null parameter) under the player's session; success carries no
		/// data.
		/// </summary>
		public void RequestResetUser(string sessionId, string userAgent, Action succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetResetUserURL();
			HttpPost(url, sessionId, userAgent, null, responseBody =>
			{
				succeed();
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// Session-only POST with no parameters, the same shape as RequestResetUser.
		/// </summary>
		public void RequestChangeHealer(string sessionId, string userAgent, Action succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetChangeHealerURL();
			HttpPost(url, sessionId, userAgent, null, responseBody =>
			{
				succeed();
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// The enum's ToString sends its member name, not its number, unlike QuestMode in
		/// RequestMatchRoom, which is cast to int first. For example, a quantity of 5 is sent as
		/// "5".
		/// </summary>
		public void RequestAddBonus(string sessionId, string userAgent, App.Model.BonusContentType type, int id, int quantity, Action succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetAddBonusURL();
			var parameter = new Dictionary<string, string>
			{
				{"type", type.ToString()},
				{"id", id.ToString()},
				{"quantity", quantity.ToString()},
			};
			HttpPost(url, sessionId, userAgent, parameter, responseBody =>
			{
				succeed();
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// Unlike the other parameterless POSTs, which pass null, this one sends a form with a
		/// single "dummy" key whose value is an empty string.
		/// </summary>
		public void RequestAddAp(string sessionId, string userAgent, Action succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetAddAp();
			var parameter = new Dictionary<string, string>
			{
				{"dummy", string.Empty},
			};
			HttpPost(url, sessionId, userAgent, parameter, responseBody =>
			{
				succeed();
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		public void RequestMissionList(string sessionId, string userAgent, Action<App.Model.MissionList> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetMissionListURL();
			// The body deserializes directly into MissionList, with no wrapper class, and is
			// passed through unchanged.
			HttpGet(url, sessionId, userAgent, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<App.Model.MissionList>(responseBody);
				succeed(response);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// The mode is used twice: it picks the endpoint through GetMatchRoomURL(mode), and its
		/// integer value is sent under "mode", so QuestMode 2, for example, is sent as "2".
		/// </summary>
		public void RequestMatchRoom(string sessionId, string userAgent, string stageId, BattleServer.Shared.Model.QuestMode mode, Action<BattleServer.Shared.Model.MatchingInfo> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetMatchRoomURL(mode);
			var parameter = new Dictionary<string, string>
			{
				{"stage_id", stageId},
				{"mode", ((int)mode).ToString()},
			};
			// ResponseMatchRoom derives from MatchingInfo and adds nothing, so the deserialized
			// object is handed over as MatchingInfo with no copying.
			HttpPost(url, sessionId, userAgent, parameter, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseMatchRoom>(responseBody);
				succeed(response);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		public void RequestCancelMatch(string sessionId, string userAgent, Action succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetCancelMatchURL();
			HttpPost(url, sessionId, userAgent, null, responseBody =>
			{
				succeed();
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// Server-side rejoin for a player identified by cid and quest id, with no session. It
		/// returns the room id and the stage id from the response.
		/// </summary>
		public void RequestRejoin(int cid, int questId, Action<string, int> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetRejoinURL();
			var parameter = new Dictionary<string, string>
			{
				{"cid", cid.ToString()},
				{"quest_id", questId.ToString()},
			};
			HttpPost(url, null, null, parameter, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseJoinRoom>(responseBody);
				succeed(response.room_id, response.stage_id);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// Always sends "retired" and "cid". The bool goes through bool.ToString, so true is sent
		/// as "True" and false as "False", not in lower case.
		/// </summary>
		public void RequestLeaveRoom(int cid, int questId, string roomId, string jsonQuestResult, bool isRetire, Action succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetLeaveRoomURL();
			var parameter = new Dictionary<string, string>
			{
				{"retired", isRetire.ToString()},
				{"cid", cid.ToString()},
			};
			// A questId of 0 drops the key entirely. For example, cid 42 with quest 0 and no
			// result sends only "retired" and "cid".
			if (questId != 0)
			{
				parameter.Add("quest_id", questId.ToString());
			}
			// Both null and empty results are left out, so the server never gets an empty
			// "quest_result" value from this method.
			if (!string.IsNullOrEmpty(jsonQuestResult))
			{
				parameter.Add("quest_result", jsonQuestResult);
			}
			HttpPost(url, null, null, parameter, responseBody =>
			{
				succeed();
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// Leaves helperCids, gpsCids and the feature fields at their defaults, so Create leaves
		/// out helper_cids, gps_cids and feature_* from the form.
		/// </summary>
		public void RequestEnterQuest(BattleServer.Shared.Model.QuestMode mode, int stageId, string roomId, int mapId, int leaderCid, int[] onlineCids, Action<bool, BattleServer.Shared.Model.QuestInfo, string> succeed, Action<int, string> failed)
		{
			var parameter = new RequestParameterEnterQuest
			{
				roomId = roomId,
				mode = mode,
				stageId = stageId,
				mapId = mapId,
				leaderCid = leaderCid,
				onlineCids = onlineCids,
			};
			RequestEnterQuest(parameter, succeed, failed);
		}
		
		/// <summary>
		/// Same as the overload above, plus helperCids; a null or empty helper array is still left
		/// out by Create.
		/// </summary>
		public void RequestEnterQuest(BattleServer.Shared.Model.QuestMode mode, int stageId, string roomId, int mapId, int leaderCid, int[] onlineCids, int[] helperCids, Action<bool, BattleServer.Shared.Model.QuestInfo, string> succeed, Action<int, string> failed)
		{
			var parameter = new RequestParameterEnterQuest
			{
				roomId = roomId,
				mode = mode,
				stageId = stageId,
				mapId = mapId,
				leaderCid = leaderCid,
				onlineCids = onlineCids,
				helperCids = helperCids,
			};
			RequestEnterQuest(parameter, succeed, failed);
		}
		
		/// <summary>
		/// Common path for both overloads. Create turns the parameter object into form fields, and
		/// the response's completed flag, quest and message are passed to succeed in that order.
		/// </summary>
		public void RequestEnterQuest(RequestParameterEnterQuest parameter, Action<bool, BattleServer.Shared.Model.QuestInfo, string> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetEnterQuestURL();
			var form = parameter.Create();
			HttpPost(url, null, null, form, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseEnterQuest>(responseBody);
				succeed(response.completed, response.quest, response.message);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// Tutorial master data is the one master loader here that sends the player's session and
		/// user agent.
		/// </summary>
		public void RequestTutorialMaster(string sessionId, string userAgent, Action<App.Model.Master.Tutorial[]> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetTutorialMasterURL();
			HttpGet(url, sessionId, userAgent, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseTutorialMaster>(responseBody);
				succeed(response.tutorials);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// Reuses ResponseEnterQuest but ignores its completed and message. It always reports true
		/// with a null message, so callers cannot see a refusal through succeed.
		/// </summary>
		public void RequestEnterTutorialQuest(string sessionId, string userAgent, int progressId, Action<bool, BattleServer.Shared.Model.QuestInfo, string> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetEnterTutorialQuestURL();
			var parameter = new Dictionary<string, string>
			{
				{"progress_id", progressId.ToString()},
			};
			HttpPost(url, sessionId, userAgent, parameter, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseEnterQuest>(responseBody);
				succeed(true, response.quest, null);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// This POST passes an extra null before the lambdas, which selects a different HttpPost
		/// overload from the other POST calls in this class.
		/// </summary>
		public void RequestTutorialReward(string sessionId, string userAgent, int progressId, Action<BattleServer.Shared.Message.QuestReward> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetRewardTutorialQuestURL();
			var parameter = new Dictionary<string, string>
			{
				{"progress_id", progressId.ToString()},
			};
			HttpPost(url, sessionId, userAgent, parameter, null, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseQuestReward>(responseBody);
				succeed(response.rewards);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		public void RequestWorld(string sessionId, string userAgent, Action<App.Model.Quest.World[]> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetWorldURL();
			HttpGet(url, sessionId, userAgent, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseWorld>(responseBody);
				succeed(response.world);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// The stage id is built into the URL. Helpers come back as user statuses and NPCs as plain
		/// int ids, passed in that order.
		/// </summary>
		public void RequestHelperList(string sessionId, string userAgent, string stageId, Action<App.Model.Users.UserStatus[], int[]> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetHelperListURL(stageId);
			HttpGet(url, sessionId, userAgent, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseHelperList>(responseBody);
				succeed(response.helpers, response.npcs);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// Always sends cid, quest_id and quest_result, even when jsonQuestResult is null or empty,
		/// unlike RequestLeaveRoom. raid_result is added only when it is non-empty.
		/// </summary>
		public void RequestExitQuest(int cid, int questId, string jsonQuestResult, string raidResult, Action succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetExitQuestURL();
			var parameter = new Dictionary<string, string>
			{
				{"cid", cid.ToString()},
				{"quest_id", questId.ToString()},
				{"quest_result", jsonQuestResult},
			};
			if (!string.IsNullOrEmpty(raidResult))
			{
				parameter.Add("raid_result", raidResult);
			}
			HttpPost(url, null, null, parameter, responseBody =>
			{
				succeed();
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// The cleared flag and the reward data are taken from the same response. If the JSON lacks
		/// "cleared", the bool defaults to false.
		/// </summary>
		public void RequestQuestReward(string sessionId, string userAgent, int questId, Action<bool, BattleServer.Shared.Message.QuestReward> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetQuestRewardURL();
			var parameter = new Dictionary<string, string>
			{
				{"quest_id", questId.ToString()},
			};
			HttpPost(url, sessionId, userAgent, parameter, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseQuestReward>(responseBody);
				succeed(response.cleared, response.rewards);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// The quest id is converted to its decimal string before it is passed to the URL builder,
		/// so quest 1001 becomes "1001" in the URL.
		/// </summary>
		public void RequestQuestStatus(string sessionId, string userAgent, int questId, Action<bool> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetQuestStatusURL(questId.ToString());
			HttpGet(url, sessionId, userAgent, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseQuestStatus>(responseBody);
				succeed(response.cleared);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// The wave index goes under the key "wave_idx". Success reports only the server's boolean
		/// result field, and a false result still arrives through succeed, not failed.
		/// </summary>
		public void RequestContinueQuest(string sessionId, string userAgent, int questId, int waveIndex, int continueCount, Action<bool> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetQuestContinueURL();
			var parameter = new Dictionary<string, string>
			{
				{"quest_id", questId.ToString()},
				{"wave_idx", waveIndex.ToString()},
				{"continue_count", continueCount.ToString()},
			};
			HttpPost(url, sessionId, userAgent, parameter, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseContinue>(responseBody);
				succeed(response.result);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// Server-side query keyed by cid and quest id in the URL; a missing continue_count field
		/// defaults to 0.
		/// </summary>
		public void RequestContinueCount(int cid, int questId, Action<int> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetQuestContinueCountURL(cid, questId);
			HttpGet(url, null, null, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseContinueCount>(responseBody);
				succeed(response.continue_count);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// The cids are joined with commas and no spaces, for example {12, 5} becomes "12,5" and an
		/// empty array becomes "". A null array makes Array.ConvertAll throw ArgumentNullException
		/// before any request is sent.
		/// </summary>
		public void RequestChangeStage(string sessionId, string userAgent, int stageId, int[] cids, Action<bool, string> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetQuestChangeStageURL();
			var parameter = new Dictionary<string, string>
			{
				{"stage_id", stageId.ToString()},
				{"cids", string.Join(",", Array.ConvertAll(cids, a => a.ToString()))},
			};
			HttpPost(url, sessionId, userAgent, parameter, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseChangeStage>(responseBody);
				succeed(response.completed, response.message);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// The stage is sent under the key "id", not "stage_id" as in the other stage calls.
		/// </summary>
		public void UnlockStage(string sessionId, string userAgent, int stageId, Action succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetStageUnlockURL();
			var parameter = new Dictionary<string, string>
			{
				{"id", stageId.ToString()},
			};
			HttpPost(url, sessionId, userAgent, parameter, responseBody =>
			{
				succeed();
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		public void RequestLoginBonus(string sessionId, string userAgent, Action succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetLoginBonusURL();
			HttpPost(url, sessionId, userAgent, null, responseBody =>
			{
				succeed();
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// The channel id is posted under "request_id", while RequestMessage posts it under
		/// "channel_id".
		/// </summary>
		public void RequestSubscribe(string sessionId, string userAgent, string channelId, Action succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetSubscribeChannelURL();
			var parameter = new Dictionary<string, string>
			{
				{"request_id", channelId},
			};
			HttpPost(url, sessionId, userAgent, parameter, responseBody =>
			{
				succeed();
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// Both values are placed in the form as given; a null message is stored as a null
		/// dictionary value.
		/// </summary>
		public void RequestMessage(string sessionId, string userAgent, string channelId, string message, Action succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetSendMessageChannelURL();
			var parameter = new Dictionary<string, string>
			{
				{"channel_id", channelId},
				{"message", message},
			};
			HttpPost(url, sessionId, userAgent, parameter, responseBody =>
			{
				succeed();
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// The channel type is sent by enum member name through ToString, and the new channel is
		/// returned from the "channel" field.
		/// </summary>
		public void CreateChannel(string sessionId, string userAgent, string name, App.Model.Chat.ChannelType type, Action<App.Model.Chat.Channel> succeed, Action<int, string> failed)
		{
			string url = DependencyResolver.GetCreateChannelURL();
			var parameter = new Dictionary<string, string>
			{
				{"name", name},
				{"type", type.ToString()},
			};
			HttpPost(url, sessionId, userAgent, parameter, responseBody =>
			{
				var response = BattleServer.Shared.Util.JsonSerializer.Deserialize<ResponseChannel>(responseBody);
				succeed(response.channel);
			}, responseBody =>
			{
				HandleError(new BattleServer.Shared.Logic.HttpResponse(url, null, responseBody, null, 0f, 0, null), failed);
			});
		}
		
		/// <summary>
		/// The private Response classes below are deserialization targets; their public field names
		/// match the JSON keys, snake_case included.
		/// </summary>
		private class ResponseConfig
		{
			public App.Model.Master.ClientConfig config;
		}
		/// <summary>
		/// Holds user, quest_id and room_id; neither RequestUser overload reads room_id.
		/// </summary>
		private class ResponseUser
		{
			public App.Model.User user;
			public int quest_id;
			public string room_id;
		}
		
		private class ResponseUserList
		{
			public App.Model.User[] users;
		}
		
		private class ResponseMonsterMaster
		{
			public App.Model.Master.MonsterBase[] monsters;
		}
		
		private class ResponseMonsterLevelMaster
		{
			public App.Model.Master.MonsterLevel[] levels;
		}
		
		private class ResponseNpcMaster
		{
			public App.Model.Master.NpcBase[] npcs;
		}
		
		private class ResponseNpcLevelMaster
		{
			public App.Model.Master.NpcLevel[] levels;
		}
		
		private class ResponseSkillMaster
		{
			public App.Model.Master.Skill[] skills;
		}
		
		private class ResponseJobMaster
		{
			public App.Model.Master.Job[] jobs;
			public App.Model.Master.JobLevel[] job_levels;
		}
		
		private class ResponseArtifactMaster
		{
			public App.Model.Master.Artifact[] artifacts;
			public App.Model.Master.ArtifactSeries[] artifact_series;
			public App.Model.Master.ArtifactAnima[] artifact_anima;
		}
		
		private class ResponseStageMaster
		{
			public App.Model.Master.Stage[] stages;
		}
		
		private class ResponseMissionMaster
		{
			public App.Model.Master.ExploreMissionMaster[] explore;
		}
		
		private class ResponseAreaMaster
		{
			public App.Model.Master.Area[] areas;
		}
		
		private class ResponseWeeklyAreaMaster
		{
			public App.Model.Master.WeeklyQuest[] weekly_areas;
		}
		
		private class ResponseWorldMaster
		{
			public App.Model.Master.World[] worlds;
		}
		
		private class ResponseItemMaster
		{
			public App.Model.Master.Item[] items;
			public App.Model.Master.ItemBundle[] item_bundles;
		}
		
		private class ResponseRuneMaster
		{
			public App.Model.Master.Rune[] runes;
		}
		
		/// <summary>
		/// Adds no members, so it deserializes exactly the MatchingInfo shape, and RequestMatchRoom
		/// can pass it where MatchingInfo is expected.
		/// </summary>
		private class ResponseMatchRoom : BattleServer.Shared.Model.MatchingInfo
		{
			
		}
		
		private class ResponseJoinRoom
		{
			public string room_id;
			public int stage_id;
		}
		
		/// <summary>
		/// Public form builder for the enter-quest call, filled either by the RequestEnterQuest
		/// overloads or directly by callers that need gpsCids or the feature fields.
		/// </summary>
		public class RequestParameterEnterQuest
		{
			public BattleServer.Shared.Model.QuestMode mode;
			public int stageId;
			public string roomId;
			public int mapId;
			public int leaderCid;
			public int[] onlineCids;
			public int[] helperCids;
			public int[] gpsCids;
			public int featureId;
			public int featureAreaId;
			public int featureNodeId;
			
			/// <summary>
			/// Builds a new dictionary on each call. mode, stage_id, room_id and leader_cid are
			/// always present, and a null roomId is stored as a null value.
			/// </summary>
			public Dictionary<string, string> Create()
			{
				var parameter = new Dictionary<string, string>
				{
					{"mode", ((int)mode).ToString()},
					{"stage_id", stageId.ToString()},
					{"room_id", roomId},
					{"leader_cid", leaderCid.ToString()},
				};
				// Each id array is sent only when it has at least one element; for example
				// onlineCids {3, 7} becomes "online_cids" = "3,7", and a null or empty array
				// leaves the key out.
				if (onlineCids != null && onlineCids.Length > 0)
				{
					parameter.Add("online_cids", string.Join(",", Array.ConvertAll(onlineCids, a => a.ToString())));
				}
				if (helperCids != null && helperCids.Length > 0)
				{
					parameter.Add("helper_cids", string.Join(",", Array.ConvertAll(helperCids, a => a.ToString())));
				}
				if (gpsCids != null && gpsCids.Length > 0)
				{
					parameter.Add("gps_cids", string.Join(",", Array.ConvertAll(gpsCids, a => a.ToString())));
				}
				// The map id is sent only when it is positive, so 0 or a negative value leaves out
				// "map_id".
				if (mapId > 0)
				{
					parameter.Add("map_id", mapId.ToString());
				}
				// featureId controls all three keys, so featureAreaId and featureNodeId are sent
				// even when they are 0, as long as featureId is positive; when featureId is 0 none
				// of the three are sent.
				if (featureId > 0)
				{
					parameter.Add("feature_id", featureId.ToString());
					parameter.Add("feature_area_id", featureAreaId.ToString());
					parameter.Add("feature_node_id", featureNodeId.ToString());
				}
				return parameter;
			}
		}
		
		/// <summary>
		/// Inherits completed and message from ResponseChangeStage and adds quest, so enter-quest
		/// replies are read with the same fields as change-stage replies.
		/// </summary>
		private class ResponseEnterQuest : ResponseChangeStage
		{
			public BattleServer.Shared.Model.QuestInfo quest;
		}
		
		private class ResponseTutorialMaster
		{
			public App.Model.Master.Tutorial[] tutorials;
		}
		
		private class ResponseWorld
		{
			public App.Model.Quest.World[] world;
		}
		
		/// <summary>
		/// The JSON keys are "npcs" and "helpers"; RequestHelperList passes helpers first and npcs
		/// second.
		/// </summary>
		private class ResponseHelperList
		{
			public int[] npcs;
			public App.Model.Users.UserStatus[] helpers;
		}
		
		private class ResponseQuestReward
		{
			public bool cleared;
			public BattleServer.Shared.Message.QuestReward rewards;
		}
		
		private class ResponseQuestStatus
		{
			public bool cleared;
		}
		
		private class ResponseContinue
		{
			public bool result;
		}
		
		private class ResponseContinueCount
		{
			public int continue_count;
		}
		
		/// <summary>
		/// Base for ResponseEnterQuest. Deserializing replies for both RequestChangeStage and
		/// RequestEnterQuest depends on these two field names.
		/// </summary>
		private class ResponseChangeStage
		{
			public bool completed;
			public string message;
		}
		
		private class ResponseChannel
		{
			public App.Model.Chat.Channel channel;
		}
	}
}
