/*
 * Fills a helper row from a Profile: avatar, name, job short name with level, and a friend mark
 * when FriendManager lists the cid. The cid is kept so that a click opens the player info dialog
 * for it. The model is stored through the base only after all widgets are filled.
 */
namespace App.View.LoginBonus
{
	using Job = App.Model.Master.Job;
	using App.Controller;
	using App.Model;
	using App.Model.Friend;
	using App.Util;
	using App.View.Common;
	using BattleServer.Shared.Logic;
	using UnityEngine;

	public class HelperReportItem : ListViewBase
	{
		[SerializeField]
		private AvatarIconView avatarIcon;
		[SerializeField]
		private UILabel nameLabel;
		[SerializeField]
		private UILabel jobAndLv;
		[SerializeField]
		private UIWidget isFriend;
		private int cid;

		public override void UpdateWidget(ModelBase model)
		{
			if (model != null)
			{
				Profile profile = model as Profile;
				this.cid = profile.cid;
				Job job = MasterCacher<JobCacher, Job>.Instance().FindMasterFromID(profile.jobId);
				this.avatarIcon.UpdateWidget(profile.avatar);
				this.nameLabel.text = profile.name;
				// A short name "Kn" with level 25 gives "Kn Lv.25".
				this.jobAndLv.text = job.shortName + " Lv." + profile.level;
				this.isFriend.gameObject.SetActive(FriendManager.IsFriend(profile.cid));
				base.UpdateWidget(model);
			}
		}

		public void OnClick()
		{
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.PlayerInfoDialog, ControllerRequest.Create(new object[] { "cid", this.cid }), true), null);
		}
	}
}
