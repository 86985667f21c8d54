/*
 * Search-result row that extends the friend-list row. It sets its buttons only while the owner is
 * a FriendTabController on the search tab; otherwise the buttons are left as they are.
 */
using UnityEngine;
using App.Model.Friend;
using App.Controller.Friend;

namespace App
{
	namespace View.Friend
	{
		public class SearchFriendListChildView : FriendListChildView 
		{
			[SerializeField]
			private GameObject requestButton;
			[SerializeField]
			private GameObject cancelButton;
			[SerializeField]
			private GameObject acceptButton;
			[SerializeField]
			private GameObject unblackButton;

			public override void UpdateView()
			{}

			public override void UpdateWidget(Model.ModelBase model)
			{
				base.UpdateWidget(model);
				FriendTabController controller = GetController() as FriendTabController;
				if(controller != null && controller.status == FriendTabController.TabStatus.search)
					SetFriendSearch();
			}

			public void SetFriendSearch()
			{
				// All four buttons are hidden first: friends get none, waitfor gets cancel,
				// waiting gets accept, blacklistmine gets unblock, and any other status gets
				// request.
				cancelButton.SetActive(false);
				acceptButton.SetActive(false);
				requestButton.SetActive(false);
				unblackButton.SetActive(false);

				switch (profile.friendStatus)
				{
				case FriendStatusType.friend:
					break;
				case FriendStatusType.waitfor:
					cancelButton.SetActive(true);
					break;
				case FriendStatusType.waiting:
					acceptButton.SetActive(true);
					break;
				case FriendStatusType.blacklistmine:
					unblackButton.SetActive(true);
					break;
				default:
					requestButton.SetActive (true);
					break;
				}
			}
		}
	}
}
