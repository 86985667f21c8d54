using App.Service;
using System;

namespace App.Util
{
	/// <summary>
	/// フレンド申請の可否とエラー. Reads the lists of the last friend answer and the own user's
	/// friend limit.
	/// </summary>
	public static class FriendManager
	{
		/// <summary>
		/// The message of the last friend action, or null when it was carried out.
		/// </summary>
		public static string GetFriendRequestError()
		{
			return Global.FriendService.requestError;
		}

		public static bool IsFriend(int cid)
		{
			return Global.FriendService.GetFriendRelation(cid) == FriendService.FriendRelation.Friend;
		}

		/// <summary>
		/// The friends reach the own user's limit.
		/// </summary>
		public static bool UpperLimitFriends()
		{
			var list = Global.FriendService.responseFriendAllList;
			return list != null && list.friends.Length >= Global.UserService.OwnUser.status.max_friend_num;
		}

		/// <summary>
		/// A new request fits: the friends and the requests already sent stay under the limit.
		/// </summary>
		public static bool CanRequesting()
		{
			var list = Global.FriendService.responseFriendAllList;
			return list == null || list.friends.Length + list.requesting.Length < Global.UserService.OwnUser.status.max_friend_num;
		}

		/// <summary>
		/// Like CanRequesting, telling the player when no request can be sent.
		/// </summary>
		public static bool CheckRequesting()
		{
			if (CanRequesting())
			{
				return true;
			}
			CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog("FriendCanNotRequestMessage", "Close"));
			return false;
		}
	}
}
