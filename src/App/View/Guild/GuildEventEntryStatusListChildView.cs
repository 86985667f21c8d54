/*
 * List row for one player's entry status in a guild event, built from a Profile: name, job short
 * name with level, last-login label and avatar. Three badges mark the row as the user's own, as
 * another member of the user's guild, or as a friend. The guild badge is suppressed on the user's
 * own row, while the friend badge is decided separately through FriendManager.
 */
namespace App.View.Guild
{
	using static App.Global;
	using App.Model;
	using App.Model.Friend;
	using App.Model.Master;
	using App.Util;
	using App.View.Common;
	using BattleServer.Shared.Logic;
	using UnityEngine;
	using UnityEngine.UI;

	public class GuildEventEntryStatusListChildView : ListViewBase
	{
		[SerializeField]
		private Text playerNameText;

		[SerializeField]
		private Text levelText;

		[SerializeField]
		private Text lastLoginText;

		[SerializeField]
		private GameObject youBadge;

		[SerializeField]
		private GameObject guildBadge;

		[SerializeField]
		private GameObject friendBadge;

		[SerializeField]
		private UGUIAvatarIconView avatarIcon;

		public override void UpdateView()
		{
		}

		public override void UpdateWidget(ModelBase model)
		{
			if (model == null)
			{
				return;
			}

			base.UpdateWidget(model);
			Profile profile = this.model as Profile;
			this.playerNameText.text = profile.name;
			// The job master lookup uses the profile's jobId; the level follows " Lv.".
			string shortName = MasterCacher<JobCacher, Job>.Instance().FindMasterFromID(profile.jobId).shortName;
			this.levelText.text = shortName + " Lv." + profile.level.ToString();
			this.lastLoginText.text = UnityUtil.GetLastLoginLabel(profile.lastAccessDate);
			this.avatarIcon.UpdateWidget(profile.avatar);
			// The user's own row is found by matching the logged-in user's cid to the profile's
			// cid.
			bool active = UserService.OwnUser.cid == profile.cid;
			this.youBadge.SetActive(active);
			// Membership is checked against the cid list of the user's own guild.
			this.guildBadge.SetActive(!active && Extensions.Contains<int>(UserService.OwnGuild.member_cids, profile.cid));
			this.friendBadge.SetActive(FriendManager.IsFriend(profile.cid));
			this.avatarIcon.gameObject.transform.SetParent(this.avatarIcon.gameObject.transform);
		}
	}
}
