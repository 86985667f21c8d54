/*
 * Holds the player's friend lists and answers questions against them. Each friend action goes
 * through RequestFriendAction, and RequestFriendAllList also hands its answer to SetFriendAllList.
 * As a result, responseFriendAllList, news, requestError and the Photon key set all come from the
 * latest list answer. Searches and reports skip that path: searches fill responseFriendSearchList,
 * and a report keeps nothing. Entries in photonFriendList are only ever added here, never removed.
 */
using App.Model;
using App.Model.Friend;
using System;
using System.Collections;
using System.Collections.Generic;

namespace App.Service
{
	/// <summary>
	/// フレンドSVC
	/// Every friend action answers with the friend lists as they are after it, and an optional
	/// message when the server did not carry the action out (FriendManager.GetFriendRequestError).
	/// </summary>
	public class FriendService : ServiceBase
	{
		/// <summary>
		/// 相手との関係
		/// </summary>
		public enum FriendRelation
		{
			/// <summary>
			/// Also the answer when no list has been loaded yet or when the cid is in no list.
			/// </summary>
			None,
			Friend,
			Request,
			Pending,
			Blacklist
		}

		/// <summary>
		/// Null until the first list request or friend action completes; GetFriendRelation reads
		/// null as no relation.
		/// </summary>
		public ResponseFriendAllList responseFriendAllList;
		/// <summary>
		/// Replaced in full by each cid or name search.
		/// </summary>
		public ResponseFriendSearch[] responseFriendSearchList;

		// フレンドのmuidとPhotonのオンライン状態
		public Dictionary<string, int> photonFriendList = new Dictionary<string, int>();

		// 未処理のフレンド申請の数
		public int news;

		// 直前のフレンド操作のエラー
		public string requestError;

		#region API RESPONSE INNER CLASS
		/// <summary>
		/// Also the answer type of every friend action. Because it is a nested class,
		/// ServiceBase.ClearApiCache&lt;FriendService&gt; drops its cached copies.
		/// </summary>
		public class ResponseFriendAllList
		{
			public Profile[] friends;
			public Profile[] pending;
			public Profile[] blacklist;
			public Profile[] requesting;
			public string message;
		}

		public class ResponseFriendSearch
		{
			public Profile user;
			public FriendStatusType friendStatus;
		}

		public class ResponseFriendSearchList
		{
			public ResponseFriendSearch[] list;
		}
		#endregion

		/// <summary>
		/// Checks run in a fixed order (friends, requesting, pending, blacklist), so a cid found in
		/// several arrays gets the first match. Array.Exists throws on a null array, so all four
		/// arrays must be present in the answer.
		/// </summary>
		public FriendRelation GetFriendRelation(int cid)
		{
			var list = responseFriendAllList;
			if (list == null)
			{
				return FriendRelation.None;
			}
			if (Array.Exists(list.friends, a => a.cid == cid))
			{
				return FriendRelation.Friend;
			}
			if (Array.Exists(list.requesting, a => a.cid == cid))
			{
				return FriendRelation.Request;
			}
			if (Array.Exists(list.pending, a => a.cid == cid))
			{
				return FriendRelation.Pending;
			}
			if (Array.Exists(list.blacklist, a => a.cid == cid))
			{
				return FriendRelation.Blacklist;
			}
			return FriendRelation.None;
		}

		/// <summary>
		/// A muid missing from photonFriendList leaves status at 0, so it gets the same
		/// "OnlineStatus0" text as a friend just seeded. A stored 2 looks up "OnlineStatus2".
		/// </summary>
		public string GetPhotonOnlineStatus(string muid)
		{
			int status;
			photonFriendList.TryGetValue(muid, out status);
			return Localization.Get("OnlineStatus" + status);
		}

		/// <summary>
		/// Only this call may use the cache, and it does by default; every friend action passes
		/// false.
		/// </summary>
		public IEnumerator RequestFriendAllList(bool useCache = true)
		{
			var client = new HttpClient<ResponseFriendAllList>("/friend/alllist");
			yield return client.Execute(null, useCache);
			SetFriendAllList(client.GetResult());
		}

