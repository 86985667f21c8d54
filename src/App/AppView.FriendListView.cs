/*
 * Base friend-list row that binds a Profile and shows its name, short job name, level, last-login
 * label and avatar. The status and comment fields are null-checked, so prefabs without them still
 * work. Subclasses call this first and then add their own buttons.
 */
using UnityEngine;
using BattleServer.Shared.Logic;
using App.View.Common;
using App.Model.Master;
using App.Model.Friend;

namespace App
{
	namespace View.Friend
	{
		public class FriendListChildView : ListViewBase
		{
			[SerializeField]
			private AvatarIconView avatarIcon;
			[SerializeField]
			private UISprite sprMood;
			[SerializeField]
			private TextView txtPlayerName;
			[SerializeField]
			private TextView txtJob;
			[SerializeField]
			private TextView txtLv;
			[SerializeField]
			private TextView status;
			[SerializeField]
			private TextView comment;
			[SerializeField]
			private TextView lastLogin;

			protected Profile profile;

			public override void UpdateView()
			{}

			public override void UpdateWidget(Model.ModelBase model)
			{
				if(model != null)
					base.UpdateWidget(model);

				// A null model keeps the earlier binding, so profile comes from whichever model
				// was bound last.
				profile = this.model as Profile;

				txtPlayerName.text = profile.name;

				txtJob.text = MasterCacher<JobCacher, Model.Master.Job>.Instance().FindMasterFromID(profile.jobId).shortName;
				txtLv.text = profile.level.ToString();

				// Online status appears only when the muid is in the Photon friend list and the
				// cid is among responseFriendAllList.friends; otherwise it is blank.
				if (status != null)
				{
	                if (Global.FriendService.photonFriendList.ContainsKey(profile.muid) &&
	                	System.Array.Find (Global.FriendService.responseFriendAllList.friends, a=>a.cid == profile.cid) != null)
					{
						status.text = Global.FriendService.GetPhotonOnlineStatus(profile.muid);
					}
					else
					{
						status.text = string.Empty;
					}
				}

				if (comment != null)
				{
					// Inside either guild member dialog the guild comment is shown; anywhere else,
					// the player's single comment.
					if(Global.SceneManager.CurrentDialogIs<Controller.Guild.GuildMemberDialogController>()
						|| Global.SceneManager.CurrentDialogIs<Controller.Guild.GuildOwnMemberDialogController>())
						comment.text = profile.guild_comment;
					else
						comment.text = profile.singleComment;
				}

				lastLogin.text = Util.UnityUtil.GetLastLoginLabel(profile.lastAccessDate);
				avatarIcon.UpdateWidget(profile.avatar);
			}

			public Profile GetProfile()
			{
				return profile;
			}
		}
	}
}
