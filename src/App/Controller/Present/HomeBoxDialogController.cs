/*
 * Runs the home box dialog: two background textures load side by side while the chest and salary
 * slots fill from the treasure box service's lists. A tap on a slot opens either the release
 * confirm dialog (locked or still-running chest) or the result dialog (finished chest or salary).
 * Both child dialogs get DialogCloseEvent as their close callback, so closing them re-requests the
 * box list and refills the slots. closeDialogButton also acts as a busy flag: it is turned off
 * while a refresh or child dialog is pending, and ShowResultDialog refuses to run while it is off.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using App.Service;
using App.Util;
using App.Model.Chest;
using App.View.Quest;

namespace App.Controller.Present
{
	public class HomeBoxDialogController : DialogController
	{
		private const string backgroundId = "bg_time_treasure_001";

		[SerializeField] private UITexture backgroundUp;
		[SerializeField] private UITexture backgroundDown;
		
		[SerializeField] private ChestView[] chestViews;
		[SerializeField] private SalaryView[] salaryViews;

		override public IEnumerator OnLoad(ControllerRequest request)
		{
			CoroutineWrapper.BeginCoroutine(ShowTexture(backgroundUp), this);
			CoroutineWrapper.BeginCoroutine(ShowTexture(backgroundDown), this);
			// A salary whose endDate has passed counts as ready; if any exists, the list is
			// fetched from the server before the views are filled, otherwise the service's cached
			// lists are shown as they are.
			bool hasOpenSalary = System.Array.Exists(Global.TreasureboxService.salaryList, (Salary a) => HttpClient.ServerTimeNow >= a.endDate);
			yield return CoroutineWrapper.BeginCoroutine(UpdateList(hasOpenSalary), this);
		}
		override public IEnumerator OnUnload()
		{
			backgroundUp.mainTexture = null;
			backgroundDown.mainTexture = null;
			// Releases the chest resource slot that ShowTexture requested the background path on,
			// after both textures are detached.
			SyResourcesSlot.Instance.Chest.Destroy();
			yield return 0;
		}

		IEnumerator ShowTexture(UITexture background)
		{
			// Both backgrounds load the same bundle and texture name, e.g. the texture
			// bg_time_treasure_001_CP under the Offerwall path for this id.
			string textureName = string.Format("{0}_CP", backgroundId);
			string path = BattleServer.Shared.Util.Util.PathCombine("Offerwall", backgroundId);
			SyResourcesSlot.Instance.Chest.Request(path);
			yield return CoroutineWrapper.BeginCoroutine(
				Sy.Util.SyResources.Load(
				path, false,  (handle) =>
				{
					// The load callback can run after the dialog has gone, so the texture is
					// assigned only while the game object is still there.
					if(this.gameObject == null)
					{
						return;
					}
					//状態に合ったテクスチャを取得して設定
					var texture = handle.GetObject<Texture2D>(textureName, true);
					background.mainTexture = texture;
				}
			), this);
			yield return 0;
		}

		/// <summary>
		/// リストを表示レスト。
		/// </summary>
		private IEnumerator UpdateList(bool refresh = false)
		{
			// Slots are filled by index: a view past the end of the list gets SetData(null), and
			// entries past the number of views are not shown. For example, 3 chest views with 2
			// chests leave the third view empty.
			var service = Global.TreasureboxService;
			//Refresh時はごく短時間の通信断ボタン押下禁止
			if (refresh)
			{
				// Close is blocked only for the request itself; turning it back on also lets
				// ShowResultDialog accept taps again.
				closeDialogButton.buttonEnabled = false;
				yield return CoroutineWrapper.BeginCoroutine(service.RequestTreasureboxList(), this);
				closeDialogButton.buttonEnabled = true;
				
				//収納ボタンの更新
				var headerSideMenu = Global.SceneManager.GetCurrentPanel() as App.Controller.Quest.QuestTopPanelController;
				headerSideMenu.headerSideMenu.chestButton.ToShow();
			}
			for (int i = 0; i < chestViews.Length; ++i)
			{
				var chestView = chestViews[i];
				Chest chest = null;
				if (i < service.chestList.Length)
				{
					chest = service.chestList[i];
				}
				chestView.SetData(chest);
			}
			for (int i = 0; i < salaryViews.Length; ++i)
			{
				var salaryView = salaryViews[i];
				Salary salary = null;
				if (i < service.salaryList.Length)
				{
					salary = service.salaryList[i];
				}
				salaryView.SetData(salary);
			}
		}

		public void OnClickChest(GameObject chestObject)
		{
			var target = chestObject.GetComponent<ChestView>();

			// A locked (init) chest or a chest whose timer is still running goes to the confirm
			// dialog, which either places the box or offers to shorten it for orbs. A finished
			// chest is received directly.
			if (target.chest.status == Chest.ChestStatus.init || HttpClient.ServerTimeNow < target.chest.endDate)
			{
				closeDialogButton.buttonEnabled = false;
				// The confirm dialog keeps this callback and passes it on, so the list refreshes
				// whichever path it takes.
				DialogController.OnCloseStart closeEvent = DialogCloseEvent;
				var request = ControllerRequest.Create("chest", target.chest, "closeEvent", closeEvent);
				CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(
					SceneManager.Prefabs.HomeBoxReleaseConfirmDialog, request), this);
			}
			else
			{
				ShowResultDialog(target.chest.id, "chest");
			}
		}

		public void OnClickSalary(GameObject chestObject)
		{
			var target = chestObject.GetComponent<SalaryView>();

			// A salary that is still counting down ignores the tap.
			if (HttpClient.ServerTimeNow < target.salary.endDate)
			{
				return;
			}
			else
			{
				ShowResultDialog(target.salary.id, "salary");
			}
		}

		private void ShowResultDialog(int id,string type)
		{
			// Taps are ignored while any dialog is loading or while close is disabled, that is
			// while a refresh or a dialog opened from here is still pending.
			if (Global.SceneManager.dialogLoading || !this.closeDialogButton.buttonEnabled)
			{
				return;
			}
			this.closeDialogButton.buttonEnabled = false;
			DialogController.OnCloseStart closeEvent = DialogCloseEvent;
			// The type, "chest" or "salary", picks the receive request in the result dialog; a
			// request with no type makes that dialog shorten instead.
			var request = ControllerRequest.Create("id", id, "type", type, "closeEvent", closeEvent);
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(
				SceneManager.Prefabs.HomeBoxReleaseResultDialog, request), this);
		}

		public void DialogCloseEvent()
		{
			// Used as the close callback of both child dialogs; it always refreshes from the
			// server before refilling the slots.
			CoroutineWrapper.BeginCoroutine(UpdateList(true), this);
		}
	}
}
