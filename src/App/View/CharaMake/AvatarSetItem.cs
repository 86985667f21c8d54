/*
 * One entry in an avatar set list: shows the set's avatar, toggles a selection effect through
 * Selected and reports clicks to SelectFaceTabController.
 */
using UnityEngine;
using App.Controller.CharaMake;
using App.Model;
using App.View.Common;
using App.Model.Master;

namespace App.View.CharaMake
{
	/// <summary>
	/// アバターセットリストの中身
	/// </summary>
	public class AvatarSetItem : ListViewBase
	{
		[SerializeField]
		AvatarIconView avatarIconView;
		[SerializeField]
		SpriteView selectedEffect;

		private bool selected_;
		public bool Selected
		{
			get
			{
				return selected_;
			}
			// The effect object is optional; without it Selected only stores the flag.
			set
			{
				selected_ = value;
				if(selectedEffect!=null)selectedEffect.gameObject.SetActive(value);
			}
		}

		public override void UpdateWidget(ModelBase model)
		{
			base.UpdateWidget (model);
			var avatarSet = model as AvatarSet;
			// base.UpdateWidget runs even for a null model; only the avatar update is skipped.
			if( model == null )
			{
				return;
			}
			this.avatarIconView.UpdateWidget(avatarSet.avatar);
		}

		public void OnClick()
		{
			var controller = GetController() as SelectFaceTabController;
			controller.OnClickAvatarSet(model as AvatarSet);
		}
	}
} // namespace
