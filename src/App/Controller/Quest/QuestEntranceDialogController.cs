/*
 * Entrance dialog for quest modes. OnLoad sets the random-match, weekly, labyrinth and map buttons
 * from world status and the content-lock flag, and shows the event button only while a
 * collaboration is running. Every click handler returns early while a dialog is loading, then
 * closes the dialog. Most handlers then ask the current QuestTopPanelController to open the world
 * map at a chosen stage id; the labyrinth handler loads the labyrinth panel instead.
 */
using BattleServer.Shared.Logic;
using App.Model.Quest;
using System;
using System.Collections.Generic;
using System.Collections;
using App.Util;
using App.Model.Master;
using App.View;
using App.View.Common.Button;
using App.Service;

namespace App.Controller.Quest
{
	using Area = App.Model.Quest.Area;
	using Stage = App.Model.Master.Stage;
	using World = App.Model.Quest.World;
	public class QuestEntranceDialogController : EntranceDialogController
	{
		[UnityEngine.SerializeField]
		private ButtonBase randomMatchingButton;
		[UnityEngine.SerializeField]
		private ButtonBase weekButton;
		[UnityEngine.SerializeField]
		private ButtonBase eventButton;
		[UnityEngine.SerializeField]
		private ButtonBase labyrinthButton;
		[UnityEngine.SerializeField]
		private ButtonBase mapButton;
		[UnityEngine.SerializeField]
		AutoCreateObject effect;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			randomMatchingButton.buttonEnabledStatus = CanGoWorld(1001);
			// The weekly button needs its world to be reachable and also the weekly lock rule to
			// pass; with contents_lock off, only the world check matters.
			weekButton.buttonEnabledStatus = CanGoWorld(Model.Master.World.WEEK_MAP_WORLD_ID_1) && CanOpenWeeklyTab();
			eventButton.gameObject.SetActive(Global.FeatureService.IsInCollabo());

			if (effect.gameObject.GetActive()) effect.Create(UnityEngine.Vector3.zero);

			labyrinthButton.buttonEnabledStatus = CanGoWorld(Model.Master.World.LABYRINTH_WORLD_ID_1) && CanOpenLabyrinthTab();

			mapButton.buttonEnabledStatus = CanOpenMapTab();

			yield return 0;
		}

		public void RandomMatchingButtonClick()
		{
			if (Global.SceneManager.dialogLoading) {
				return;
			}

			Close();

			questTopPanelController.ShowWorldMapDialogByStageId(Stage.RANDOMMATCH_STAGE_ID, false, false);
		}

		public void WeekButtonClick()
		{
			if (Global.SceneManager.dialogLoading) {
				return;
			}

			// Takes the first area group of the weekly world, keeps the areas that match the
			// current server time, and uses the first stage of the first remaining area. This
			// assumes the world, a matching area and a stage all exist.
			World weekWorld = Array.Find(
				Global.QuestService.worlds, 
				(World a) => a.world_id == Model.Master.World.WEEK_MAP_WORLD_ID_1);

			Area[] areas = weekWorld.area_groups[0].areas;
			areas = WeeklyQuest.FindTodaysArea(areas, HttpClient.ServerTimeNow);
			Area weekArea = areas[0];
			var stageId = weekArea.stages[0].stage_id;
			// Close runs only after the stage lookup, unlike the other handlers, which close
			// first.
			Close();

			questTopPanelController.ShowWorldMapDialogByStageId(stageId, false, false);
		}

		/// <summary>
		/// Same rule as the equipment dialog: an unloaded list, an unknown id or a closed world
		/// means false.
		/// </summary>
		private bool CanGoWorld(int id)
		{
			if (Global.QuestService.worlds == null) {
				return false;
			}

			World world = Array.Find(
				Global.QuestService.worlds,
				(World a) => a.world_id == id);

			if (world == null || world.status == App.Model.Quest.World.WorldStatusType.closed) {
				return false;
			} else {
				return true;
			}
		}

		public void MapButtonClick()
		{
			if (Global.SceneManager.dialogLoading) {
				return;
			}

			Close();

			questTopPanelController.ShowWorldMapDialogByStageId(
				MasterCacher<StageCacher, Stage>.Instance().FirstAdventureMapStage().id,
				false,
				false
			);
		}

		public void LabyrinthButtonClick()
		{
			if (Global.SceneManager.dialogLoading) {
				return;
			}

			Close();

			CoroutineWrapper.BeginCoroutine(
				Global.SceneManager.LoadPanel(Util.SceneManager.Panel.LabyrinthTopPanel),
				null);
		}

		/// <summary>
		/// Looked up again on every access; this is null when the current panel is not a
		/// QuestTopPanelController.
		/// </summary>
		private QuestTopPanelController questTopPanelController
		{
			get
			{
				return Global.SceneManager.GetCurrentPanel() as QuestTopPanelController;
			}
		}

		public void StoryButtonClick()
		{
			if (Global.SceneManager.dialogLoading) {
				return;
			}

			Close();

			// Stage id 0 is also the value CollaborationButtonClick uses when no collaboration is
			// running.
			questTopPanelController.ShowWorldMapDialogByStageId(0, false, false);
		}

		public void CollaborationButtonClick()
		{
			if (Global.SceneManager.dialogLoading) {
				return;
			}

			Close();

			int stageId = 0;
			Feature currentCollaboration = Global.FeatureService.GetCurrentCollaboration();
			if (currentCollaboration != null) {
				stageId = currentCollaboration.stageId;
			}

			questTopPanelController.ShowWorldMapDialogByStageId(stageId, false, false);
		}

		/// <summary>
		/// With contents_lock off the map is always open; otherwise it needs world 3. The weekly
		/// and labyrinth checks follow the same pattern with worlds 5 and 7.
		/// </summary>
		private bool CanOpenMapTab()
		{          
			return !Global.UserService.OwnUser.privacyData.contents_lock || CanGoWorld(3);
		}

		//週間クエストのボタン
		private bool CanOpenWeeklyTab()
		{
			return !Global.UserService.OwnUser.privacyData.contents_lock || CanGoWorld(5);
		}

		//迷宮クエストのボタン
		private bool CanOpenLabyrinthTab()
		{
			return !Global.UserService.OwnUser.privacyData.contents_lock || CanGoWorld(7);
		}
	}
}
