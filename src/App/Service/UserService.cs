/*
 * Holds the current player's user, guild, quest, room and orb balance data fetched from the /user
 * endpoints, and sends parts of that data as tags through GrowthbeatManager. The request
 * coroutines fill protected fields that read-only properties expose, so values are valid only
 * after the matching coroutine finishes. RequestOwnUser must have run before the tag setters have
 * any effect, because every setter does nothing while OwnUser is null. ResetUser chains the reset
 * call with uncached reloads of the user, the artifacts and the skills.
 */
using App.Model;
using BattleServer.Shared.UnityWrap;
using System.Collections;
using System.Collections.Generic;
using UserApp = App.Model.User;
using System.Linq;
using App.Util;

namespace App.Service
{
	public class UserService
	{
		/// <summary>
		/// ギルドに対するユーザーの立場
		/// </summary>
		public enum GuildPosition
		{
			/// <summary>
			/// Ordered from no guild up to leader. SetGuildPushTags sends the member name, not its
			/// number.
			/// </summary>
			None,
			Member,
			SubLeader,
			Leader
		}

		protected UserApp[] userList;
		protected Model.Friend.Profile[] userProfileList;
		protected UserApp ownUser;
		protected Guild ownGuild;
		protected Guild otherGuild;
		protected UserApp otherUser;
		public Dictionary<int, int> SelectedGrade = new Dictionary<int, int>();

		public UserApp[] UserList { get { return userList; } }
		public Model.Friend.Profile[] UserProfileList { get { return userProfileList; } }
		public UserApp OwnUser { get { return ownUser; } }
		public Guild OwnGuild { get { return ownGuild; } set { this.ownGuild = value; } }
		public Guild OtherGuild { get { return otherGuild; } set { this.otherGuild = value; } }
		public int questId { get; protected set; }
		public string roomId { get; protected set; }

		public UserApp OtherUser { get { return otherUser; } }

		public int PaidOrbs { get; protected set; }	// ゲーム内通貨
		public int FreeOrbs { get; protected set; }

		private JobModel job;
		public JobModel JobParam { get { return job; } }
		private List<JobModel> learnedJobs;
		public List<JobModel> LearnedJobs { get { return learnedJobs; } }
		private object gauge_data;
		public object GaugeData { get { return gauge_data; } }

		public IEnumerator RequestOwnUser(bool useCache = true)
		{
			// Records the slot count from before the reload so that a rise can be detected
			// afterwards. The value stays 0 when no user has been loaded yet.
			int slot_num = 0;
			if(OwnUser != null)
			{
				slot_num = OwnUser.privacyData.slot_num;
			}
			var url = "/user/get";
			var datas = new Dictionary<string, string>();
			// Reports Unity's genuine-build check results with the request as 1 or 0 flags.
			datas.Add("genuine_check", "1");
			datas.Add("genuine", UnityEngine.Application.genuine ? "1" : "0");
			datas.Add("genuine_check_available", UnityEngine.Application.genuineCheckAvailable ? "1" : "0");
			var client = new HttpClient<ResponseUser>(url);
			yield return client.Execute(datas, useCache);
			ResponseUser response = client.GetResult();
			// If any required part is missing, the coroutine stops early and leaves every stored
			// field unchanged, so the previous user, quest, room and guild stay in place.
			if (response.user == null)
			{
				DebugWrap.LogError("[Api Error] RequestOwnUser : user is null");
				yield break;
			}
			if (response.user.status == null)
			{
				DebugWrap.LogError("[Api Error] RequestOwnUser : user.status is null");
				yield break;
			}
			if (response.guild == null)
			{
				DebugWrap.LogError("[Api Error] RequestOwnUser : guild.status is null");
				yield break;
			}
			ownUser = response.user;
			questId = response.quest_id;
			roomId = response.room_id;
			ownGuild = response.guild;
			// Example: a previous slot_num of 3 and a new value of 4 sets addCommandSlot. On a
			// first load (slot_num 0), or when the count does not change, the flag is left
			// untouched.
			if (slot_num != 0 && slot_num < OwnUser.privacyData.slot_num)
			{
				OwnUser.privacyData.addCommandSlot = true;
			}
		}

		public IEnumerator RequestOtherUser(int cid = 0)
		{
			var url = "/user/list";
			// A cid of 0 leaves out the query entirely. In either case only the first user in the
			// reply is kept.
			if (cid != 0)
				url += "?cids=" + cid;
			var client = new HttpClient<ResponseUserList>(url);
			yield return client.Execute();
			ResponseUserList response = client.GetResult();
			otherUser = response.users[0];
		}

		public IEnumerator RequestUserList(int[] cids)
		{
			// The ids are joined into one query value, so {7, 9} gives /user/list?cids=7,9.
			var url = "/user/list?cids=" + string.Join(",", System.Array.ConvertAll(cids, cid => cid.ToString()));
			var client = new HttpClient<ResponseUserList>(url);
			yield return client.Execute();
			ResponseUserList response = client.GetResult();
			userList = response.users;
		}

