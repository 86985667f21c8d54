/*
 * Shows the detail of one explore mission bound to this view. UpdateView finds the mission at the
 * bind path, looks up its master by master_id and the Stage by the master's stageId, and keeps the
 * stage and mission id for the click handlers. It then sets the status marks, the challenge
 * button, the texts, the remaining time, up to as many rewards as there are slots, and the
 * bulletin board badge. The challenge and bulletin board clicks act only while the dialog's close
 * button is enabled, and the challenge click disables it.
 */
namespace App.View.Mission
{
	using App.Controller;
	using App.Controller.Mission;
	using App.Controller.Quest;
	using App.Controller.WorldMap;
	using App.Model;
	using App.Model.Master;
	using App.Util;
	using App.View;
	using App.View.Common;
	using App.View.Common.Bind;
	using App.View.Common.Button;
	using BattleServer.Shared.Logic;
	using BattleServer.Shared.UnityWrap;
	using System;
	using UnityEngine;

	public class AdventureMapDetailView : BindSingleView
	{
		[SerializeField]
		private TextView level;
		[SerializeField]
		private TextView title;
		[SerializeField]
		private TextView description;
		[SerializeField]
		private TextView ap;
		[SerializeField]
		private RemainingTime remainingTime;
		[SerializeField]
		private ButtonBase challengeButton;
		[SerializeField]
		private AdventureRewardListItem[] rewards;
		[SerializeField]
		private GameObject[] statusMarks;
		[SerializeField]
		private float[] statusMarkPositions;
		[SerializeField]
		private TextView bulletinBoardCount;
		[SerializeField]
		private GameObject bulletinBoardBadge;
		private Stage stage;
		private int mapId;

		public override void UpdateView()
		{
			ExploreMission missionByPath = this.GetByPath(this.BindPath) as ExploreMission;
			if (missionByPath != null)
			{
				ExploreMissionMaster master = Array.Find<ExploreMissionMaster>(Global.MasterService.missionExplore, a => a.id == missionByPath.master_id);
				this.mapId = missionByPath.id;
				Stage stage = MasterCacher<StageCacher, Stage>.Instance().FindFromID(master.stageId);
				this.stage = stage;
				// Only marks 1 and 2 are set here; mark 0 keeps whatever state it already has.
				this.statusMarks[1].SetActive(stage.can_closed);
				this.statusMarks[2].SetActive(stage.continueCount == 0);
				// Active marks are packed from the first position: if only marks 0 and 2 are
				// active, mark 2 takes statusMarkPositions[1].
				int index = 0;
				foreach (GameObject mark in this.statusMarks)
				{
					if (mark.activeSelf)
					{
						mark.transform.localPosition = new Vector3(this.statusMarkPositions[index++], 0f, 0f);
					}
				}
				this.challengeButton.buttonEnabledStatus = true;
				// The button is re-enabled first, then disabled again only for stages that cannot
				// be closed while the quest lobby panel is current.
				if (!stage.can_closed && Global.SceneManager.GetCurrentPanel() is QuestLobbyPanelController)
				{
					this.challengeButton.buttonEnabledStatus = false;
				}
				this.level.text = stage.recommendedLevel.ToString();
				this.title.text = master.name;
				this.description.text = master.description;
				if (this.ap != null)
				{
					this.ap.text = stage.ap.ToString();
				}
				this.remainingTime.gameObject.SetActive(missionByPath.IsTerm());
				if (missionByPath.IsTerm())
				{
					this.remainingTime.SetRemaingTime(missionByPath.term);
				}
				// Slots past the mission's reward count are hidden: with 3 slots and 2 rewards,
				// the third slot is turned off.
				for (int i = 0; i < this.rewards.Length; i++)
				{
					this.rewards[i].gameObject.SetActive(missionByPath.rewards.Length > i);
					if (missionByPath.rewards.Length > i)
					{
						this.rewards[i].UpdateWidget(missionByPath.rewards[i]);
					}
				}
				if (Global.LoginBonusService.response != null)
				{
					this.bulletinBoardCount.text = Global.LoginBonusService.bulletinBoardCount.getCountValue(BulletinBoard.Type.stage, missionByPath.master_id.ToString());
					// The badge shows only when the count text is not empty.
					this.bulletinBoardBadge.SetActive(this.bulletinBoardCount.text != string.Empty);
				}
				else
				{
					this.bulletinBoardBadge.SetActive(false);
				}
			}
		}

		private void OnClickChallengeButton()
		{
			DialogController controller = this.GetController() as DialogController;
			// The close button's enabled state doubles as a guard: it is turned off before
			// selecting the stage, so a second tap does nothing.
			if (controller.closeDialogButton.buttonEnabled)
			{
				controller.closeDialogButton.buttonEnabled = false;
				IQuestProvider currentPanel = Global.SceneManager.GetCurrentPanel() as IQuestProvider;
				if (currentPanel == null)
				{
					// When the current panel is not a quest provider, only a log entry is written
					// and the close button stays disabled.
					DebugWrap.Log("Global.SceneManager.GetCurrentPanel = " + Global.SceneManager.GetCurrentPanel(), false);
				}
				else
				{
					currentPanel.OnSelectStage(this.stage, null, this.mapId);
				}
			}
		}

		private void OnClickBulletinBoard()
		{
			DialogController controller = this.GetController() as DialogController;
			if (controller.closeDialogButton.buttonEnabled)
			{
				// The dialog gets the stage type and the stage id as "type" and "target_id".
				ControllerRequest parameter = ControllerRequest.Create(new object[] { "type", BulletinBoard.Type.stage, "target_id", this.stage.id });
				CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.BulletinBoardDialog, parameter, true), null);
			}
		}

		/// <summary>
		/// Deletes through the map dialog controller using the mission id kept by UpdateView.
		/// </summary>
		private void OnClickDeleteButton()
		{
			(this.GetController() as AdventureMapDialogController).DeleteMissionMap(this.mapId);
		}
	}
}
