/*
 * List row for one damage entry of a guild event. UpdateWidget takes the entry's leader profile
 * for the name, the avatar and a label made of job short name plus level. It shows the damage as a
 * plain number and builds a last-login label from the entry's insDate. A null model leaves the row
 * as it was.
 */
namespace App.View.Guild
{
	using App.Model;
	using App.Model.Feature;
	using App.Model.Friend;
	using App.Model.Master;
	using App.Util;
	using App.View.Common;
	using BattleServer.Shared.Logic;
	using System;
	using UnityEngine;
	using UnityEngine.UI;

	public class GuildEventDamageListChildView : ListViewBase
	{
		[SerializeField]
		private Text damageText;

		[SerializeField]
		private Text playerNameText;

		[SerializeField]
		private Text levelText;

		[SerializeField]
		private Text lastLoginText;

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
			GuildEventDamage guildEventDamage = this.model as GuildEventDamage;
			Profile leader = guildEventDamage.leader;
			this.damageText.text = guildEventDamage.damage.ToString();
			this.playerNameText.text = leader.name;
			// The job master is looked up by the leader's jobId, and the level is appended after "
			// Lv.", giving the short name followed by e.g. " Lv.25".
			string shortName = MasterCacher<JobCacher, Job>.Instance().FindMasterFromID(leader.jobId).shortName;
			this.levelText.text = shortName + " Lv." + leader.level.ToString();
			// Only the second space-separated word of the label is shown, so the label is expected
			// to contain at least one space.
			string[] lastLoginLabel1 = UnityUtil.GetLastLoginLabel(guildEventDamage.insDate).Split(new char[]
			{
				' '
			});
			this.lastLoginText.text = lastLoginLabel1[1];
			this.avatarIcon.UpdateWidget(leader.avatar);
			this.avatarIcon.gameObject.transform.SetParent(this.avatarIcon.gameObject.transform);
		}
	}
}
