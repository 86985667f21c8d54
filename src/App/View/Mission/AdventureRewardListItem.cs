/*
 * Shows a single reward: SetIcon hides every icon and turns on the one for the bonus type, and
 * UpdateWidget writes the text. Currency-like types (lupi, orb, exp, guild exp, guild coin) show
 * only the quantity, with extra text or orange colour markup for some guild ids; every other type
 * shows the name and the quantity. SetReward takes a whole reward list, shows only the first entry
 * and appends a suffix when there are more. Several icons are optional and are null-checked
 * wherever they are used.
 */
namespace App.View.Mission
{
	using App.Model;
	using App.Model.Master;
	using App.View;
	using App.View.Common;
	using BattleServer.Shared.Logic;
	using UnityEngine;

	public class AdventureRewardListItem : ListViewBase
	{
		[SerializeField]
		private TextView text;
		[SerializeField]
		private UnityEngine.GameObject itemIcon;
		[SerializeField]
		private SpriteView epIcon;
		[SerializeField]
		private SpriteView artifactIcon;
		[SerializeField]
		private UnityEngine.GameObject lupiIcon;
		[SerializeField]
		private UnityEngine.GameObject orbIcon;
		[SerializeField]
		private UnityEngine.GameObject expIcon;
		[SerializeField]
		private UnityEngine.GameObject mileageIcon;
		[SerializeField]
		private UnityEngine.GameObject guildExpIcon;
		[SerializeField]
		private UnityEngine.GameObject guildCoinIcon;
		[SerializeField]
		private UnityEngine.GameObject tokenIcon;

		public override void UpdateView()
		{
		}

		public override void UpdateWidget(ModelBase model)
		{
			if (model != null)
			{
				base.UpdateWidget(model);
				BonusContent content = model as BonusContent;
				BonusContentIconProperty property = BonusContentIconProperty.CreateProperty(content, 9);
				this.SetIcon(content);
				// Currency types show a bare number; all other types fall to the else branch, so
				// an item named "Potion" with quantity 2 reads "Potion×2".
				if ((((content.type == BonusContentType.lupi) || (content.type == BonusContentType.orb)) || ((content.type == BonusContentType.exp) || (content.type == BonusContentType.guild_exp))) || (content.type == BonusContentType.guild_coin))
				{
					this.text.text = content.quantity.ToString();
					// For guild coins, id 2 appends the bonus text, id 3 wraps the number in
					// orange markup (100 becomes "[FF8000]100[-a]"), and id 4 does both, with the
					// suffix added first so it sits inside the colour tags; guild exp id 2 is
					// coloured orange.
					if ((content.type == BonusContentType.guild_coin) && (content.id == 2))
					{
						this.text.text += Localization.Get("GuildMissionBonusText");
					}
					else if ((content.type == BonusContentType.guild_coin) && (content.id == 3))
					{
						this.text.text = string.Format("[FF8000]{0}[-a]", this.text.text);
					}
					else if ((content.type == BonusContentType.guild_coin) && (content.id == 4))
					{
						this.text.text += Localization.Get("GuildMissionBonusText");
						this.text.text = string.Format("[FF8000]{0}[-a]", this.text.text);
					}
					else if ((content.type == BonusContentType.guild_exp) && (content.id == 2))
					{
						this.text.text = string.Format("[FF8000]{0}[-a]", this.text.text);
					}
				}
				else
				{
					this.text.text = property.name + "×" + content.quantity;
				}
			}
		}

		public void SetReward(BonusContent[] bonuses)
		{
			// A null or empty list hides the whole item instead of leaving old content on screen.
			if ((bonuses == null) || (bonuses.Length == 0))
			{
				base.gameObject.SetActive(false);
			}
			else
			{
				base.gameObject.SetActive(true);
				this.UpdateWidget(bonuses[0]);
				if (bonuses.Length > 1)
				{
					// With 3 bonuses, only the first is shown and the suffix marks that there are
					// more.
					this.text.text = this.text.text + Localization.Get("MissionRewardSuffix");
				}
			}
		}

		private void SetIcon(BonusContent bonus)
		{
			// Every icon is hidden before the switch so that only one remains visible; bonus types
			// without a case show no icon.
			this.itemIcon.SetActive(false);
			this.epIcon.gameObject.SetActive(false);
			this.lupiIcon.SetActive(false);
			this.orbIcon.SetActive(false);
			this.expIcon.SetActive(false);
			if (this.mileageIcon != null)
			{
				this.mileageIcon.SetActive(false);
			}
			if (this.guildExpIcon != null)
			{
				this.guildExpIcon.SetActive(false);
			}
			if (this.guildCoinIcon != null)
			{
				this.guildCoinIcon.SetActive(false);
			}
			if (this.tokenIcon != null)
			{
				this.tokenIcon.SetActive(false);
			}
			this.artifactIcon.gameObject.SetActive(false);
			switch (bonus.type)
			{
				case BonusContentType.lupi:
					this.lupiIcon.SetActive(true);
					break;

				case BonusContentType.artifact:
					this.artifactIcon.gameObject.SetActive(true);
					// The sprite is chosen from the position of the artifact master found by the
					// bonus id.
					this.artifactIcon.SetSprite(Artifact.GetArtifactPositionSpriteName(MasterCacher<ArtifactCacher, Artifact>.Instance().FindFromID(bonus.id).position));
					break;

				case BonusContentType.item:
				case BonusContentType.rune:
				case BonusContentType.gacha_ticket:
				case BonusContentType.item_bundle:
				case BonusContentType.map:
					this.itemIcon.SetActive(true);
					break;

				case BonusContentType.orb:
					this.orbIcon.SetActive(true);
					break;

				// Without an assigned mileage icon, the generic item icon is used.
				case BonusContentType.mileage:
					if (this.mileageIcon != null)
					{
						this.mileageIcon.SetActive(true);
					}
					else
					{
						this.itemIcon.SetActive(true);
					}
					break;

				case BonusContentType.ep:
				{
					// EP icons use the current user's avatar gender for their atlas and sprite.
					BonusContentIconProperty property = BonusContentIconProperty.CreateProperty(bonus, Global.UserService.OwnUser.avatar.gender);
					this.epIcon.atlas = property.atlas;
					this.epIcon.spriteName = property.iconName;
					this.epIcon.gameObject.SetActive(true);
					break;
				}

				case BonusContentType.exp:
					this.expIcon.SetActive(true);
					break;

				// Guild coin, token and guild exp show no icon at all when their optional icon is
				// not assigned.
				case BonusContentType.guild_coin:
					if (this.guildCoinIcon != null)
					{
						this.guildCoinIcon.SetActive(true);
					}
					break;

				case BonusContentType.token:
					if (this.tokenIcon != null)
					{
						this.tokenIcon.SetActive(true);
					}
					break;

				case BonusContentType.guild_exp:
					if (this.guildExpIcon != null)
					{
						this.guildExpIcon.SetActive(true);
					}
					break;
			}
		}
	}
}