		public IEnumerator RequestUserProfileList(int[] cids)
		{
			var url = "/user/list?cids=" + string.Join(",", System.Array.ConvertAll(cids, cid => cid.ToString()));
			// Uses the same list endpoint, and type=profile selects the reply that is parsed into
			// Friend.Profile entries.
			url += "&type=profile";
			var client = new HttpClient<ResponseUserProfileList>(url);
			yield return client.Execute();
			ResponseUserProfileList response = client.GetResult();
			userProfileList = response.users;
		}

		public IEnumerator RequestChangeAvatar(string nickname, string comment, Avatar avatar, string guild_comment = "", bool enable_invite = true)
		{
			var url = "/user/changeavatar";
			var data = new Dictionary<string, string>();
			data["nickname"] = nickname;
			data["comment"] = comment;
			data["guild_comment"] = guild_comment;
			// Every field is posted, so guild_comment defaults to an empty string, enable_invite
			// becomes 1 or 0, and avatar is sent in its ToString form.
			data["enable_invite"] = enable_invite ? "1" : "0";
			data["avatar"] = avatar.ToString();
			var client = new VoidHttpClient(url);
			yield return client.Execute(data);
		}
		
		/// <summary>
		/// ユーザーデータをリセットする
		/// </summary>
		public IEnumerator ResetUser()
		{
			var url = "/user/reset";

			var data = new Dictionary<string, string>();
			data["data"] = "1";
			var client = new VoidHttpClient(url);
			yield return client.Execute(data);
			// After the reset, the own user and the artifact and skill lists are reloaded with
			// caching off, so none of them comes back with pre-reset data.
			yield return RequestOwnUser(false);
			var artifactService = new ArtifactService();
			yield return artifactService.RequestList(false);
			var skillService = new SkillService();
			yield return skillService.RequestSkillList(false);
		}

		/// <summary>
		/// Orb残高取得
		/// </summary>
		/// <returns>IEnumerator</returns>
		public IEnumerator RequestOrbBalance()
		{
			const string apiString = "/user/orbbalance";

			var clinet = new HttpClient<ResponseRequestOrbBalance>(apiString);
			yield return clinet.Execute();

			var response = clinet.GetResult();

			// Both balances are replaced together from the same reply.
			PaidOrbs = response.paid;
			FreeOrbs = response.free;
		}

		/// <summary>
		/// Refreshes the tags that change during play: orb totals, job levels and guild role.
		/// SetFixedPushTags covers uid and gender separately.
		/// </summary>
		public void SetPushTags()
		{
			SetOrbPushTags();
			SetJobPushTags();
			SetGuildPushTags();
		}

		public void SetFixedPushTags()
		{
			if (OwnUser != null)
			{
				SySingleton<GrowthbeatManager>.GetInstance().SetTag(PushTag.UID, OwnUser.uid.ToString());
				SySingleton<GrowthbeatManager>.GetInstance().SetTag(PushTag.AvatarGender, OwnUser.avatar.gender.ToString());
			}
		}

		public void SetOrbPushTags()
		{
			if (OwnUser != null)
			{
				SySingleton<GrowthbeatManager>.GetInstance().SetTag(PushTag.LTV, OwnUser.privacyData.total_payment.ToString());
				// TotalPayment adds pay_orb to total_payment, so 1200 and 300 send 1500, while LTV
				// sends total_payment alone.
				SySingleton<GrowthbeatManager>.GetInstance().SetTag(PushTag.TotalPayment, (OwnUser.privacyData.total_payment + OwnUser.privacyData.pay_orb).ToString());
			}
		}

		public void SetJobPushTags()
		{
			if (OwnUser != null)
			{
				SySingleton<GrowthbeatManager>.GetInstance().SetTag(PushTag.CurrentJob, OwnUser.job_id.ToString());
				// Sends one JobLevel tag per job in the status, sub-keyed by the job's id, with
				// its level as the value.
				foreach (var job in OwnUser.status.jobs)
				{
					SySingleton<GrowthbeatManager>.GetInstance().SetTagWithSubKey(PushTag.JobLevel, job.id.ToString(), job.level.ToString());
				}
			}
		}

		public void SetGuildPushTags()
		{
			if (OwnUser != null && OwnGuild != null)
			{
				// A user who has not joined gets None. Otherwise leader is checked before
				// sub-leader, so a user listed as both is tagged Leader.
				GuildPosition position = OwnGuild.IsJoined ?
					OwnGuild.isLeader(OwnUser.cid) ?
						GuildPosition.Leader :
						OwnGuild.sub_leader_cids.Contains(OwnUser.cid) ?
							GuildPosition.SubLeader : GuildPosition.Member : GuildPosition.None;
				SySingleton<GrowthbeatManager>.GetInstance().SetTag(PushTag.GuildPosition, position.ToString());
			}
		}

		private class ResponseUserList
		{
			public UserApp[] users;
		}

		private class ResponseUserProfileList
		{
			public Model.Friend.Profile[] users;
		}

		private class ResponseRequestOrbBalance
		{
			/// <summary>
			/// ゲーム内通貨
			/// </summary>
			public int paid;
			/// <summary>
			/// おまけ＋クーポン分
			/// </summary>
			public int free;
		}

		protected class ResponseLearnedJobs
		{
			public List<JobModel> learnedJobs;
		}
	}
}
