/*
 * Keeps the client's cached view of timed features and of the maze-style guild event; coroutines
 * call the server and store each unwrapped response in public fields. RequestFeatureList must run
 * first, because GetCurrentFeature and its properties scan featureList, and every /maze/ URL
 * embeds CurrentFeatureId, which is 0 while no event is in term. GetArea and GetStage build lazy
 * lookup dictionaries from guildEventWorld and guildEventArea. The world, area and open-gate
 * requests set those dictionaries to null so they rebuild from fresh data. FeedService loads and
 * marks feeds, and FootPrintService loads footprint profiles.
 */
using System.Collections.Generic;
using System.Linq;

namespace App.Service {
	public class FeatureService {
		#region API RESPONSE INNER CLASS
		public class ResponseFeatureInfo
		{
			public App.Model.Master.FeatureInfo feature_info;
		}

		public class ResponseGuildEventWorld
		{
			public App.Model.Feature.GuildEventWorld world;
		}
		
		public class ResponseGuildEventDamageLog
		{
			public App.Model.Feature.GuildEventDamageLog log;
		}
		
		/// <summary>
		/// entry holds the profiles; callers read them through guildEventEntryStatus.
		/// </summary>
		public class ResponseGuildEventEntryStatus
		{
			public App.Model.Friend.Profile[] entry;
		}
		
		/// <summary>
		/// Shared by the area and open-gate requests; only the area request copies reward.
		/// </summary>
		public class ResponseGuildEventArea
		{
			public App.Model.Feature.GuildEventArea area;
			public App.Model.Feature.GuildEventAreaReward reward;
			public bool first_clear;
		}
		#endregion

		public App.Model.Master.Feature[] featureList;
		public App.Model.Master.Boost[] boosts;
		public App.Model.Master.FeatureInfo featureInfo;
		public App.Model.Feature.GuildEventWorld guildEventWorld;
		public App.Model.Feature.GuildEventArea guildEventArea;
		public App.Model.Feature.GuildEventDamageLog guildEventDamageLog;
		public App.Model.Friend.Profile[] guildEventEntryStatus;
		public App.Model.Feature.GuildEventAreaReward guildEventAreaReward;
		/// <summary>
		/// Lazy cache for GetArea, keyed by areaId as a string; null means it is rebuilt on the
		/// next lookup.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, App.Model.Feature.GuildEventArea> guildEventAreas;
		/// <summary>
		/// Lazy cache for GetStage, keyed by nodeId as a string and built from
		/// guildEventArea.stages.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, App.Model.Feature.GuildEventStage> guildEventStages;
		/// <summary>
		/// useCache is passed through as Execute's second argument; features and boosts come from
		/// the same response.
		/// </summary>
		public System.Collections.IEnumerator RequestFeatureList(bool useCache = true) {
			var url = "/feature/list";
			var client = new HttpClient<App.Model.Master.FeatureList>(url);
			yield return client.Execute(null, useCache, true, null, true);
			var response = client.GetResult();
			this.featureList = response.features;
			this.boosts = response.boosts;
		}

		public System.Collections.IEnumerator RequestFeatureInfo(int feature_id, bool is_quest = false) {
			var url = "/feature/info";
			// is_quest goes out as 1 or 0; for example, feature 12 as a quest yields
			// /feature/info?feature_id=12&is_quest=1.
			url += "?feature_id=" + feature_id + "&is_quest=" + (is_quest ? 1 : 0);
			var client = new HttpClient<ResponseFeatureInfo>(url);
			yield return client.Execute(null, true, true);
			var response = client.GetResult();
			this.featureInfo = response.feature_info;
		}

		public System.Collections.IEnumerator RequestGuildEventWorld(int leader_cid) {
			// CurrentFeatureId is recomputed here from featureList, so the path carries 0 when no
			// event is in term.
			var url = "/maze/world/" + CurrentFeatureId + "?leader_cid=" + leader_cid;
			var client = new HttpClient<ResponseGuildEventWorld>(url);
			yield return client.Execute(null, true, true);
			var response = client.GetResult();
			this.guildEventWorld = response.world;
			// Drops the area lookup so that GetArea rebuilds it from the new world's areas.
			this.guildEventAreas = null;
		}
		
		public System.Collections.IEnumerator RequestGuildEventDamageLog(int leader_cid, int area_id) {
			var url = "/maze/damagelog/" + CurrentFeatureId + "?leader_cid=" + leader_cid + "&area_id=" + area_id;
			var client = new HttpClient<ResponseGuildEventDamageLog>(url);
			yield return client.Execute(null, true, true);
			var response = client.GetResult();
			this.guildEventDamageLog = response.log;
		}

		public System.Collections.IEnumerator RequestGuildEventEntryStatus(int leader_cid, int area_id) {
			var url = "/maze/entry/" + CurrentFeatureId + "?leader_cid=" + leader_cid + "&area_id=" + area_id;
			var client = new HttpClient<ResponseGuildEventEntryStatus>(url);
			yield return client.Execute(null, true, true);
			var response = client.GetResult();
			this.guildEventEntryStatus = response.entry;
		}

