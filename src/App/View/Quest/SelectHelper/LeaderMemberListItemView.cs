/*
 * Shows one row for a user status: avatar icon, nickname, current job name and job level. A
 * non-null model is first stored through the base class, and the row is then always redrawn from
 * the stored model. GetStatus returns the status last drawn.
 */
using UnityEngine;
using App.View.Common;
using App.Util;

namespace App.View.Quest.SelectHelper
{
	public class LeaderMemberListItemView : ListViewBase
	{
		[SerializeField]
		private AvatarIconView avatarIcon;
		[SerializeField]
		private TextView txtPlayerName;
		[SerializeField]
		private TextView txtJob;
		[SerializeField]
		private TextView txtLv;

		private Model.Users.UserStatus status;




		public override void UpdateView ()
		{

		}

		public override void UpdateWidget (App.Model.ModelBase model)
		{
			if (model != null) {
				base.UpdateWidget (model);
			}

			// Reads the base class's stored model, so a call with null redraws the previously set
			// status.
			status = this.model as Model.Users.UserStatus;

			txtPlayerName.text = status.nickname;
			txtJob.text = status.CurrentJob.Master.name;
			txtLv.text = status.CurrentJob.level.ToString ();
			avatarIcon.UpdateWidget (status.avatar);
		}

		public Model.Users.UserStatus GetStatus ()
		{
			return status;
		}
	}
}
