/*
 * Footprint row that extends the friend-list row with request, cancel and accept buttons. The
 * button is picked from FriendService's relation to the profile's cid, with at most one of the
 * three shown.
 */
using UnityEngine;
using App.Model.Friend;

namespace App
{
	namespace View.Friend
	{
		public class SearchFootPrintListChildView : FriendListChildView 
		{
			[SerializeField]
			private GameObject requestButton;
			[SerializeField]
			private GameObject cancelButton;
			[SerializeField]
			private GameObject acceptButton;
			
			public override void UpdateView()
			{}

			public override void UpdateWidget(Model.ModelBase model)
			{
				base.UpdateWidget(model);
				UpdateButtonStatus(Global.FriendService.GetFriendRelation(this.profile.cid));
			}

			public void UpdateButtonStatus(App.Service.FriendService.FriendRelation relation)
			{
				// All three buttons are hidden first, so any relation other than the three cases
				// shows no button.
				requestButton.SetActive(false);
				cancelButton.SetActive(false);
				acceptButton.SetActive(false);
				switch (relation)
				{
				case App.Service.FriendService.FriendRelation.None:
						requestButton.SetActive(true);
					break;
				// A pending relation offers accept, and an outgoing request offers cancel.
				case App.Service.FriendService.FriendRelation.Pending:
						acceptButton.SetActive(true);
					break;
				case App.Service.FriendService.FriendRelation.Request:
						cancelButton.SetActive(true);
					break;
				}
			}
		}
	}
}
