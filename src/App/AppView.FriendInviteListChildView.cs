/*
 * Fills one row of a friend list from a Profile model, with two layouts chosen by the owning
 * controller. Under FriendInviteListTabController it shows the summed job level and online status,
 * and hides the request button and comment; under any other controller it does the reverse. Name,
 * short job name, level, last-login label and avatar are set in both layouts.
 */
using UnityEngine;
using BattleServer.Shared.Logic;
using App.Model.Master;
using App.View.Common;
using App.Model.Friend;

namespace App
{
	namespace View.Friend
	{
		public class FriendInviteListChildView : ListViewBase
		{
			[SerializeField]
			private AvatarIconView avatarIcon;
			[SerializeField]
			private TextView txtPlayerName;
			[SerializeField]
			private TextView txtJob;
			[SerializeField]
			private TextView txtLv;
			[SerializeField]
			private TextView txtSumLv;
			[SerializeField]
			private TextView status;
			[SerializeField]
			private GameObject requestButton;
			[SerializeField]
			private TextView comment;
			[SerializeField]
			private TextView lastLogin;

			protected Profile profile;

			public override void UpdateView()
			{}

			public override void UpdateWidget(Model.ModelBase model)
			{
				// A null model keeps the model bound earlier, so calling with null refreshes the
				// row from the stored profile.
				if(model != null)
					base.UpdateWidget(model);

				profile = this.model as Profile;

				if(GetController() is Controller.Friend.FriendInviteListTabController)
				{
					requestButton.SetActive(false);
					status.gameObject.SetActive(true);
					comment.transform.parent.gameObject.SetActive(false);
					txtSumLv.gameObject.SetActive(true);
					txtSumLv.text = string.Format(Localization.Get("FriendInviteSumLv"), profile.jobSumLevel);

	                // Online status is shown only for muids found in the Photon friend list; any
	                // other player gets an empty status.
	                if (Global.FriendService.photonFriendList.ContainsKey(profile.muid))
	                {
	                    status.text = Global.FriendService.GetPhotonOnlineStatus(profile.muid);
	                }
	                else
	                {
	                    status.text = string.Empty;
	                }
	            }
	            else
	            {
					requestButton.SetActive(true);
					status.gameObject.SetActive(false);
					comment.transform.parent.gameObject.SetActive(true);
					txtSumLv.gameObject.SetActive(false);
					comment.text = profile.singleComment;
	            }

				txtPlayerName.text = profile.name;
				
				txtJob.text = MasterCacher<JobCacher, Model.Master.Job>.Instance().FindMasterFromID(profile.jobId).shortName;
				txtLv.text = profile.level.ToString();
				lastLogin.text = Util.UnityUtil.GetLastLoginLabel(profile.lastAccessDate);
				avatarIcon.UpdateWidget(profile.avatar);
			}

			/// <summary>
			/// Lets controllers read which profile this row was last bound to.
			/// </summary>
			public Profile GetProfile()
			{
				return profile;
			}
		}
	}
}
