/*
 * Drives one tab of the friends screen, whose mode comes from the status field: the friend list,
 * received requests, sent requests, the block list, or a user search. Most row actions follow one
 * path: read the Profile from the row's FriendListChildView, send the request through
 * Global.FriendService, show any FriendManager error in a confirm dialog, then reload shared data
 * with Global.UpdateFriendList and redraw with ListUpdate. ListUpdate works from the cached
 * friendAllList snapshot, fills the scroll view for the current status, and pushes counts to this
 * tab, the parent controller and the current panel.
 */
using App.Model;
using App.Model.Friend;
using App.Service;
using System.Linq;
using App.View.Friend;
using System;
using System.Collections.Generic;

namespace App.Controller.Friend
{
	public class FriendTabController : TabController
	{
		[UnityEngine.SerializeField]
		private App.View.Common.TextView txtSearchUid;

		[UnityEngine.SerializeField]
		private App.View.Common.ScrollView listView;

		[UnityEngine.SerializeField]
		private UnityEngine.GameObject snsShareBtn;

		[UnityEngine.SerializeField]
		private UnityEngine.GameObject snsShareLabel;

		/// <summary>
		/// Selects which list this tab shows; OnLoad and ListUpdate both branch on it.
		/// </summary>
		public FriendTabController.TabStatus status;

		/// <summary>
		/// When positive, ListUpdate on the search tab runs FriendSearch again with this id; OnLoad
		/// resets it to 0, so a reload starts with no search.
		/// </summary>
		private int searchUid;

		/// <summary>
		/// Snapshot of FriendService.responseFriendAllList from the last refresh. The friends
		/// branch of ListUpdate diffs the live list against it, so it must keep the previous state
		/// until that diff is done.
		/// </summary>
		private App.Service.FriendService.ResponseFriendAllList friendAllList;

		public override System.Collections.IEnumerator OnLoad(ControllerRequest request)
		{
			// Only the search tab resets its input: the SNS share controls come back, since
			// FriendSearch hides them, and the query box is emptied.
			if (this.status == FriendTabController.TabStatus.search)
			{
				this.snsShareBtn.SetActive(true);
				this.snsShareLabel.SetActive(true);
				this.txtSearchUid.text = string.Empty;
				this.Dispatcher.Set("noUserList", false);
			}
			this.searchUid = 0;
			// Clears the rows before the fetch so the previous tab's entries are not shown while
			// ListUpdate runs.
			this.listView.UpdateView(null, false, 0);
			// forceUpdate true rebuilds the friends list from scratch instead of diffing against a
			// snapshot left from an earlier visit.
			yield return App.Util.CoroutineWrapper.BeginCoroutine(this.ListUpdate(true), null);
			yield break;
		}

		/// <summary>
		/// Opens the player info dialog for the tapped row's cid and passes PlayerInfoDialogClose
		/// as the close callback, so the list refreshes once the dialog closes.
		/// </summary>
		public System.Collections.IEnumerator ShowFriendConfirmDialog(UnityEngine.GameObject obj)
		{
			FriendListChildView child = obj.GetComponent<FriendListChildView>();
			DialogController.OnCloseStart closeEvent = new DialogController.OnCloseStart(this.PlayerInfoDialogClose);
			ControllerRequest request = ControllerRequest.Create(new object[]
			{
				"cid",
				child.GetProfile().cid,
				"closeEvent",
				closeEvent
			});
			yield return App.Util.CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(App.Util.SceneManager.Prefabs.PlayerInfoDialog, request, true), null);
		}

		/// <summary>
		/// Uses forceUpdate false so that, on the friends tab, only rows added or removed while the
		/// dialog was open change.
		/// </summary>
		private void PlayerInfoDialogClose()
		{
			App.Util.CoroutineWrapper.BeginCoroutine(this.ListUpdate(false), null);
		}

		/// <summary>
		/// Button handlers receive the button object, and the row view is read from the button's
		/// parent, so the button must be a direct child of the FriendListChildView.
		/// </summary>
		public System.Collections.IEnumerator FriendAccept(UnityEngine.GameObject button)
		{
			FriendListChildView child = button.transform.parent.GetComponent<FriendListChildView>();
			yield return App.Util.CoroutineWrapper.BeginCoroutine(this.FriendAccept(child), null);
		}

