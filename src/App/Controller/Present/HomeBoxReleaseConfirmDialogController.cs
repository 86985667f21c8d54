/*
 * Confirms an action on the chest passed in the request. A locked chest gets the placing view; any
 * other chest gets an orb price for shortening its remaining time. The price is worked out once at
 * load, and going on to the result dialog first checks the user's current orbs and offers the shop
 * if they fall short. The close callback from the box dialog is kept, so the box list refreshes
 * after either path.
 */
using UnityEngine;
using System.Collections;
using SceneManager = App.Util.SceneManager;
using CoroutineWrapper = App.Util.CoroutineWrapper;
using App.Util;
using App.Service;
using App.Model.Chest;
using App.View.Common;
using App.View.Quest;

namespace App.Controller.Present
{
	public class HomeBoxReleaseConfirmDialogController : DialogController
	{
		[SerializeField]private ChestView chestView;

		[SerializeField]private TextView title;	// タイトル
		[SerializeField]private TextView costOrb;	// オーブ
		[SerializeField]private TextView possessionOrb;	// 所持オーブ
		[SerializeField]private GameObject initBox;	// 箱ロック時
		[SerializeField]private GameObject openBox;	// 箱開封時

		/// <summary>
		/// The shorten price; it is set only in the shorten branch of OnLoad and stays 0 for a
		/// locked chest.
		/// </summary>
		private int cost;

		private DialogController.OnCloseStart _closeEvent;

		override public IEnumerator OnLoad(ControllerRequest request)
		{
			var chestModel = request.Get<Chest>("chest");
			_closeEvent = request.Get<DialogController.OnCloseStart>("closeEvent");
			chestView.SetData(chestModel);

			/* 
			 * オーブ消費を用いて”時間を進める”か新たに設置(ロック)するかのダイアログを表示する処理
			 */
			// 箱をロック(設置)する時
			if (chestModel.status == Chest.ChestStatus.init)
			{
				title.text = Localization.Get("OpenChestConfirmTitle");
				initBox.SetActive(true);
				openBox.SetActive(false);
			}
			// 決まった時間を短縮する時
			else
			{
				title.text = Localization.Get("OpenChestConfirmShortenTitle");
				initBox.SetActive(false);
				openBox.SetActive(true);
				possessionOrb.text = string.Format(Localization.Get("PossessionOrb"), Global.UserService.OwnUser.orb);
				// Remaining time is counted from the later of now and the start date, so a chest
				// that has not started is priced at its full length. With start 10:00 and end
				// 12:00, now 9:30 gives 120 minutes and now 11:00 gives 60.
				var timeSpan = chestModel.endDate - (HttpClient.ServerTimeNow > chestModel.startDate ? HttpClient.ServerTimeNow : chestModel.startDate);
				cost = Orb.GetOrbByTime((float)timeSpan.TotalMinutes);
				costOrb.text = cost.ToString();
			}
			yield break;
		}

		private IEnumerator OpenBox()
		{
			// The callback is set before the unlock request, so the Close below runs it and the
			// box list is refreshed after the unlock.
			onCloseStart = _closeEvent;
			yield return CoroutineWrapper.BeginCoroutine(
				Global.TreasureboxService.RequestTreasureboxUnlock(chestView.chest.id), this);
			Close();
		}

		private void ShowResultDialog()
		{
			if (Global.SceneManager.dialogLoading)
			{
				return;
			}
			//オーブが足りなかったらアウト
			if(cost > Global.UserService.OwnUser.orb)
			{
				// The callback given here opens the shop dialog so the user can buy orbs.
				CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog("ShopDialogFailedTitle", "ShopDialogFailedNote", "OK", "Cancel"
					, () => { return Global.SceneManager.ShowDialog(SceneManager.Prefabs.ShopDialog); }
				), this);
				return;
			}
			
			//解放報酬リストダイアログを表示
			// No type is sent, which makes the result dialog run the shorten request; the result
			// dialog gets the close event, so the box list refreshes after the shorten.
			var request = ControllerRequest.Create("id", chestView.chest.id, "closeEvent", _closeEvent);
			// The result dialog is started without tying it to this controller, which closes on
			// the next lines.
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(
				SceneManager.Prefabs.HomeBoxReleaseResultDialog, request), null);
			Close();
		}
	}
}
