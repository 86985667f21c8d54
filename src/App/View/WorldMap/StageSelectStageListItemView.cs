/*
 * Shows one stage row of the stage select list, as either a story entry or a battle entry
 * depending on the stage master's mode. UpdateWidget looks up the stage and area masters, fills
 * the matching block and shows the new marker. It also dims and disables the row when the list
 * serves the quest lobby and the stage's can_closed is false, and sets a bulletin board badge.
 * Start hides both blocks if no master has been set yet and gives both background sprites the
 * atlas for the current sprite name.
 */
using App.Controller.Quest;
using App.Controller.WorldMap;
using App.Model;
using static App.Model.BulletinBoard;
using App.Model.Master;
using App.Model.Quest;
using App.Util;
using App.View.Common;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Model;
using System;
using UnityEngine;

namespace App.View.WorldMap
{
	public class StageSelectStageListItemView : ListViewBase
	{	
		[SerializeField] private GameObject newSpr;
		[SerializeField] private TextView battleTitle;
		[SerializeField] private TextView storyTitle;
		[SerializeField] private TextView ap;
		[SerializeField] private TextView battleText;
		[SerializeField] private TextView stageNo;
		[SerializeField] private TextView storyNo;
		[SerializeField] private GameObject Contents_Story;
		[SerializeField] private GameObject Contents_Battle;
		[SerializeField] private GameObject isSinglePlay;
		[SerializeField] private GameObject isMultiPlay;
		[SerializeField] private GameObject enableContinue;
        [SerializeField] private UIButtonAnimation btn_Story;
        [SerializeField] private UIButtonAnimation btn_Battle;
        [SerializeField] private UISprite apIcon;
        [SerializeField] private TextView bulletinBoardCount;
        [SerializeField] private GameObject bulletinBoardBadge;
        [SerializeField] private UISprite bgImg;
        [SerializeField] private UISprite bgImg_Story;

        public App.Model.Master.Stage Master { get; protected set; }

		/// <summary>
		/// Start can run before UpdateWidget has set a master; the blocks are hidden and reset to
		/// the origin until then.
		/// </summary>
		public override void Start () {
			if (this.Master == null)
			{
				this.Contents_Story.SetActive (false);
				this.Contents_Battle.SetActive (false);
				Contents_Battle.transform.localPosition = Vector3.zero;
				Contents_Story.transform.localPosition = Vector3.zero;
			}
			base.Start ();

            // UpdateWidget later changes only bgImg's sprite name, so the atlas chosen here stays
            // in use.
            UIAtlas atlas = App.Model.Master.Stage.iconAtlasList.GetAtlas(bgImg.spriteName);
            bgImg.atlas = atlas;
            bgImg_Story.atlas = atlas;
		}

		public App.Model.Quest.Stage stage { get; protected set; }

        /// <summary>
        /// Left empty so the base Start and dispatcher notifications do not redraw the row; content
        /// comes only from UpdateWidget.
        /// </summary>
        public override void UpdateView()
        {

        }

        public override void UpdateWidget(ModelBase model)
        {
            if (model != null)
            {
                this.stage = model as App.Model.Quest.Stage;
                this.Master = MasterCacher<StageCacher, Model.Master.Stage>.Instance().FindFromID(this.stage.stage_id);
                var m_area = MasterCacher<AreaCacher, Model.Master.Area>.Instance().FindFromID(this.Master.area_id);

                if (this.Master.mode == QuestMode.scenario)
                {
                    this.Contents_Story.SetActive(true);
                    this.Contents_Story.transform.localPosition = Vector3.zero;
                    this.Contents_Battle.SetActive(false);
                    this.storyTitle.text = this.Master.name;
                    // The localized format receives the area number and then the stage number.
                    this.storyNo.text = string.Format (Localization.Get ("SelectStageDialog_StoryNo"), m_area.number, this.Master.number);
                }
                else
                {
                    this.Contents_Story.SetActive(false);
                    this.Contents_Battle.SetActive(true);
                    this.Contents_Battle.transform.localPosition = Vector3.zero;
                    this.battleTitle.text = this.Master.name;
                    // Stages marked IsInfinity show an AP cost of 0 in red.
                    this.ap.SetTextColor((Master.IsInfinity) ? TextViewSetting.FontColor.Red : TextViewSetting.FontColor.White);
                    this.ap.text = Master.IsInfinity ? "0" : this.Master.ap.ToString();
					this.stageNo.text = string.Format(Localization.Get ("SelectStageDialog_StageNo"), m_area.number, this.Master.number);
					this.isMultiPlay.SetActive (this.Master.can_closed);
					this.enableContinue.SetActive ( this.Master.continueCount == 0);
					// The continue marker sits at x 30 when the multiplay icon is shown, otherwise
					// at -25.
					var p = enableContinue.transform.localPosition;
					p.x = Master.can_closed ? 30 : -25;
					this.enableContinue.transform.localPosition = p;
				}

				this.newSpr.SetActive(this.stage.isNew);

                var selectStage = GetController() as StageSelectController;
                // True only when this row's controller is a StageSelectController whose
                // questProvider is the quest lobby panel; no controller counts as false.
                var isOutQuest = selectStage == null ? false : selectStage.questProvider is QuestLobbyPanelController;
                var isGrey = isOutQuest && !this.Master.can_closed;
                // Only active widgets are found here, so blocks hidden above keep whatever alpha
                // they had.
                var widgets = gameObject.GetComponentsInChildren<UIWidget>();
                foreach(var widget in widgets) {
                    widget.alpha = isGrey ? 0.5f : 1f;
                }
                this.btn_Battle.isEnabled = !isGrey;
                this.btn_Story.isEnabled = !isGrey;

                this.battleText.text = isOutQuest ? Localization.Get ("SelectStageDialog_Decide") : Localization.Get ("SelectStageDialog_Battle");

                if (Global.LoginBonusService.response != null)
                {
                    // The badge shows only when the count text for this stage is not empty;
                    // without a login bonus response it is hidden and the text is left as it was.
                    this.bulletinBoardCount.text = Global.LoginBonusService.bulletinBoardCount.getCountValue(App.Model.BulletinBoard.Type.stage, stage.stage_id.ToString());
                    this.bulletinBoardBadge.SetActive(this.bulletinBoardCount.text != string.Empty);
                }
                else
                {
                    this.bulletinBoardBadge.SetActive(false);
                }

                bgImg.spriteName = Master.bgImg;
	            base.UpdateWidget(model);
            }
        }
	}
}