		public System.Collections.IEnumerator RequestGuildEventArea(int leader_cid, int areaId,
		                                                            int areaMasterId) {
			string url = "/maze/area/" + CurrentFeatureId;
			// The query names cross over: area_id carries areaMasterId and id carries areaId.
			url = url + "?leader_cid=" + leader_cid + "&area_id=" + areaMasterId.ToString() + "&id=" + areaId.ToString();

			var client = new HttpClient<ResponseGuildEventArea>(url);
			yield return client.Execute(null, true, true);
			var response = client.GetResult();
			this.guildEventArea = response.area;
			this.guildEventAreaReward = response.reward;
			// The stage lookup belongs to the previous area, so it is cleared for GetStage to
			// rebuild.
			this.guildEventStages = null;
		}

		public System.Collections.IEnumerator RequestGuildEventOpenGate(int leader_cid,
		                                                                App.Model.Feature.GuildEventArea area,
		                                                                App.Model.Feature.GuildEventStage stage) {
			string url = "/maze/opengate/" + CurrentFeatureId;
			var client = new HttpClient<ResponseGuildEventArea>(url);
			// Posts the area's id and the stage's nodeId; the response replaces guildEventArea,
			// while the stored reward is left as it was.
			var postData = new Dictionary<string, string> { { "id",        area.id.ToString() },
			                                                { "node_id",   stage.nodeId.ToString() },
			                                                { "leader_cid", leader_cid.ToString() } };
			yield return client.Execute(postData, true, true);
			var response = client.GetResult();
			this.guildEventArea = response.area;
			this.guildEventStages = null;
		}

		/// <summary>
		/// The teaser window runs from from to to, both ends inclusive, and uses server time rather
		/// than device time.
		/// </summary>
		public bool IsInTeaser(App.Model.Master.Feature feature) {
			return feature.from <= HttpClient.ServerTimeNow
				&& HttpClient.ServerTimeNow <= feature.to;
		}

		/// <summary>
		/// The term starts at sessionFrom but ends at to, so it shares its end with the teaser
		/// window and differs only in its start.
		/// </summary>
		public bool IsInTerm(App.Model.Master.Feature feature) {
			return feature.sessionFrom <= HttpClient.ServerTimeNow
				&& HttpClient.ServerTimeNow <= feature.to;
		}

		/// <summary>
		/// The session window runs from sessionFrom through sessionTo, both ends inclusive.
		/// </summary>
		public bool IsInSession(App.Model.Master.Feature feature) {
			return feature.sessionFrom <= HttpClient.ServerTimeNow
				&& HttpClient.ServerTimeNow <= feature.sessionTo;
		}
	
		public bool MazeEventIsInSession {
			get {
				// Each CurrentFeature access rescans featureList; the null check guards the two
				// reads after it.
				return CurrentFeature != null
					&& CurrentFeature.isMazeEvent
					&& IsInSession(CurrentFeature);
			}
		}

		public App.Model.Feature.GuildEventArea GetArea(int area_id) {
			// Built on the first lookup after invalidation. It needs guildEventWorld to be loaded,
			// and a repeated areaId would make Add throw.
			if(this.guildEventAreas == null) {
				var heap = new System.Collections.Generic.Dictionary<string, App.Model.Feature.GuildEventArea>();
				foreach(App.Model.Feature.GuildEventArea area in this.guildEventWorld.areas) {
					 heap.Add(area.areaId.ToString(), area);
				}
				this.guildEventAreas = heap;
			}
			// An unknown id returns null rather than throwing.
			if(!this.guildEventAreas.ContainsKey(area_id.ToString())) {
				return null;
			}
			return this.guildEventAreas[area_id.ToString()];
		}

		public App.Model.Feature.GuildEventStage GetStage(int node_id) {
			if(this.guildEventStages == null) {
				var heap = new System.Collections.Generic.Dictionary<string, App.Model.Feature.GuildEventStage>();
				foreach(App.Model.Feature.GuildEventStage stage in this.guildEventArea.stages) {
					// Duplicate nodeIds are skipped, so the first stage with a given node wins.
					if(heap.ContainsKey(stage.nodeId.ToString())) {
						continue;
					}
					heap.Add(stage.nodeId.ToString(), stage);
				}
				this.guildEventStages = heap;
			}
			// Unlike GetArea, an unknown node_id makes the indexer throw KeyNotFoundException.
			return this.guildEventStages[node_id.ToString()];
		}
		
		/// <summary>
		/// Among event features inside the teaser or term window, picks the one whose sessionTo
		/// comes soonest.
		/// </summary>
		public App.Model.Master.Feature GetCurrentFeature(bool isTeaser = false)
		{
			var leftTime = new System.TimeSpan();

			if (featureList == null)
			{
				return null;
			}

			App.Model.Master.Feature currentFeature = null;
			foreach (var feature in featureList)
			{
				if (feature.type != "event") continue;

				if (isTeaser && !IsInTeaser(feature)) continue;
				if (!isTeaser && !IsInTerm(feature)) continue;

				// Keeps the current pick only when the new feature ends strictly later, so on a
				// tie the later entry replaces it. For example, with A ending in 5h and then B in
				// 2h: A is taken first, 2h is not greater than 5h, so B wins.
				if (currentFeature != null && (feature.sessionTo - HttpClient.ServerTimeNow) > leftTime)
				{
					continue;
				}

				// The initial zero in leftTime is never compared, because the first match skips
				// the check while currentFeature is null.
				leftTime = feature.sessionTo - HttpClient.ServerTimeNow;
				currentFeature = feature;
			}

			return currentFeature;
		}