		/// <summary>
		/// Keeps the lists, counts the pending requests as news, and lets Photon report the online
		/// state of every friend.
		/// </summary>
		protected void SetFriendAllList(ResponseFriendAllList response)
		{
			responseFriendAllList = response;
			// Overwritten even when the answer has no message, so an action that succeeds clears
			// the previous error.
			requestError = response.message;
			// Three profiles in pending give news = 3; a null pending array would throw here.
			news = response.pending.Length;
			foreach (var friend in response.friends)
			{
				// Known muids keep their current status and new friends start at 0.
				if (!photonFriendList.ContainsKey(friend.muid))
				{
					photonFriendList.Add(friend.muid, 0);
				}
			}
		}

		protected IEnumerator RequestFriendAction(string url, Dictionary<string, string> postData)
		{
			var client = new HttpClient<ResponseFriendAllList>(url);
			// False, so an action's result never comes from the cache.
			yield return client.Execute(postData, false);
			SetFriendAllList(client.GetResult());
		}

		/// <summary>
		/// The shared post body: a single "cid" field holding the decimal number.
		/// </summary>
		protected static Dictionary<string, string> CidData(int cid)
		{
			var postData = new Dictionary<string, string>();
			postData.Add("cid", cid.ToString());
			return postData;
		}

		public IEnumerator RequestFriendRequest(int cid)
		{
			return RequestFriendAction("/friend/request", CidData(cid));
		}

		public IEnumerator RequestFriendAccept(int cid)
		{
			return RequestFriendAction("/friend/accept", CidData(cid));
		}

		/// <summary>
		/// Accepts several requests at once; the cids go as one comma-separated value.
		/// </summary>
		public IEnumerator RequestFriendAccept(int[] cids)
		{
			var postData = new Dictionary<string, string>();
			// For example, {12, 34} posts "12,34"; an empty array posts an empty string.
			postData.Add("cid", string.Join(",", Array.ConvertAll(cids, a => a.ToString())));
			return RequestFriendAction("/friend/accept", postData);
		}

		public IEnumerator RequestFriendCancel(int cid)
		{
			return RequestFriendAction("/friend/cancel", CidData(cid));
		}

		public IEnumerator RequestFriendReject(int cid)
		{
			return RequestFriendAction("/friend/reject", CidData(cid));
		}

		public IEnumerator RequestFriendRemove(int cid)
		{
			return RequestFriendAction("/friend/remove", CidData(cid));
		}

		public IEnumerator RequestFriendBlock(int cid)
		{
			return RequestFriendAction("/friend/block", CidData(cid));
		}

		public IEnumerator RequestFriendUnBlock(int cid)
		{
			return RequestFriendAction("/friend/unblock", CidData(cid));
		}

		/// <summary>
		/// Uses VoidHttpClient, so no answer is read and the friend lists are not refreshed.
		/// </summary>
		public IEnumerator RequestFriendReport(int cid, string message)
		{
			var postData = CidData(cid);
			postData.Add("message", message);
			var client = new VoidHttpClient("/friend/report");
			yield return client.Execute(postData);
		}

		public IEnumerator RequestFriendSearch(int cid)
		{
			var client = new HttpClient<ResponseFriendSearchList>("/friend/search?cid=" + cid);
			yield return client.Execute(null, false);
			responseFriendSearchList = client.GetResult().list;
		}

		public IEnumerator RequestNameSearch(string name)
		{
			// The keyword is URL-escaped so that spaces and symbols survive in the query string,
			// while the cid search needs no escaping.
			var client = new HttpClient<ResponseFriendSearchList>("/friend/search?keyword=" + UnityEngine.WWW.EscapeURL(name));
			yield return client.Execute(null, false);
			responseFriendSearchList = client.GetResult().list;
		}
	}
}
