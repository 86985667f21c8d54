/*
 * Shows a row for a user from a UserStatus model: nickname, job name with current job level,
 * avatar, and a friend-request button. The button is hidden for existing friends, and disabled
 * when the friend limit is reached or requesting is not allowed. The requested property switches
 * the row between the request button and the requested marker.
 */
using UnityEngine;
using BattleServer.Shared.Logic;
using App.View.Common;
using App.View.Common.Button;
using App.Model;
using App.Model.Friend;
using App.Model.Users;

namespace App
{
	namespace View.Friend
	{
		public class BattleFriendListChildView : ListViewBase
		{
			[SerializeField]
			private AvatarIconView avatarIcon;
			[SerializeField]
			private TextView txtPlayerName;
			[SerializeField]
			private TextView txtJob;
			[SerializeField]
			private GameObject requestButton;
			[SerializeField]
			private GameObject requestedButton;

			/// <summary>
			/// The user's cid is kept so the controller can tell which user this row stands for.
			/// </summary>
			public int cid { get; private set; }

			private bool canRequest = true;
			
			public override void UpdateView()
			{ }

			public override void UpdateWidget(ModelBase model)
			{
				if(model != null)
					base.UpdateWidget(model);

				var profile = this.model as UserStatus;
				cid = profile.cid;
				txtPlayerName.text = profile.nickname;
				txtJob.text = MasterCacher<JobCacher, Model.Master.Job>.Instance().FindMasterFromID(profile.job_id).name + " Lv." + profile.CurrentJob.level;
				avatarIcon.UpdateWidget(profile.avatar);

				requestButton.SetActive(!Util.FriendManager.IsFriend(profile.cid));
				requestedButton.SetActive(false);

				bool buttonEnabled = !Util.FriendManager.UpperLimitFriends() && Util.FriendManager.CanRequesting();
				requestButton.GetComponent<ButtonBase>().buttonEnabled = buttonEnabled;
			}

			/// <summary>
			/// The requested state is read from the requested marker's activity, and setting it
			/// shows exactly one of the two buttons.
			/// </summary>
			public bool requested
			{
				get
				{
					return requestedButton.activeSelf;
				}
				set
				{
					requestButton.SetActive(!value);
					requestedButton.SetActive(value);
				}
			}

			/// <summary>
			/// Clicks are ignored once requested; otherwise the row's own GameObject is forwarded
			/// so the controller can find the row and its cid.
			/// </summary>
			public void OnClickFriendRequest()
			{
				if (requested || !canRequest)
				{
					return;
				}
				GetController().SendMessage("OnClickFriendRequest", this.gameObject);
			}
		}
	}
}
