/*
 * Shared base for feature quest result screens. EpUnit picks the unit appended to point figures.
 * SetNextReward fills the next reward icon, name and point label. SetLogoImage loads the logo
 * texture for the current feature id; subclasses call these helpers from their own OnLoad.
 */
using UnityEngine;
using BattleServer.Shared.Message;
using App.Util;
using App.View.Common;
using App.Model;
using Sy;

namespace App.Controller.Event
{
	public class FeatureQuestEventController : QuestEventController
	{
		[SerializeField]
		private BonusContentView nextRewardIconView;
		[SerializeField]
		private TextView nextRewardName;
		[SerializeField]
		private TextView nextRewardEp;
		[SerializeField]
		private UITexture logo;
		
		protected string EpUnit
		{
			get
			{
				// "buster" gives "pt"; every other sub_type, maze and retrieval included, gets the
				// localized "ItemUnit" text.
				switch (Global.FeatureService.CurrentFeature.sub_type)
				{
					case ("buster"):
						return "pt";
					case ("maze"):
					case ("retrieval"):
						return Localization.Get("ItemUnit");
					default:
						return Localization.Get("ItemUnit");
				}
			}
		}
		protected void SetNextReward(BonusContent content, int nextEp = 0)
		{
			// If any view is unassigned or content is null, the whole update is skipped and the
			// previous texts stay.
			if (this.nextRewardIconView == null
				|| this.nextRewardName == null
				|| this.nextRewardEp == null
				|| content == null
			   )
			{
				return;
			}
			this.nextRewardIconView.isEquipmentArtifact = false;
			this.nextRewardIconView.content = content;

			// These types show the name alone. Other types append the quantity, so a name X with
			// quantity 3 becomes "X×3".
			if (content.type == BonusContentType.lupi
				|| content.type == BonusContentType.orb
				|| content.type == BonusContentType.orb_additional
				|| content.type == BonusContentType.random)
			{
				this.nextRewardName.text = string.Format("{0}", this.nextRewardIconView.bonusContentName);
			}
			else
			{
				this.nextRewardName.text = string.Format("{0}×{1}", this.nextRewardIconView.bonusContentName, content.quantity);
			}
			// nextEp defaults to 0, which shows as "0" followed by the unit.
			this.nextRewardEp.text = string.Format("{0}{1}", nextEp, this.EpUnit);
		}
		protected void SetLogoImage()
		{
			if (this.logo == null)
			{
				return;
			}
			// For example, feature id 12 gives "feature_logo_12", combined with "Feature" into the
			// load path.
			string textureName = "feature_logo_" + Global.FeatureService.CurrentFeatureId;
			string path = BattleServer.Shared.Util.Util.PathCombine("Feature", textureName);
			SySingleton<SyResourcesSlot>.Instance.FeatureLogo.Request(path, false);
			// Loading finishes in the callback, so the logo can appear after OnLoad returns; a
			// texture that is not found leaves the logo unchanged.
			Sy.Util.SyResources.LoadRequest(path, false, handle =>
			                                {
				Texture2D texture = handle.GetObject<Texture2D>(textureName);
				if (texture != null)
				{
					this.logo.SetTexture(path, textureName, false, texture);
				}
			});
		}
	}
}
