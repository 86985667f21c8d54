/*
 * Shows one explore mission in a list. UpdateWidget stores the model as an ExploreMission, finds
 * its master and stage, and fills the title, recommended level, remaining time, icon, new mark and
 * an optional feature icon. The first reward is shown through the reward item, and the grid is
 * repositioned last because the visibility of its children may have changed. SetSelected disables
 * the row's button when it is the selected row.
 */
namespace App.View.Mission
{
	using App.Model;
	using App.Model.Master;
	using App.Util;
	using App.View;
	using App.View.Common;
	using App.View.Common.Button;
	using BattleServer.Shared.Logic;
	using System;
	using System.Runtime.CompilerServices;
	using UnityEngine;

	public class AdventureMapListItem : ListViewBase
	{
		[SerializeField]
		private TextView title;
		[SerializeField]
		private RemainingTime remainingTime;
		[SerializeField]
		private TextView properLevel;
		[SerializeField]
		private AdventureRewardListItem reward;
		[SerializeField]
		private ButtonBase button;
		[SerializeField]
		private UIGrid grid;
		[SerializeField]
		private UISprite icon;
		[SerializeField]
		private UISprite isNew;
		[SerializeField]
		private UISprite epIcon;
		public ExploreMission item;

		public override void UpdateView()
		{
		}

		public override void UpdateWidget(ModelBase model)
		{
			if (model != null)
			{
				base.UpdateWidget(model);
				this.item = this.model as ExploreMission;
				ExploreMissionMaster master = Array.Find<ExploreMissionMaster>(Global.MasterService.missionExplore, a => a.id == this.item.master_id);
				Stage stage = MasterCacher<StageCacher, Stage>.Instance().FindFromID(master.stageId);
				this.title.text = master.name;
				// The colour code becomes argument 0 and the recommended level argument 1 of the
				// localized format.
				string str = App.Util.UnityUtil.ConvertToColorCode(TextViewSetting.GetFontColor(TextViewSetting.FontColor.LightYellow));
				this.properLevel.text = string.Format(Localization.Get("MissionLvCondition"), str, stage.recommendedLevel);
				this.remainingTime.gameObject.SetActive(this.item.IsTerm());
				if (this.item.IsTerm())
				{
					this.remainingTime.SetRemaingTime(this.item.term);
				}
				this.icon.atlas = master.GetAtlas();
				this.icon.spriteName = master.GetResourceFileName();
				this.isNew.gameObject.SetActive(this.item.is_new);
				// The feature icon is hidden first and shown again only when the master has a
				// positive featureId and that feature is found.
				this.epIcon.gameObject.SetActive(false);
				if (master.featureId > 0)
				{
					Feature feature = MasterCacher<FeatureCacher, Feature>.Instance().FindFromID(master.featureId);
					if (feature != null)
					{
						this.epIcon.gameObject.SetActive(true);
						this.epIcon.atlas = feature.GetEpAtlas();
						this.epIcon.spriteName = feature.epImage;
					}
				}
				this.reward.SetReward(this.item.rewards);
				this.grid.Reposition();
			}
		}

		public void SetSelected(bool selected)
		{
			this.button.buttonEnabledStatus = !selected;
			TextView componentInChildren = this.button.GetComponentInChildren<TextView>();
			// The text colour follows the button's buttonEnabled state as read after the status
			// change.
			componentInChildren.SetTextColor(this.button.buttonEnabled ? TextViewSetting.FontColor.White : TextViewSetting.FontColor.DimGray);
		}
	}
}
