/*
 * Shows a confirmation dialog for buying a premium shop item from the offerwall. OnLoad takes the
 * "process" callback and the "item" from the request, then fills in the orb balance, a localized
 * price label and the item name. OnClickOK uses the close button as a busy flag. If the user has
 * enough orbs it runs PurchaseItem; otherwise it offers to open the shop dialog. PurchaseItem
 * reports a lack or over_limit status in a dialog, or refreshes user data and shows a success
 * alert, and closes this dialog on each of those paths. Whichever result dialog appears runs the
 * stored callback when its OK is pressed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using BattleServer.Shared.Logic;
using Sy.Util;

using App.Service;
using App.Model;
using App.Model.Shop;
using App.Util;
using App.View.Common;

namespace App.Controller.Gacha
{
	public class OfferwallBuyConfirmDialogController : DialogController
	{
		[SerializeField]
		private TextView orb;
		[SerializeField]
		private TextView orbTitle;
		[SerializeField]
		private TextView title;

		private System.Action onOKFunc;
		private ShopPremiumItem item;

		public override IEnumerator OnLoad (ControllerRequest request)
		{
			onOKFunc = request.Get<System.Action>("process");
			item = request.Get<ShopPremiumItem>("item");

			orb.text = Global.UserService.OwnUser.orb.ToString ();
			orbTitle.text = string.Format(Localization.Get("OfferwallBuyConfirmLabel"), item.price);
			title.text = item.name;

			yield return 0;
		}

		public void OnClickOK()
		{
			// Ignores a second tap: the first one turns the close button's flag off, and nothing
			// in this class turns it back on.
			if (!closeDialogButton.buttonEnabled) return;
			closeDialogButton.buttonEnabled = false;

			// Buys directly when the balance covers item.orb; for example, a balance of 50 and
			// item.orb of 30 starts PurchaseItem.
			if (Global.UserService.OwnUser.orb >= item.orb)
			{
				CoroutineWrapper.BeginCoroutine(PurchaseItem(), null);
				return;
			}

			// Runs only if the user confirms the failure dialog, and sends them to the shop dialog
			// with an empty request.
			System.Func<IEnumerator> okFunc = () =>
			{
				return Global.SceneManager.ShowDialog(SceneManager.Prefabs.ShopDialog, new ControllerRequest());
			};

			CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog("ShopDialogFailedTitle", "ShopDialogFailedNote", "ok", "Cancel", okFunc), this);

			return;
		}

		private IEnumerator PurchaseItem()
		{
			var shopService = new ShopService();
			yield return CoroutineWrapper.BeginCoroutine(shopService.PremiumBuyItem(item));

			// Read after the purchase coroutine has finished, so responsePremium holds this
			// purchase's result.
			ShopService.ShopItemStatusType status = shopService.responsePremium.status;

			// Used by both failure dialogs. It runs the caller's callback and returns an empty
			// enumerator, which meets the Func<IEnumerator> signature without yielding.
			System.Func<IEnumerator> onOk = () =>
			{
				//オワールウォールを開いた時の購入
				onOKFunc();

				return new ArrayList().GetEnumerator ();
			};

			if (status == ShopService.ShopItemStatusType.lack)
			{				
				CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog("ShopDialogFailedTitle", "Close", onOk));
				Close(true);
				yield break;
			}

			if (status == ShopService.ShopItemStatusType.over_limit)
			{
				CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog("ShopDialogAlreadyClosed", "Close", onOk));
				Close(true);
				yield break;
			}

			// Balance and user data are refreshed before the success feedback, so the header
			// already shows the new orb count.
			yield return CoroutineWrapper.BeginCoroutine(OnUserUpdate());

			SyAudio.PlaySystemSE("sys_cast_skill_a");

			ShowSuccessDialog(item.name);

			Close(true);
			yield break;
		}

		/// <summary>
		/// Fetches the orb balance and then the own user, in that order, then updates push tags and
		/// notifies header listeners.
		/// </summary>
		private IEnumerator OnUserUpdate()
		{
			yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOrbBalance());
			yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser());
			Global.UserService.SetOrbPushTags();
			HeaderManager.DispatcherNotify();
		}

		private void ShowSuccessDialog(string name)
		{
			// Besides running the caller's callback, this OK also closes the mini alert dialog,
			// which it finds by prefab.
			System.Func<IEnumerator> onOk = () =>
			{
				//オワールウォールを開いた時の購入
				onOKFunc();
				Global.SceneManager.FindDialog(SceneManager.Prefabs.ShopMiniAlertDialog).Close();

				return new ArrayList().GetEnumerator ();
			};

			ControllerRequest request = ControllerRequest.Create(
				"TitleText", string.Format(Localization.Get("ShopDialogSuccessNote"), name),
				"ConfirmText", Localization.Get("ShopDialogSuccessSubNote"),
				"YesButtonText", Localization.Get("Close"),
				"onOk", onOk);
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.ShopMiniAlertDialog, request));
		}
	}
}
