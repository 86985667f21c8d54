/*
 * Entrance dialog for the equipment menu. OnLoad enables or disables the enhance and rune buttons
 * using the content-lock flag and world status. Each click handler closes this dialog, then starts
 * a coroutine that opens either the evolve-list dialog or the package-synthesize dialog, sometimes
 * with a one-entry request that selects a mode. Every handler returns early while the scene
 * manager is already loading a dialog, so a fast double tap cannot open two dialogs.
 */
using UnityEngine;
using System.Collections;
using System;
using App.Util;

namespace App.Controller.Quest
{
	public class PropertyEntranceDialogController : EntranceDialogController {
		[SerializeField]
		private App.View.Common.Button.ButtonBase enhanceButton;
		[SerializeField]
		private App.View.Common.Button.ButtonBase runebtton;

		/// <summary>
		/// Both buttons use the same unlock rule, so they are always enabled or disabled together;
		/// the coroutine yields once and ends.
		/// </summary>
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			enhanceButton.buttonEnabledStatus = CanOpenEnhanceTab();
			runebtton.buttonEnabledStatus = CanOpenRuneTab();

			yield return 0;
		}

		public void ListButtonClick(){
			if (Global.SceneManager.dialogLoading) {
				return;
			}

			Close();

			CoroutineWrapper.BeginCoroutine(
				Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.EquipmentEvolveListDialog),
				null);
		}

		public void EnhanceButtonClick(){
			if (Global.SceneManager.dialogLoading) {
				return;
			}

			Close();

			// This opens the same list dialog as ListButtonClick but adds an "IsEnhance" = true
			// entry; the evolve and sell handlers differ only in the key.
			var request = ControllerRequest.Create(new object[]{
				 "IsEnhance", true
			});
			CoroutineWrapper.BeginCoroutine(

				Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.EquipmentEvolveListDialog,request),
				null);
		}

		public void EvolveButtonClick(){
			if (Global.SceneManager.dialogLoading) {
				return;
			}

			Close();

			var request = ControllerRequest.Create(new object[]{
				"IsEvolve", true
			});
			CoroutineWrapper.BeginCoroutine(

				Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.EquipmentEvolveListDialog,request),
				null);
		}

		public void SynthesizeButtonClick(){
			if (Global.SceneManager.dialogLoading) {
				return;
			}

			Close();


			//合成状態へ移行する
			if(CanOpenEnhanceTab()){
				CoroutineWrapper.BeginCoroutine(
					Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.EquipmentPackageSynthesizeDialog),
					null);
			}
		}

		public void RuneButtonClick(){
			if (Global.SceneManager.dialogLoading) {
				return;
			}

			Close();

			var request = ControllerRequest.Create(new object[]{
				"IsRune", true
			});
			CoroutineWrapper.BeginCoroutine(
				Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.EquipmentPackageSynthesizeDialog,request),
				null);
		}

		public void SellButtonClick()
		{
			if (Global.SceneManager.dialogLoading) {
				return;
			}
			Close();
			var request = ControllerRequest.Create(new object[]{
				"SellDialog",true
			});
			CoroutineWrapper.BeginCoroutine(
				Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.EquipmentEvolveListDialog,request),
				null);
		}



		/// <summary>
		/// Returns false when the world list is not loaded, when no world has this id, or when the
		/// matching world is closed; any other status counts as reachable.
		/// </summary>
		private bool CanGoWorld(int id)
		{
			if (Global.QuestService.worlds == null) {
				return false;
			}

			App.Model.Quest.World world = Array.Find(
				Global.QuestService.worlds,
				(App.Model.Quest.World a) => a.world_id == id);

			if (world == null || world.status == App.Model.Quest.World.WorldStatusType.closed) {
				return false;
			} else {
				return true;
			}
		}
		
		/// <summary>
		/// With contents_lock off this is always true; with it on, the tab opens only once world 6
		/// is reachable.
		/// </summary>
		private bool CanOpenEnhanceTab()
		{
			return !Global.UserService.OwnUser.privacyData.contents_lock || CanGoWorld(6);
		}

		private bool CanOpenRuneTab()
		{
			return !Global.UserService.OwnUser.privacyData.contents_lock || CanGoWorld(6);
		}
	}
}
