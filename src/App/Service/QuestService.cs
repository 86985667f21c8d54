/*
 * Sends the quest flow's requests and keeps each answer in public fields for the caller to read
 * once the coroutine ends. This covers worlds, the labyrinth, stage info, helpers, rewards, the
 * continue result, matching info, the stage change result and the story exit. Each request
 * overwrites only its own fields, so a field holds the latest answer of its request, or its
 * default before the first one. Weekly areas are not kept here; they replace the WeeklyQuestCacher
 * master cache. Invitations, leaving, cancelling, closing and retiring use VoidHttpClient and keep
 * nothing.
 */
using App.Model.Quest;
using App.Model.Users;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Message;
using BattleServer.Shared.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace App.Service
{
	/// <summary>
	/// クエストSVC
	/// </summary>
	public class QuestService : ServiceBase
	{
		/// <summary>
		/// Set only by RequestAllWorlds.
		/// </summary>
		public World[] worlds;
		public Labyrinth labyrinth;
		public LabyrinthStage labyrinthStage;
		public Info stageInfo;
		public int[] npcs;
		/// <summary>
		/// Set together with npcs by RequestHelperlist, from the same answer.
		/// </summary>
		public HelperModel[] helpers;
		public App.Model.Master.Area[] event_areas;
		/// <summary>
		/// Set together with feature by RequestReward.
		/// </summary>
		public QuestReward rewards;
		public FeatureQuestResult feature;
		/// <summary>
		/// Set by MatchRoom, whichever of quickmatch or match was used.
		/// </summary>
		public MatchingInfo matchingInfo;
		/// <summary>
		/// Set by both GPSMatchRoom and GPSMatchReopen; the call that finishes last wins.
		/// </summary>
		public GPSMatchingInfo gpsMatchingInfo;
		public ResponseExitScenario responseExitScenario;
		/// <summary>
		/// The result of the last RequestContinue.
		/// </summary>
		public bool resultContinue;
		/// <summary>
		/// Set together with message by ChangeStage.
		/// </summary>
		public bool completed;
		public string message;

		#region API RESPONSE INNER CLASS
		public class ResponseWorld
		{
			public World[] world;
		}

		public class ResponseLabyrinth
		{
			public Labyrinth labyrinth;
		}

		public class ResponseLabyrinthStage
		{
			public LabyrinthStage labyrinth_stage;
		}

		public class ResponseStageInfo
		{
			public Info info;
		}

		public class ResponseHelperList
		{
			public int[] npcs;
			public HelperModel[] helpers;
		}

		public class ResponseWeeklyArea
		{
			public App.Model.Master.WeeklyQuest[] weekly_areas;
		}

		public class ResponseEventArea
		{
			public App.Model.Master.Area[] event_areas;
		}

		public class ResponseQuestReward
		{
			public bool cleared;
			public QuestReward rewards;
			public FeatureQuestResult feature;
		}

		public class ResponseContinue
		{
			public bool result;
		}

		public class ResponseChangeStage
		{
			public bool completed;
			public string message;
		}

		public class ResponseExitScenario
		{
			public int exp;
			public int lupi;
			public App.Model.QuestRewardItem[] stage_treasure;
		}
		#endregion

		public IEnumerator RequestAllWorlds()
		{
			var client = new HttpClient<ResponseWorld>("/quest/world");
			yield return client.Execute();
			worlds = client.GetResult().world;
		}

		public IEnumerator RequestLabyrinth()
		{
			var client = new HttpClient<ResponseLabyrinth>("/quest/labyrinth");
			yield return client.Execute();
			labyrinth = client.GetResult().labyrinth;
		}

		public IEnumerator RequestLabyrinthStage(int stageId)
		{
			// The stage id travels in the query string. Like most reads here, it passes no cache
			// flag to Execute.
			var client = new HttpClient<ResponseLabyrinthStage>("/quest/labyrinthstage?stage_id=" + stageId);
			yield return client.Execute();
			labyrinthStage = client.GetResult().labyrinth_stage;
		}

		public IEnumerator RequestStageInfo(int stageId)
		{
			var client = new HttpClient<ResponseStageInfo>("/quest/stageinfo?stage_id=" + stageId);
			yield return client.Execute();
			stageInfo = client.GetResult().info;
		}

		public IEnumerator RequestHelperlist(int stageId, int featureId)
		{
			// Both ids go in the query string, for example stage_id=10&feature_id=0.
			var client = new HttpClient<ResponseHelperList>("/quest/helpers?stage_id=" + stageId + "&feature_id=" + featureId);
			yield return client.Execute();
			var response = client.GetResult();
			npcs = response.npcs;
			helpers = response.helpers;
		}

		/// <summary>
		/// The weekly areas open today come from the server and replace the weekly master cache.
		/// </summary>
		public IEnumerator RequestWeeklyArea()
		{
			var client = new HttpClient<ResponseWeeklyArea>("/quest/weeklyarea");
			yield return client.Execute();
			// The areas are keyed by id before Reset. Two areas with the same id make ToDictionary
			// throw, and in that case Reset is never reached and the old cache stays.
			MasterCacher<WeeklyQuestCacher, App.Model.Master.WeeklyQuest>.Instance().Reset(client.GetResult().weekly_areas.ToDictionary(w => w.id));
		}

		public IEnumerator RequestEventArea()
		{
			var client = new HttpClient<ResponseEventArea>("/quest/eventarea");
			yield return client.Execute();
			event_areas = client.GetResult().event_areas;
		}

		public IEnumerator RequestReward(int questId)
		{
			var postData = new Dictionary<string, string>();
			postData.Add("quest_id", questId.ToString());
			var client = new HttpClient<ResponseQuestReward>("/quest/reward");
			yield return client.Execute(postData);
			var response = client.GetResult();
			rewards = response.rewards;
			feature = response.feature;
		}

		public IEnumerator RequestContinue(int questId, int waveIndex, int continueCount)
		{
			var postData = new Dictionary<string, string>();
			postData.Add("quest_id", questId.ToString());
			// The wave index is posted under the name wave_idx.
			postData.Add("wave_idx", waveIndex.ToString());
			postData.Add("continue_count", continueCount.ToString());
			var client = new HttpClient<ResponseContinue>("/quest/continue");
			yield return client.Execute(postData);
			resultContinue = client.GetResult().result;
		}

		/// <summary>
		/// Leaves the room of an unfinished quest as retired.
		/// </summary>
		public IEnumerator RequestLeaveRoom(int questId)
		{
			var postData = new Dictionary<string, string>();
			// bool.TrueString posts the text "True".
			postData.Add("retired", bool.TrueString);
			// Reads the own user's cid, so UserService must have its OwnUser loaded before this
			// runs.
			postData.Add("cid", Global.UserService.OwnUser.cid.ToString());
			postData.Add("quest_id", questId.ToString());
			var client = new VoidHttpClient("/battle/quest/leaveroom");
			yield return client.Execute(postData);
		}

		public IEnumerator InviteRoom(int[] cids, string roomId)
		{
			var postData = new Dictionary<string, string>();
			// For example, {5, 7} posts "5,7".
			postData.Add("cids", string.Join(",", Array.ConvertAll(cids, a => a.ToString())));
			postData.Add("room_id", roomId);
			var client = new VoidHttpClient("/quest/invite");
			yield return client.Execute(postData);
		}

		public IEnumerator InviteGroup(string channelId)
		{
			var postData = new Dictionary<string, string>();
			postData.Add("channel_id", channelId);
			var client = new VoidHttpClient("/quest/invitegroup");
			yield return client.Execute(postData);
		}

		/// <summary>
		/// Opened quests match through quickmatch, the others through match; the mode is posted as
		/// its number.
		/// </summary>
		public IEnumerator MatchRoom(int stageId, QuestMode mode)
		{
			var postData = new Dictionary<string, string>();
			postData.Add("stage_id", stageId.ToString());
			// The mode goes as the enum's integer value, so reordering QuestMode changes what the
			// server receives.
			postData.Add("mode", ((int)mode).ToString());
			var client = new HttpClient<MatchingInfo>(mode == QuestMode.opened ? "/quest/quickmatch" : "/quest/match");
			yield return client.Execute(postData);
			matchingInfo = client.GetResult();
		}

		public IEnumerator GPSMatchRoom(float longitude, float latitude)
		{
			var postData = new Dictionary<string, string>();
			// The invariant culture keeps a dot as the decimal separator, so 35.5 is not sent as
			// "35,5" on a device set to a comma locale.
			postData.Add("longitude", longitude.ToString(CultureInfo.InvariantCulture));
			postData.Add("latitude", latitude.ToString(CultureInfo.InvariantCulture));
			var client = new HttpClient<GPSMatchingInfo>("/quest/gpsmatch");
			yield return client.Execute(postData);
			gpsMatchingInfo = client.GetResult();
		}

		public IEnumerator GPSMatchReopen(string roomId, float longitude, float latitude, int[] cids)
		{
			var postData = new Dictionary<string, string>();
			postData.Add("room_id", roomId);
			postData.Add("longitude", longitude.ToString(CultureInfo.InvariantCulture));
			postData.Add("latitude", latitude.ToString(CultureInfo.InvariantCulture));
			// The cids are joined the same way as in InviteRoom.
			postData.Add("cids", string.Join(",", Array.ConvertAll(cids, a => a.ToString())));
			var client = new HttpClient<GPSMatchingInfo>("/quest/gpsreopen");
			yield return client.Execute(postData);
			gpsMatchingInfo = client.GetResult();
		}

		public IEnumerator CancelMatch(int stageId)
		{
			var postData = new Dictionary<string, string>();
			postData.Add("stage_id", stageId.ToString());
			var client = new VoidHttpClient("/quest/cancel");
			yield return client.Execute(postData);
		}

		public IEnumerator CloseMatch(string roomId)
		{
			var postData = new Dictionary<string, string>();
			postData.Add("room_id", roomId);
			var client = new VoidHttpClient("/quest/close");
			yield return client.Execute(postData);
		}

		public IEnumerator RetireMatch()
		{
			var postData = new Dictionary<string, string>();
			// A single placeholder field gives the post a non-empty form body, since the request
			// itself carries no data.
			postData.Add("dummy", "data");
			var client = new VoidHttpClient("/quest/retire");
			yield return client.Execute(postData);
		}

		/// <summary>
		/// The cids go as one comma-separated value; completed and message tell whether the server
		/// took the change.
		/// </summary>
		public IEnumerator ChangeStage(int stageId, int[] cids)
		{
			var postData = new Dictionary<string, string>();
			postData.Add("stage_id", stageId.ToString());
			postData.Add("cids", string.Join(",", Array.ConvertAll(cids, a => a.ToString())));
			var client = new HttpClient<ResponseChangeStage>("/quest/changestage");
			yield return client.Execute(postData);
			var response = client.GetResult();
			completed = response.completed;
			message = response.message;
		}

		/// <summary>
		/// A story stage's end: the stage's exp, lupi and first-clear treasure.
		/// </summary>
		public IEnumerator ExitScenario(int stageId)
		{
			var postData = new Dictionary<string, string>();
			postData.Add("stage_id", stageId.ToString());
			var client = new HttpClient<ResponseExitScenario>("/quest/exitscenario");
			yield return client.Execute(postData);
			// Exp, lupi and treasure are kept together as one answer object.
			responseExitScenario = client.GetResult();
		}
	}
}
