/*
 * Wraps the invitation endpoints as coroutines. Each one builds an HttpClient for its path, yields
 * until Execute finishes, and then stores the parsed result in a public field. Callers must let
 * the coroutine complete before reading friendInvite, friends, candidates or snsInvite.
 * RequestProcess is the only one that sends post data, and it keeps no result.
 */
using System.Collections;
using System.Collections.Generic;
using App.Model;
using App.Model.Friend;

namespace App.Service
{
	public class InvitationService : ServiceBase
	{		
		#region 紹介コードを発行
		public IEnumerator RequestIndex()
		{
			var url = "/invitation/index";
			HttpClient<FriendInvite> client = new HttpClient<FriendInvite>( url );
			yield return client.Execute( null, true, true, null, true );		
			this.friendInvite = client.GetResult();
		}
		public FriendInvite friendInvite;
		public class FriendInviteReward
		{
			public Dictionary<string, bool> friend_level;
			public Dictionary<string, bool> friend_cnt;
		}
		public class FriendInvite
		{
			public int feature_id;
			public string caution_url;
			public FriendInviteReward reward;
			public int[][] complete;
		}
		#endregion
		
		#region Friend一覧を取得
		public IEnumerator RequestList()
		{
			var url = "/invitation/list";
			HttpClient<FriendList> client = new HttpClient<FriendList>( url );
			yield return client.Execute( null, true, true, null, true );		
			// The list and candidate endpoints share the FriendList wrapper, and only its list
			// array is kept.
			this.friends = client.GetResult().list;
		}
		public Profile[] friends;
		private class FriendList
		{
			public Profile[] list;
		}
		#endregion
		
		#region 招待候補となるFriend一覧を取得
		public IEnumerator RequestCandidate()
		{
			var url = "/invitation/candidate";
			HttpClient<FriendList> client = new HttpClient<FriendList>( url );
			yield return client.Execute( null, true, true, null, true );		
			this.candidates = client.GetResult().list;
		}
		public Profile[] candidates;
		#endregion

		#region SNS経由で招待
		public IEnumerator RequestInvite()
		{
			var url = "/invitation/invite";
			var client = new HttpClient<ResultSnsInvite>( url );
			yield return client.Execute( null, true, true, null, true );		
			snsInvite = client.GetResult();
		}
		
		public bool urlschemeEnd = false;
		
		public ResultSnsInvite snsInvite;
		public class ResultSnsInvite
		{
			public string message;
			public string url;
			public string store_url;
		}
		#endregion
		
		#region 紹介コードによる招待をFriendが完了したか
		public IEnumerator RequestProcess( string id )
		{
			var url = "/invitation/process";
			Dictionary<string, string> postData = new Dictionary<string, string>(){
				{"id", id.ToString()}
			};
			HttpClient<ResultProcess> client = new HttpClient<ResultProcess>( url );
			yield return client.Execute( postData, true, true, null, true );		
		}
		
		public class ResultProcess 
		{
			public bool ret;
		}
		#endregion
	}
}
