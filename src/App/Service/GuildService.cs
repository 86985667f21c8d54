/*
 * Wraps the guild endpoints of the game server as Unity coroutines. Each method builds a path,
 * with a query string for lookups by id, and optional post fields. It then yields the client's
 * Execute until the response has been handled, parses the result with GetResult, and stores it in
 * a public field here or in Global.UserService.OwnGuild or OtherGuild. Callers must run a
 * coroutine to its end before reading those fields, and when two coroutines write one field, the
 * one that finishes last wins. Several calls that change membership or leadership also refresh the
 * guild push tags after OwnGuild is replaced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using App.Controller.Guild;
using App.Model;
using App.Model.Friend;

namespace App.Service
{
	public class GuildService : ServiceBase
	{
		/// <summary>
		/// Holds the last result of RequestCreateCondition and stays null until that coroutine has
		/// finished once.
		/// </summary>
		public ResponseGuildCreateCondition responseGuildCreateCondition;
		/// <summary>
		/// Written only by RequestOwnMemberList, which can bypass the cache when passed false.
		/// </summary>
		public ResponseOwnGuildMemberList responseOwnGuildMemberList;
		/// <summary>
		/// Shared by RequestGuildSearch, RequestNameSearch and RequestRecommend, so it holds the
		/// list from whichever of the three finished last.
		/// </summary>
		public ResponseGuildSearch[] responseGuildSearchList;
		/// <summary>
		/// Members of the guild last asked for by RequestMemberList; the guild id is not kept
		/// beside it.
		/// </summary>
		public ResponseGuildMember[] responseGuildMemberList;
		public ResponseGuild responseOtherGuild;
		
		/// <summary>
		/// Overwritten by both RequestGuildMission and RequestGuildMissionReward, so after claiming
		/// a reward it holds the list returned with the claim.
		/// </summary>
		public GuildMission[] responseGuildMission;
		/// <summary>
		/// Sorted newest first by RequestGuildAchievementList before the coroutine ends.
		/// </summary>
		public GuildAchievement[] achievements;
		
		/// <summary>
		/// Execute is called with useCache set to false. Cached results are keyed by path alone and
		/// post data plays no part, so a cached /guild/search result would be returned whatever
		/// filters are passed.
		/// </summary>
		public IEnumerator RequestGuildSearch(GuildInformation info)
		{
			string url;
			url = "/guild/search";
			
			// Every filter goes out as a string. The two arrays are joined with commas, so two
			// entries a and b become "a,b", and a null array makes string.Join throw before any
			// request is made.
			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("min_member_num", info.min_member_num);
			postData.Add("max_member_num", info.max_member_num);
			postData.Add("min_level", info.min_level);
			postData.Add("max_level", info.max_level);
			postData.Add("active_day", info.active_day);
			postData.Add("active_time", info.active_time);
			postData.Add("characteristic", string.Join(",", info.characterristic));
			postData.Add("members", string.Join(",", info.members));

			HttpClient<ResponseGuildSearchList> client = new HttpClient<ResponseGuildSearchList>(url);
			yield return client.Execute(postData, false);
			// GetResult still stores the parsed list in the shared cache under the bare path, the
			// same as for cached calls.
			ResponseGuildSearchList result = client.GetResult();
			
			responseGuildSearchList = result.list;
		}
		
		public IEnumerator RequestNameSearch(string name)
		{
			string url;
			url = "/guild/keywordsearch";
			
			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("keyword", name);

			HttpClient<ResponseGuildSearchList> client = new HttpClient<ResponseGuildSearchList>(url);
			// The keyword lives only in the post data, so the cache is bypassed here for the same
			// reason as the filter search.
			yield return client.Execute(postData, false);
			ResponseGuildSearchList result = client.GetResult();
			
			responseGuildSearchList = result.list;
		}

		public IEnumerator RequestRecommend()
		{
			string url;
			url = "/guild/recommend";

			HttpClient<ResponseGuildSearchList> client = new HttpClient<ResponseGuildSearchList>(url);
			// This keeps the default useCache true, so an unexpired cached list for
			// "/guild/recommend" is returned without contacting the server.
			yield return client.Execute();
			ResponseGuildSearchList result = client.GetResult();

			responseGuildSearchList = result.list;
		}
		
		public IEnumerator RequestCreate()
		{
			string url;
			url = "/guild/create";

			// VoidHttpClient never reports a cache hit, so the request is always sent and no
			// result is parsed or stored.
			VoidHttpClient client = new VoidHttpClient(url);
			yield return client.Execute();
		}
		
		public IEnumerator RequestCreateCondition()
		{
			string url;
			url = "/guild/createcondition";
			
			HttpClient<ResponseGuildCreateCondition> client = new HttpClient<ResponseGuildCreateCondition>(url);
			// Default caching applies: an unexpired entry for "/guild/createcondition" is used
			// instead of a new request.
			yield return client.Execute();
			responseGuildCreateCondition = client.GetResult();
		}
		
		public IEnumerator RequestMemberList(int guild_id)
		{
			string url;
			url = "/guild/member";
			// The id is part of the path and so of the cache key: "/guild/member?guild_id=5" and
			// "/guild/member?guild_id=6" are separate entries.
			url += "?guild_id=" + guild_id;
			
			HttpClient<ResponseGuildMemberList> client = new HttpClient<ResponseGuildMemberList>(url);
			yield return client.Execute();
			ResponseGuildMemberList result = client.GetResult();
			
			responseGuildMemberList = result.list;
		}
		
		public IEnumerator RequestGetGuild()
		{
			string url;
			url = "/guild/get";
			
			HttpClient<ResponseGuild> client = new HttpClient<ResponseGuild>(url);
			yield return client.Execute();
			
			// The response's guild object replaces OwnGuild wholesale; nothing of the previous
			// value is merged.
			Global.UserService.OwnGuild = client.GetResult().guild;
			Global.UserService.SetGuildPushTags();
		}
		
		public IEnumerator RequestGuildProfile(int cid)
		{
			string url;
			url = "/guild/profile";
			url += "?cid=" + cid;
			
			HttpClient<ResponseGuild> client = new HttpClient<ResponseGuild>(url);
			yield return client.Execute();
			
			// Writes the same OtherGuild field as RequestOtherGuild, so the two overwrite each
			// other.
			Global.UserService.OtherGuild = client.GetResult().guild;
		}
		
		/// <summary>
		/// JsonFx fills these response fields by their own names, so renaming one stops it being
		/// filled unless a JsonName attribute keeps the wire name, as friendStatus below does.
		/// </summary>
		public class ResponseGuildSearch
		{
			public Model.Guild guild;
		}
		
		/// <summary>
		/// Matches the response's top-level "list" key; only the array inside is kept on the
		/// service.
		/// </summary>
		private class ResponseGuildSearchList
		{
			public ResponseGuildSearch[] list;
		}
		
		public class ResponseGuildMember
		{
			public Profile user;
			
			/// <summary>
			/// Reads the snake_case key "friend_status" into this field.
			/// </summary>
			[JsonFx.JsonName(Name = "friend_status")]
			public FriendStatusType friendStatus;
		}
		
		public class ResponseOwnGuildMember
		{
			public Profile user;
		}
		
		public class ResponseOwnGuildMemberList
		{
			public Profile[] members;
			public Profile[] requesting;
			public Profile[] pending;
		}
		
		public class ResponseGuildCreateCondition
		{
			public string status;
			public int lupi;
			public string description;
		}

		private class ResponseGuildMemberList
		{
			public ResponseGuildMember[] list;
		}
		
		/// <summary>
		/// Passing false forces a fresh request, while the default true serves an unexpired cached
		/// result for "/guild/ownmember". Null post data is the same as the parameterless Execute.
		/// </summary>
		public IEnumerator RequestOwnMemberList(bool useCache = true)
		{
			string url;
			url = "/guild/ownmember";
			
			HttpClient<ResponseOwnGuildMemberList> client = new HttpClient<ResponseOwnGuildMemberList>(url);
			yield return client.Execute(null, useCache);
			responseOwnGuildMemberList = client.GetResult();
		}
		
		public IEnumerator RequestOtherGuild(int guild_id)
		{
			string url;
			url = "/guild/other";
			url += "?guild_id=" + guild_id;
			
			HttpClient<ResponseGuild> client = new HttpClient<ResponseGuild>(url);
			yield return client.Execute();
			ResponseGuild response = client.GetResult();
			
			Global.UserService.OtherGuild = response.guild;
		}
		
		/// <summary>
		/// active_day, active_time, join_condition and recommend must be non-null because ToString
		/// is called on them. member and characteristic are posted comma-joined under "member_type"
		/// and "characteristic".
		/// </summary>
		public IEnumerator RequestInitializeGuild(string name, string description, string slogan, string active_day, string active_time, string[] member, string[] characteristic, string join_condition, string recommend)
		{
			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("name", name);
			postData.Add("description", description);
			postData.Add("slogan", slogan);
			postData.Add("active_day", active_day.ToString());
			postData.Add("active_time", active_time.ToString());
			postData.Add("member_type", string.Join(",", member));
			postData.Add("characteristic", string.Join(",", characteristic));
			postData.Add("join_condition", join_condition.ToString());
			postData.Add("recommend", recommend.ToString());
			
			string url;
			url = "/guild/initialize";
			
			HttpClient<ResponseGuild> client = new HttpClient<ResponseGuild>(url);
			// Execute(postData) keeps useCache at its default true, so an unexpired cache entry
			// for "/guild/initialize" would be returned instead of sending this data.
			yield return client.Execute(postData);
			
			Global.UserService.OwnGuild = client.GetResult().guild;
			Global.UserService.SetGuildPushTags();
		}
		
		/// <summary>
		/// Takes the same fields as RequestInitializeGuild minus the name, which has its own
		/// RequestChangeGuildName. Unlike initialization, it does not refresh push tags.
		/// </summary>
		public IEnumerator RequestSettingGuild(string description, string slogan, string active_day, string active_time, string[] member, string[] characteristic, string join_condition, string recommend)
		{
			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("description", description);
			postData.Add("slogan", slogan);
			postData.Add("active_day", active_day.ToString());
			postData.Add("active_time", active_time.ToString());
			postData.Add("member_type", string.Join(",", member));
			postData.Add("characteristic", string.Join(",", characteristic));
			postData.Add("join_condition", join_condition.ToString());
			postData.Add("recommend", recommend.ToString());
			
			string url;
			url = "/guild/setting";
			
			HttpClient<ResponseGuild> client = new HttpClient<ResponseGuild>(url);
			yield return client.Execute(postData);
			
			Global.UserService.OwnGuild = client.GetResult().guild;
		}
		
		public IEnumerator RequestChangeGuildName(string name)
		{
			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("name", name);

			string url;
			url = "/guild/changename";
			
			HttpClient<ResponseGuild> client = new HttpClient<ResponseGuild>(url);
			yield return client.Execute(postData);
			
			Global.UserService.OwnGuild = client.GetResult().guild;
		}
		
		public IEnumerator RequestJoin(int guild_id)
		{
			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("guild_id", guild_id.ToString());
			
			string url;
			url = "/guild/join";
			
			HttpClient<ResponseGuild> client = new HttpClient<ResponseGuild>(url);
			yield return client.Execute(postData);

			// The server's guild becomes OwnGuild as soon as joining succeeds, whereas
			// RequestJoinRequest only sends and stores nothing.
			Global.UserService.OwnGuild = client.GetResult().guild;
			Global.UserService.SetGuildPushTags();
		}
		
		public IEnumerator RequestJoinRequest(int guild_id, string message)
		{
			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("guild_id", guild_id.ToString());
			postData.Add("message", message);
			
			string url;
			url = "/guild/joinrequest";
			
			VoidHttpClient client = new VoidHttpClient(url);
			yield return client.Execute(postData);
		}
		
		public IEnumerator RequestInvite(int cid, string message)
		{
			string url;
			url = "/guild/inviterequest";
			
			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("cid", cid.ToString());
			postData.Add("message", message);
			
			VoidHttpClient client = new VoidHttpClient(url);
			yield return client.Execute(postData);
		}
		
		public IEnumerator RequestInviteCancel(int cid)
		{
			string url;
			url = "/guild/invitecancel";
			
			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("cid", cid.ToString());
			
			VoidHttpClient client = new VoidHttpClient(url);
			yield return client.Execute(postData);
		}
		
		/// <summary>
		/// guild_id arrives as a string and is posted unchanged, whereas RequestJoin and
		/// RequestJoinRequestCancel format an int.
		/// </summary>
		public IEnumerator RequestInviteAccept(string guild_id)
		{
			string url;
			url = "/guild/inviteaccept";
			
			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("guild_id", guild_id);
			
			HttpClient<ResponseGuild> client = new HttpClient<ResponseGuild>(url);
			yield return client.Execute(postData);
			
			Global.UserService.OwnGuild = client.GetResult().guild;
			Global.UserService.SetGuildPushTags();
		}
		
		public IEnumerator RequestInviteReject(string guild_id)
		{
			string url;
			url = "/guild/invitereject";
			
			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("guild_id", guild_id);
			
			VoidHttpClient client = new VoidHttpClient(url);
			yield return client.Execute(postData);
		}
		
		public IEnumerator RequestJoinRequestAccept(int cid)
		{
			string url;
			url = "/guild/requestaccept";
			
			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("cid", cid.ToString());
			
			HttpClient<ResponseGuild> client = new HttpClient<ResponseGuild>(url);
			yield return client.Execute(postData);
			
			// Accepting a request refreshes OwnGuild but, unlike joining or accepting an invite,
			// leaves the push tags as they were.
			Global.UserService.OwnGuild = client.GetResult().guild;
		}
		
		public IEnumerator RequestJoinRequestReject(int cid)
		{
			string url;
			url = "/guild/requestreject";
			
			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("cid", cid.ToString());

			VoidHttpClient client = new VoidHttpClient(url);
			yield return client.Execute(postData);
		}
		
		public IEnumerator RequestJoinRequestCancel(int guild_id)
		{
			string url;
			url = "/guild/requestcancel";
			
			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("guild_id", guild_id.ToString());
			
			VoidHttpClient client = new VoidHttpClient(url);
			yield return client.Execute(postData);
		}
		
		public IEnumerator RequestQuitGuild()
		{
			string url;
			url = "/guild/quit";
			
			HttpClient<ResponseGuild> client = new HttpClient<ResponseGuild>(url);
			yield return client.Execute();
			
			// Quitting and dismissing both take OwnGuild from the response's guild field and then
			// refresh push tags; what that field holds afterwards comes from the server.
			Global.UserService.OwnGuild = client.GetResult().guild;
			Global.UserService.SetGuildPushTags();
		}
		
		public IEnumerator RequestDismissGuild()
		{
			string url;
			url = "/guild/dismiss";
			
			HttpClient<ResponseGuild> client = new HttpClient<ResponseGuild>(url);
			yield return client.Execute();
			
			Global.UserService.OwnGuild = client.GetResult().guild;
			Global.UserService.SetGuildPushTags();
		}
		
		public IEnumerator RequestTransferGuild(int cid)
		{
			string url;
			url = "/guild/transfer";
			
			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("cid", cid.ToString());

			HttpClient<ResponseGuild> client = new HttpClient<ResponseGuild>(url);
			yield return client.Execute(postData);
			
			Global.UserService.OwnGuild = client.GetResult().guild;
			Global.UserService.SetGuildPushTags();
		}
		
		public IEnumerator RequestChangeSubLeader(int cid, int changeType)
		{
			string url;
			url = "/guild/subleader";
			
			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("cid", cid.ToString());
			// changeType is posted as its decimal string under "type", so 1 becomes "1".
			postData.Add("type", changeType.ToString());
			
			HttpClient<ResponseGuild> client = new HttpClient<ResponseGuild>(url);
			yield return client.Execute(postData);
			
			Global.UserService.OwnGuild = client.GetResult().guild;
			Global.UserService.SetGuildPushTags();
		}
		
		public IEnumerator RequestFireGuildMember(int cid)
		{
			string url;
			url = "/guild/fire";
			
			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("cid", cid.ToString());
			
			HttpClient<ResponseGuild> client = new HttpClient<ResponseGuild>(url);
			yield return client.Execute(postData);
			
			// Firing updates OwnGuild without a push tag refresh.
			Global.UserService.OwnGuild = client.GetResult().guild;
		}

		public IEnumerator RequestGuildMission()
		{
			string url;
			url = "/guild/mission";
			
			HttpClient<ResponseGuildMission> client = new HttpClient<ResponseGuildMission>(url);
			yield return client.Execute();
			
			// Only the mission array is kept here; the wrapper object stays in the shared cache
			// under "/guild/mission".
			this.responseGuildMission = client.GetResult().mission;
		}
		
		public IEnumerator RequestGuildMissionReward(int mission_id)
		{
			string url;
			url = "/guild/missionreward";
			
			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("mission_id", mission_id.ToString());
			
			HttpClient<ResponseGuildMission> client = new HttpClient<ResponseGuildMission>(url);
			yield return client.Execute(postData);
			
			// The reward response is parsed as the same mission wrapper, so claiming refreshes
			// responseGuildMission without a separate RequestGuildMission.
			this.responseGuildMission = client.GetResult().mission;
		}
		
		public IEnumerator RequestGuildAchievementList(int guild_id)
		{
			string url;
			// guild_id is in the path, so each guild's achievements are cached apart.
			url = "/guild/achievement?guild_id=" + guild_id;
			
			HttpClient<ResponseGuildAchievementList> client = new HttpClient<ResponseGuildAchievementList>(url);
			yield return client.Execute();
			
			this.achievements = client.GetResult().achievements;
			// Array.Sort works in place on the array the cached response object holds, so the
			// cached copy ends up sorted too. A null achievements array makes Array.Sort throw.
			Array.Sort(this.achievements,
				(GuildAchievement a, GuildAchievement b) =>
				{
					// Comparing b to a gives descending order: an entry with a later datetime
					// sorts before an earlier one.
					return b.datetime.CompareTo(a.datetime);
				}
			);
		}
	}
}
