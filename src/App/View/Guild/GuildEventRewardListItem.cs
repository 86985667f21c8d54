/*
 * Shows one reward: an icon whose atlas and sprite are chosen for the content and the user's
 * avatar gender, and a text label. Currencies and experience show their quantity, some variants
 * add a bonus suffix or colour markup, and other content shows the item name, "×" and the
 * quantity. IsBonus either toggles a dedicated bonus label or appends bonus text. SetReward shows
 * the first of several bonuses with a suffix.
 */
namespace App.View.Guild
{
	using static App.Global;
	using App.Model;
	using App.View.Common;
	using BattleServer.Shared.Logic;
	using UnityEngine;
	using UnityEngine.UI;

	public class GuildEventRewardListItem : ListViewBase
	{
		[SerializeField]
		private Text text;

		[SerializeField]
		private Image_NGUI icon;

		[SerializeField]
		private Text bonusText;

		[SerializeField]
		private bool isEnableMakePixelPerfect;

		/// <summary>
		/// Must be set after UpdateWidget, which resets the text. Without a bonusText label, true
		/// appends the bonus text and false changes nothing.
		/// </summary>
		public bool IsBonus
		{
			set
			{
				if (this.bonusText)
				{
					this.bonusText.gameObject.SetActive(value);
				}
				else if (value)
				{
					this.text.text += Localization.Get("GuildMissionBonusText");
				}
			}
		}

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
			BonusContent bonusContent = model as BonusContent;
			this.text.text = string.Empty;
			// The icon chosen may differ by the user's avatar gender.
			int gender = UserService.OwnUser.status.avatar.gender;
			BonusContentIconProperty bonusContentIconProperty = BonusContentIconProperty.CreateProperty(bonusContent, gender);
			this.SetIcon(bonusContentIconProperty);
			BonusContentType type = bonusContent.type;
			// These types show only the number, with per-type and per-id additions after it.
			if (type == BonusContentType.lupi || type == BonusContentType.orb || type == BonusContentType.exp || type == BonusContentType.guild_exp || type == BonusContentType.guild_coin)
			{
				this.text.text = bonusContent.quantity.ToString();
				// guild_coin id 2 appends the bonus text, and id 3 wraps the number in colour
				// markup. id 4 appends the bonus text and wraps both in the markup. guild_exp id 2
				// gets only the markup, and exp or other ids stay plain.
				if (bonusContent.type == BonusContentType.guild_coin && bonusContent.id == 2)
				{
					this.text.text += Localization.Get("GuildMissionBonusText");
				}
				else if (bonusContent.type == BonusContentType.guild_coin && bonusContent.id == 3)
				{
					this.text.text = string.Format("[FF8000]{0}[-a]", this.text.text);
				}
				else if (bonusContent.type == BonusContentType.guild_coin && bonusContent.id == 4)
				{
					this.text.text += Localization.Get("GuildMissionBonusText");
					this.text.text = string.Format("[FF8000]{0}[-a]", this.text.text);
				}
				else if (bonusContent.type == BonusContentType.guild_exp && bonusContent.id == 2)
				{
					this.text.text = string.Format("[FF8000]{0}[-a]", this.text.text);
				}
				else if (bonusContent.type == BonusContentType.orb)
				{
					this.text.text += Localization.Get("Orb");
				}
				else if (bonusContent.type == BonusContentType.lupi)
				{
					this.text.text += Localization.Get("Lupi");
				}
			}
			else
			{
				// Appended to the cleared text, so a name "Potion" with quantity 3 gives
				// "Potion×3".
				this.text.text += bonusContentIconProperty.name + "×" + bonusContent.quantity;
			}
		}

		public void SetReward(BonusContent[] bonuses)
		{
			// A null or empty array hides the whole item.
			if (bonuses == null || bonuses.Length == 0)
			{
				base.gameObject.SetActive(false);
				return;
			}

			this.UpdateWidget(bonuses[0]);
			// Only the first bonus is shown; a localized suffix marks that there are more.
			if (bonuses.Length > 1)
			{
				this.text.text += Localization.Get("MissionRewardSuffix");
			}
		}

		private void SetIcon(BonusContentIconProperty property)
		{
			this.icon.atlas = property.atlas;
			this.icon.UpdateSprite(property.iconName);
			this.icon.gameObject.SetActive(true);
			// Resizes the icon to its sprite's native size when enabled in the inspector.
			if (this.isEnableMakePixelPerfect)
			{
				this.icon.MakePixelPerfect();
			}
		}
	}
}