		public App.Model.Master.Feature[] GetCurrentFeatureList(bool isTeaser = false)
		{
			if (featureList == null)
			{
				return null;
			}

			// Keeps featureList order and returns an empty array, not null, when nothing matches.
			return System.Array.FindAll(
				featureList,
				feature=>
					(feature.type == "event") &&
				        (
						(isTeaser && IsInTeaser(feature)) || 
						(!isTeaser && IsInTerm(feature))
					)
				);
		}
		
		//現在協力コラボイベントかどうか
		public bool IsInCollabo ()
		{
			
			// Uses the term window (isTeaser false) and stops at the first feature whose sub_type
			// is collaboration.
			App.Model.Master.Feature[] features = GetCurrentFeatureList ();
			
			if (null != features) 
			{
				foreach( var feature in features)
				{
					if(feature.type != "event")continue;
					
					if(feature.sub_type == "collaboration")
					{
						return true;
					}
				}
			}
			return false;
		}
		
		//現在のコラボイベント情報取得
		public App.Model.Master.Feature GetCurrentCollaboration ()
		{
			// Returns the first collaboration in featureList order, or null when none is in term.
			App.Model.Master.Feature[] features = GetCurrentFeatureList ();
			
			if (null == features)
			{
				return null;
			}
			
			foreach (var feature in features) 
			{
				if(feature.type != "event")continue;
				
				if(feature.sub_type == "collaboration")
				{
					return feature;
				}
			}
			
			return null;
		}
		
		public App.Model.Master.Feature CurrentFeature{
			get {
				return GetCurrentFeature(false);
			}
		}
		public int CurrentFeatureId{
			get {
				// 0 stands for no current event, and it is what the maze URLs receive in that
				// case.
				return CurrentFeature == null ? 0 : CurrentFeature.id;
			}
		}
		public string CurrentFeatureIcon{
			get {
				// The icon follows the teaser window, so it can appear before the term starts; it
				// is an empty string when there is no match.
				var f = GetCurrentFeature(true);
				return f == null ? string.Empty : f.EventIcon;
			}
		}
	}

	public class FeedService : ServiceBase {
		/// <summary>
		/// Notices and News are replaced together by RequestFeeds and are null until that coroutine
		/// completes.
		/// </summary>
		public App.Model.Information.Feed[] Notices { get; private set; }
		public App.Model.Information.Feed[] News { get; private set; }

		#region API RESPONSE INNER CLASS
		public class ResponseList
		{
			public App.Model.Information.Feed[] notices;
			public App.Model.Information.Feed[] news;
		}
		#endregion


		public System.Collections.IEnumerator RequestFeeds() {
			var url = "/feed/list";
			var client = new HttpClient<ResponseList>(url);
			yield return client.Execute(null, true, true);
			var result = client.GetResult();
			this.Notices = result.notices;
			this.News = result.news;
		}

		/// <summary>
		/// This overload marks specific feed ids; the overload below marks by a type string, and
		/// both post to the same path.
		/// </summary>
		public System.Collections.IEnumerator RequestRead(int[] ids) {
			var url = "/feed/read";
			var postData = HttpClient.CreateListedPostData<int>("ids", ids);
			var client = new VoidHttpClient(url);
			yield return client.Execute(postData, true, true);
		}

		public System.Collections.IEnumerator RequestRead(string type) {
			var url = "/feed/read";
			var postData = new Dictionary<string, string> { { "type", type } };
			var client = new VoidHttpClient(url);
			yield return client.Execute(postData, true, true);
		}
	}

	public class FootPrintService : ServiceBase {

		#region API RESPONSE INNER CLASS
		public class ResponseFootPrintAllList {
			public App.Model.Friend.Profile[] help;
			public App.Model.Friend.Profile[] helped;
			public App.Model.Friend.Profile[] multi;
			public int lupi;
			public int exp;
			
			/// <summary>
			/// Joins help, helped and multi, in that order, into a new array on every read; Concat
			/// throws if any of them is null.
			/// </summary>
			public App.Model.Friend.Profile[] all {
				get {
					return help.Concat(helped).Concat(multi).ToArray ();
				}
			}
		}
		#endregion

		/// <summary>
		/// Holds the whole response, replaced on each RequestFootPrintAllList call.
		/// </summary>
		public ResponseFootPrintAllList responseFootPrintAllList;

		[UrlPath("/footprint/alllist")]
		public System.Collections.IEnumerator RequestFootPrintAllList(bool useCache = true) {
			var url = "/footprint/alllist";
			var client = new HttpClient<ResponseFootPrintAllList>(url);
			yield return client.Execute(null, useCache, true, null, true);
			this.responseFootPrintAllList = client.GetResult();
		}
	}
}
