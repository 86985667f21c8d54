/*
 * Shows one login bonus entry. UpdateWidget builds the icon properties from the BonusContent and
 * the user's avatar gender, then fills the icon, name and quantity, skipping any of them that is
 * not assigned. SetName and SetFormatLavel let the caller overwrite the name or fill the format
 * label afterwards.
 */
namespace App.View.LoginBonus
{
	using App.Model;
	using App.Service;
	using App.View;
	using App.View.Common;
	using UnityEngine;
	using UnityEngine.UI;

	public class LoginBonusChildView : ListViewBase
	{
		[SerializeField]
		private Image_NGUI icon;
		[SerializeField]
		private Text name;
		[SerializeField]
		private Text quantity;
		[SerializeField]
		private Text formatLabel;
		public UnityEngine.GameObject select;
		public UnityEngine.GameObject close;
		public UnityEngine.GameObject special;
		[HideInInspector]
		public LoginBonusService.Bonus bonus;

		public override void UpdateWidget(ModelBase model)
		{
			BonusContent content = model as BonusContent;
			int gender = Global.UserService.OwnUser.status.avatar.gender;
			BonusContentIconProperty property = BonusContentIconProperty.CreateProperty(content, gender);
			if (this.icon != null)
			{
				this.icon.atlas = property.atlas;
				this.icon.UpdateSprite(property.iconName);
				this.icon.MakePixelPerfect();
				if (content.type == BonusContentType.artifact)
				{
					// Artifact icons are enlarged by 1.6 after the pixel-perfect sizing, so the
					// extra scale applies on top of the sprite's natural size.
					this.icon.transform.localScale *= 1.6f;
				}
			}
			if (this.name != null)
			{
				this.name.text = property.name;
			}
			if (this.quantity != null)
			{
				// A quantity of 3 is shown as "×3".
				this.quantity.text = "×" + content.quantity;
			}
		}

		public void SetFormatLavel(params object[] args)
		{
			// The label's current text is used as the format string, so the placeholders are
			// replaced on the first call and later calls format the already filled text.
			this.formatLabel.text = string.Format(this.formatLabel.text, args);
		}

		public void SetName(string value)
		{
			this.name.text = value;
		}
	}
}