		public System.Collections.IEnumerator FriendAccept(FriendListChildView child)
		{
			Profile profile = child.GetProfile();
			FriendService service = Global.FriendService;
			yield return App.Util.CoroutineWrapper.BeginCoroutine(service.RequestFriendAccept(profile.cid), null);
			// FriendManager reports the outcome of the last friend request; a null or empty string
			// means success.
			string errorMessage = App.Util.FriendManager.GetFriendRequestError();
			if (!string.IsNullOrEmpty(errorMessage))
			{
				App.Util.CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog(errorMessage, "OK", null, true, false), null);
				// On error the list is left as it was: no reload of friend data and no redraw.
				yield break;
			}
			// Shared friend data is fetched again first, so ListUpdate reads the new state from
			// FriendService.
			yield return App.Util.CoroutineWrapper.BeginCoroutine(Global.UpdateFriendList(false), null);
			yield return App.Util.CoroutineWrapper.BeginCoroutine(this.ListUpdate(true), null);
		}

		/// <summary>
		/// Sends the friend news value to whichever panel is current and notifies it, so a view
		/// outside this tab stays in step.
		/// </summary>
		private void QuestTopPanelUpdate()
		{
			PanelController currentPanel = Global.SceneManager.GetCurrentPanel();
			currentPanel.Dispatcher.Set("friendNews", Global.FriendService.news);
			currentPanel.Dispatcher.Notify();
		}

		public System.Collections.IEnumerator FriendRemove(UnityEngine.GameObject button)
		{
			Profile profile = button.transform.parent.GetComponent<FriendListChildView>().GetProfile();
			// The friend's muid entry is dropped from the photon friend list before the server
			// call, so it is gone even if the server then returns an error.
			if (Global.FriendService.photonFriendList.ContainsKey(profile.muid))
			{
				Global.FriendService.photonFriendList.Remove(profile.muid);
			}
			yield return App.Util.CoroutineWrapper.BeginCoroutine(Global.FriendService.RequestFriendRemove(profile.cid), null);
			string errorMessage = App.Util.FriendManager.GetFriendRequestError();
			if (!string.IsNullOrEmpty(errorMessage))
			{
				App.Util.CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog(errorMessage, "OK", null, true, false), null);
				yield break;
			}
			yield return App.Util.CoroutineWrapper.BeginCoroutine(Global.UpdateFriendList(false), null);
			// forceUpdate false lets the friends tab remove just the deleted row instead of
			// rebuilding the whole list.
			yield return App.Util.CoroutineWrapper.BeginCoroutine(this.ListUpdate(false), null);
		}

		public System.Collections.IEnumerator FriendReject(UnityEngine.GameObject button)
		{
			FriendListChildView child = button.transform.parent.GetComponent<FriendListChildView>();
			yield return App.Util.CoroutineWrapper.BeginCoroutine(this.FriendReject(child), null);
		}

		public System.Collections.IEnumerator FriendReject(FriendListChildView child)
		{
			Profile profile = child.GetProfile();
			FriendService service = Global.FriendService;
			// No error message is read here: the friend data and the list are reloaded whatever
			// the server answered.
			yield return App.Util.CoroutineWrapper.BeginCoroutine(service.RequestFriendReject(profile.cid), null);
			yield return App.Util.CoroutineWrapper.BeginCoroutine(Global.UpdateFriendList(false), null);
			yield return App.Util.CoroutineWrapper.BeginCoroutine(this.ListUpdate(true), null);
		}

		public System.Collections.IEnumerator FriendCancel(UnityEngine.GameObject button)
		{
			FriendListChildView child = button.transform.parent.GetComponent<FriendListChildView>();
			yield return App.Util.CoroutineWrapper.BeginCoroutine(this.FriendCancel(child), null);
		}

		public System.Collections.IEnumerator FriendCancel(FriendListChildView child)
		{
			Profile profile = child.GetProfile();
			FriendService service = Global.FriendService;
			yield return App.Util.CoroutineWrapper.BeginCoroutine(service.RequestFriendCancel(profile.cid), null);
			string errorMessage = App.Util.FriendManager.GetFriendRequestError();
			if (!string.IsNullOrEmpty(errorMessage))
			{
				App.Util.CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog(errorMessage, "OK", null, true, false), null);
				yield break;
			}
			// The row is set to no relation right away, so the widget changes before the reload
			// finishes.
			profile.friendStatus = FriendStatusType.none;
			child.UpdateWidget(profile);
			yield return App.Util.CoroutineWrapper.BeginCoroutine(Global.UpdateFriendList(false), null);
			yield return App.Util.CoroutineWrapper.BeginCoroutine(this.ListUpdate(true), null);
		}

		public System.Collections.IEnumerator FriendRequest(UnityEngine.GameObject button)
		{
			FriendListChildView child = button.transform.parent.GetComponent<FriendListChildView>();
			yield return App.Util.CoroutineWrapper.BeginCoroutine(this.FriendRequest(child), null);
		}

		public System.Collections.IEnumerator FriendRequest(FriendListChildView child)
		{
			Profile profile = child.GetProfile();
			FriendService service = Global.FriendService;
			// Only profiles with status none can be asked. Any other status shows the
			// FriendCanNotRequestMessage key in a Close dialog and sends nothing.
			if (profile.friendStatus != FriendStatusType.none)
			{
				yield return App.Util.CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog("FriendCanNotRequestMessage", "Close", null, true, false), null);
				yield break;
			}
			// When CheckRequesting returns false, the coroutine ends without sending a request.
			if (!App.Util.FriendManager.CheckRequesting())
			{
				yield break;
			}
			yield return App.Util.CoroutineWrapper.BeginCoroutine(service.RequestFriendRequest(profile.cid), null);
			// On an error string, a dialog with the localised FriendReqeuestedMessage text is
			// started, but the coroutine goes on: the row is still marked waitfor and the list is
			// reloaded.
			string errorMessage = App.Util.FriendManager.GetFriendRequestError();
			if (!string.IsNullOrEmpty(errorMessage))
			{
				App.Util.CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog(Localization.Get("FriendReqeuestedMessage"), "OK", null, true, false), null);
			}
			// waitfor shows the row as a sent request before the refreshed data arrives.
			profile.friendStatus = FriendStatusType.waitfor;
			child.UpdateWidget(profile);
			yield return App.Util.CoroutineWrapper.BeginCoroutine(Global.UpdateFriendList(false), null);
			yield return App.Util.CoroutineWrapper.BeginCoroutine(this.ListUpdate(true), null);
		}

		public System.Collections.IEnumerator FriendUnblock(UnityEngine.GameObject button)
		{
			FriendListChildView child = button.transform.parent.GetComponent<FriendListChildView>();
			yield return App.Util.CoroutineWrapper.BeginCoroutine(this.FriendUnblock(child), null);
		}

		public System.Collections.IEnumerator FriendUnblock(FriendListChildView child)
		{
			Profile profile = child.GetProfile();
			FriendService service = Global.FriendService;
			yield return App.Util.CoroutineWrapper.BeginCoroutine(service.RequestFriendUnBlock(profile.cid), null);
			string errorMessage = App.Util.FriendManager.GetFriendRequestError();
			if (!string.IsNullOrEmpty(errorMessage))
			{
				App.Util.CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog(errorMessage, "OK", null, true, false), null);
				yield break;
			}
			yield return App.Util.CoroutineWrapper.BeginCoroutine(Global.UpdateFriendList(false), null);
			yield return App.Util.CoroutineWrapper.BeginCoroutine(this.ListUpdate(true), null);
		}

		/// <summary>
		/// Takes the service's latest friend data. When the service has none yet, empty arrays
		/// stand in, so every Length read in ListUpdate sees 0 rather than null.
		/// </summary>
		private void UpdateFriendAllList()
		{
			this.friendAllList = Global.FriendService.responseFriendAllList;
			if (this.friendAllList == null)
			{
				this.friendAllList = new App.Service.FriendService.ResponseFriendAllList
				{
					friends = new Profile[0],
					pending = new Profile[0],
					blacklist = new Profile[0],
					requesting = new Profile[0]
				};
			}
		}

		private System.Collections.IEnumerator ListUpdate(bool forceUpdate = true)
		{
			// The friends tab is the only one updated incrementally; the other tabs always rebuild
			// from the refreshed snapshot.
			if (this.status == FriendTabController.TabStatus.friends)
			{
				// A full rebuild happens on first use, when there is no snapshot, or whenever
				// forceUpdate is set.
				if (this.friendAllList == null || forceUpdate)
				{
					this.UpdateFriendAllList();
					this.listView.UpdateView(this.friendAllList.friends, false, 0);
				}
				else
				{
					Profile[] latestFriends = Global.FriendService.responseFriendAllList.friends;
					// Profiles in the live list but not in the snapshot, matched with
					// ProfileEqualityComparere, are each appended at the current end of the view's
					// models. Example: snapshot A, B and live A, B, C appends only C.
					Profile[] addedProfiles = latestFriends.Except(this.friendAllList.friends, new ProfileEqualityComparere()).ToArray();
					foreach (Profile addedProfile in addedProfiles)
					{
						this.listView.Insert(addedProfile, this.listView.GetModels().Count, false, false, 0f);
						this.listView.Rotate(true, null);
					}
					// The reverse difference gives friends who are gone. For each, the view's
					// model with the same cid is removed; if several match, the last one is taken,
					// and if none match nothing is removed.
					Profile[] deletedProfiles = this.friendAllList.friends.Except(latestFriends, new ProfileEqualityComparere()).ToArray();
					System.Collections.IList models = this.listView.GetModels();
					foreach (Profile deletedProfile in deletedProfiles)
					{
						Profile target = null;
						foreach (Profile model in models)
						{
							if (model.cid == deletedProfile.cid)
							{
								target = model;
							}
						}
						if (target != null)
						{
							this.listView.Remove(target);
							this.listView.Rotate(true, null);
						}
					}
					// The snapshot is replaced only after both diffs, because each diff compares
					// against the old one.
					this.UpdateFriendAllList();
				}
				this.Dispatcher.Set("noUserList", this.friendAllList.friends.Length == 0);
			}
			else
			{
				this.UpdateFriendAllList();
				if (this.status == FriendTabController.TabStatus.pending)
				{
					this.listView.UpdateView(this.friendAllList.pending, false, 0);
					this.Dispatcher.Set("noUserList", this.friendAllList.pending.Length == 0);
				}
				else
				{
					if (this.status == FriendTabController.TabStatus.requesting)
					{
						this.listView.UpdateView(this.friendAllList.requesting, false, 0);
						this.Dispatcher.Set("noUserList", this.friendAllList.requesting.Length == 0);
					}
					else
					{
						if (this.status == FriendTabController.TabStatus.backlist)
						{
							this.listView.UpdateView(this.friendAllList.blacklist, false, 0);
							this.Dispatcher.Set("noUserList", this.friendAllList.blacklist.Length == 0);
						}
						else
						{
							if (this.status == FriendTabController.TabStatus.search)
							{
								// The search tab publishes the player's own status whether or not
								// a search runs.
								this.Dispatcher.Set("user", Global.UserService.OwnUser.status);
								// Only a remembered id triggers a new search; with 0, no request
								// is made and the list is left as is.
								if (this.searchUid > 0)
								{
									yield return App.Util.CoroutineWrapper.BeginCoroutine(this.FriendSearch(this.searchUid), null);
								}
							}
						}
					}
				}
			}
			// Counts are published for every status, search included, and come from the snapshot.
			// Example: 12 friends with a max_friend_num of 50 gives "12/50".
			this.Dispatcher.Set("friendsCount", string.Format("{0}/{1}", this.friendAllList.friends.Length, Global.UserService.OwnUser.status.max_friend_num));
			// Pending and requesting counts go to the parent controller, which is notified at
			// once; this tab's own dispatcher is notified asynchronously and awaited.
			this.GetParentController().Dispatcher.Set("pendingCount", this.friendAllList.pending.Length.ToString());
			this.GetParentController().Dispatcher.Set("requestingCount", this.friendAllList.requesting.Length.ToString());
			this.GetParentController().Dispatcher.Notify();
			yield return App.Util.CoroutineWrapper.BeginCoroutine(this.Dispatcher.NotifyAsync(), null);
			this.QuestTopPanelUpdate();
		}

		public void CopyUid()
		{
			// Copies the player's own cid as decimal text, the same value FriendSearch compares
			// ids against.
			Sy.Util.SyUtil.TextToClipBoard(Global.UserService.OwnUser.cid.ToString());
		}

		/// <summary>
		/// Search button entry point: passing 0 makes FriendSearch read the query from the text
		/// box.
		/// </summary>
		public System.Collections.IEnumerator FriendSearch()
		{
			yield return App.Util.CoroutineWrapper.BeginCoroutine(this.FriendSearch(0), null);
		}

		public System.Collections.IEnumerator FriendSearch(int uid)
		{
			// The SNS share controls stay hidden while results are shown; OnLoad shows them again.
			this.snsShareBtn.SetActive(false);
			this.snsShareLabel.SetActive(false);
			bool isUid = true;
			// A non-zero uid skips parsing. With 0, text that parses as an int counts as an id and
			// anything else as a name. Example: "1234" searches by id, while " Bob " searches by
			// the name "Bob".
			if (uid == 0 && !int.TryParse(this.txtSearchUid.text, out uid))
			{
				isUid = false;
			}
			FriendService service = Global.FriendService;
			if (isUid)
			{
				yield return App.Util.CoroutineWrapper.BeginCoroutine(service.RequestFriendSearch(int.Parse(this.txtSearchUid.text)), null);
			}
			else
			{
				string searchName = this.txtSearchUid.text.Trim();
				if (string.IsNullOrEmpty(searchName))
				{
					// A blank name ends the search without a request; the share controls stay
					// hidden and the list is untouched.
					yield break;
				}
				yield return App.Util.CoroutineWrapper.BeginCoroutine(service.RequestNameSearch(searchName), null);
			}
			List<Profile> friends = new List<Profile>();
			// Searching for one's own id gives an empty list; otherwise the player's own profile
			// is filtered out of the results.
			if (uid != Global.UserService.OwnUser.cid)
			{
				foreach (FriendService.ResponseFriendSearch responseFriendSearch in service.responseFriendSearchList)
				{
					if (responseFriendSearch.user.cid == Global.UserService.OwnUser.cid)
					{
						continue;
					}
					// The relation returned with each result is copied onto its profile, which the
					// row widget and FriendRequest then read.
					responseFriendSearch.user.friendStatus = responseFriendSearch.friendStatus;
					friends.Add(responseFriendSearch.user);
				}
			}
			this.listView.UpdateView(friends, false, 0);
			this.Dispatcher.Set("noUserList", friends.Count == 0);
			yield return App.Util.CoroutineWrapper.BeginCoroutine(this.Dispatcher.NotifyAsync(), null);
			// The scroll position is reset only after the dispatcher has been notified, so it
			// applies to the newly bound results.
			this.listView.ResetPosition();
		}

		public void ClickMoreButton()
		{
			// Asks the scroll view for its next page, the same event a pull-down sends.
			this.listView.SendPulldownEvent(App.NGUI.NGUIUIScrollView.PulldownType.Next);
		}

		public System.Collections.IEnumerator InviteSnsFriend()
		{
			// A new SnsService fetches the invite message and url, which are then passed to
			// SocialConnector.Share.
			SnsService snsService = new SnsService();
			yield return App.Util.CoroutineWrapper.BeginCoroutine(snsService.RequestSnsInvite(), null);
			SocialConnector.SocialConnector.Share(snsService.snsInvite.message, snsService.snsInvite.url);
		}

		public enum TabStatus
		{
			friends,
			pending,
			requesting,
			backlist,
			search
		}
	}
}
