/*
 * Shows one bonus reward as an icon with a "name×quantity" label. SetReward hides the item for a
 * null or empty array. Otherwise it shows only the first bonus and appends a localized suffix when
 * more follow. The icon depends on the own user's avatar gender.
 */
using UnityEngine;
using App.Model;
using App.View.Common;

namespace App.View.Quest
{
	public class LabyrinthRewardListItem : ListViewBase
	{
		[SerializeField]
		private UnityEngine.UI.Text text;
		[SerializeField]
		private Image_NGUI icon;
		[SerializeField]
		private bool isEnableMakePixelPerfect = false;
		private BonusContent bonusContent;



		public override void UpdateView ()
		{

		}

		public int BonusContentId {
			get {
				return bonusContent.id;
			}
		}

		public override void UpdateWidget (ModelBase model)
		{
			// A null model leaves the previous icon and text in place.
			if (model == null) { return; }
			base.UpdateWidget (model);

			BonusContent bonus = model as BonusContent;
			this.bonusContent = bonus;
			// The text is cleared so the += below builds it fresh. For example, a bonus named
			// Potion with quantity 3 yields "Potion×3", and SetReward may append the suffix
			// afterwards.
			text.text = string.Empty;

			int gender = Global.UserService.OwnUser.status.avatar.gender;

			BonusContentIconProperty data = BonusContentIconProperty.CreateProperty (bonus, gender);
			this.SetIcon (data);
			text.text += data.name + "×" + bonus.quantity;
		}

		public void SetReward (BonusContent[] bonuses)
		{
			if (bonuses == null || bonuses.Length == 0) {
				gameObject.SetActive (false);
				return;
			}
			gameObject.SetActive (true);
			this.UpdateWidget (bonuses [0]);

			if (bonuses.Length > 1) {
				this.text.text += Localization.Get ("MissionRewardSuffix");
			}
		}

		private void SetIcon (BonusContentIconProperty property)
		{
			icon.atlas = property.atlas;
			icon.UpdateSprite (property.iconName);
			icon.gameObject.SetActive (true);
			// Pixel-perfect resizing is opt-in per item through the inspector flag.
			if (isEnableMakePixelPerfect) {
				icon.MakePixelPerfect ();
			}
		}
	}
}
