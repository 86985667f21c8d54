/*
 * Shows one shop item in a buy dialog and runs its purchase according to the item's payment type.
 * OnLoad fills the view from the "item" and "tab" request values. OnClickBuyButton then takes one
 * of three paths: the lupi flow, an orb balance check, or the platform recharge call. Orb and lupi
 * purchases end in PurchaseItem, which calls the shop service, refreshes the user through
 * OnUserUpdate and shows a success dialog. A recharge result arrives through
 * RunupRechargeReceiver, which closes the dialog and refreshes the user after one second.
 */
using App.Model.Shop;
using App.Util;
using BattleServer.Shared.Logic;
using System.Collections;
using UnityEngine;


namespace App.Controller.Shop
{
	public class ShopBuyDialogController : DialogController
	{
		[SerializeField]
		private UISprite icon;
		[SerializeField]
		private UISprite iconBack;
		[SerializeField]
		private App.View.Common.TextView name;
		[SerializeField]
		private App.View.Common.TextView description;
		[SerializeField]
		private App.View.Common.TextView quantity;
		[SerializeField]
		private App.View.Common.TextView price;
		[SerializeField]
		private UIButton buyButton;

		private ShopItem item;
		private App.View.Common.Button.TabChangeButton shopTab;

		private Service.ShopService shopService = new Service.ShopService();

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			item = request.Get<ShopItem>("item");
			shopTab = request.Get<App.View.Common.Button.TabChangeButton>("tab");
			buyButton.enabled = true;

			// アイテムのセット
			item.SetIcon(icon);
			iconBack.color = item.GetBackColor();
			name.text = item.name;
			UnityEngine.Debug.LogError("OnLoad "+item.name);
			description.text = item.description;

			// 個数
			if(item.type == ShopItem.ShopItemType.orb) {
				quantity.gameObject.SetActive(false);
			} else {
				quantity.gameObject.SetActive(true);
				quantity.text = item.GetQuantityText(true);
			}
			// 値段
			price.text = item.price.ToString();

			// Each child of the price label is a currency icon. Only the child whose GameObject
			// name equals the payment type's enum name stays active, so a lupi price shows only
			// the child named "lupi".
			foreach(Transform child in price.transform) {
				child.gameObject.SetActive(child.name == item.paymentType.ToString());
			}

			Dispatcher.Notify();
			yield return 0;
		}

		public IEnumerator OnClickBuyButton()
		{
			// The close button's enabled flag doubles as a busy flag: once a purchase starts it is
			// cleared, and later clicks return here at once.
			if(!closeDialogButton.buttonEnabled) {
				 yield break;
			}
			closeDialogButton.buttonEnabled = false;

			switch(item.paymentType) {
				case ShopItem.PaymentType.lupi:
					Util.Lupi.Execute(item.lupi, PurchaseItem, shopTab);
					UnityEngine.Debug.LogError(" OnClickBuyButton : 1#");
					break;

				case ShopItem.PaymentType.orb:
				UnityEngine.Debug.LogError(" OnClickBuyButton : 2#");
				// The owned orb count must be at least the item's orb cost; for example, 50 owned
				// against a cost of 50 buys, but 49 does not.
				if (Global.UserService.OwnUser.orb >= item.orb) {
						// 購入
						CoroutineWrapper.BeginCoroutine(PurchaseItem());
					} else {
						// オーブ不足
					UnityEngine.Debug.LogError(" OnClickBuyButton : 3#");
					// The failure dialog's ok action switches to the stored shop tab and returns
					// an empty enumerator, because the callback must yield an IEnumerator but has
					// nothing to wait for.
					CoroutineWrapper.BeginCoroutine(
							ConfirmDialogManager.Instance.ShowDialog("ShopDialogFailedTitle", "ShopDialogFailedNote", "ok", "Cancel", ()=> { shopTab.OnClickWithoutSE(); return new ArrayList().GetEnumerator(); }, null, true),
							this
						);
						Close(true);
					}
					break;

				case ShopItem.PaymentType.money:	
					Camera uiCamera = NGUITools.FindCameraForLayer(this.gameObject.layer);
					sdkpellarel.Call_Recharge(item.id);
					break;
			}
			yield return 0;
		}

		public void RunupRechargeReceiver( string rechargestatic)
		{
				Debug.Log("------RunupRechargeReceiver 1#-----"+rechargestatic.ToString());
			Close(true);
			// The user refresh starts one second after the dialog closes.
			StartCoroutine(waiter());
		}
		private IEnumerator waiter()
		{
			yield return new WaitForSeconds(1f);
			CoroutineWrapper.BeginCoroutine(OnUserUpdate());
			yield return null;
		}

		/// <summary>
		/// The server purchase and the user refresh are both awaited before the sound and the
		/// success dialog, so the header already shows the new balances.
		/// </summary>
		private IEnumerator PurchaseItem()
		{
			var shopService = new Service.ShopService();
			yield return CoroutineWrapper.BeginCoroutine(shopService.PurchaseItem(item));

			yield return CoroutineWrapper.BeginCoroutine(OnUserUpdate());
			
			Sy.Util.SyAudio.PlaySystemSE("sys_cast_skill_a");

			CoroutineWrapper.BeginCoroutine(
				ConfirmDialogManager.Instance.ShowDialog(
					string.Format(Localization.Get("ShopDialogSuccessNote"), item.name),
					Localization.Get("Close"),
					null,
					true)
			);
		}
		
		/// <summary>
		/// The orb balance is requested before the own user record, and the tags and header are
		/// updated only after both requests finish.
		/// </summary>
		public IEnumerator OnUserUpdate() {
			yield return CoroutineWrapper.BeginCoroutine( Global.UserService.RequestOrbBalance());
			yield return CoroutineWrapper.BeginCoroutine( Global.UserService.RequestOwnUser(false));

			// プッシュ通知のタグも更新する
			Global.UserService.SetOrbPushTags();

			// ヘッダー表示更新
			HeaderManager.DispatcherNotify();
		}

		private void OnPurchaseSuccess(Sollevik.CurrencyInfo info)
		{
			BattleServer.Shared.UnityWrap.DebugWrap.Log (info.Operation);
			Debug.Log ("PurchaseSuccess Start");
				Debug.Log ("PurchaseSuccess AdComplete");
				CoroutineWrapper.BeginCoroutine(OnPurchaseSuccessUserUpdate(info));
			Debug.Log ("PurchaseSuccess InfoComplete");

			Sy.Util.SyAudio.PlaySystemSE("sys_cast_skill_a");
		}

		private IEnumerator OnPurchaseSuccessUserUpdate(Sollevik.CurrencyInfo info)
		{
			yield return CoroutineWrapper.BeginCoroutine(OnUserUpdate());

			// Paid and free amounts are summed for the message; for example, 100 paid and 20 free
			// show "120" followed by the localized orb word.
			int Quantity = info.Currency.PaidQuantity + info.Currency.FreeQuantity;

			// 購入完了ダイアログ
			CoroutineWrapper.BeginCoroutine(
				ConfirmDialogManager.Instance.ShowDialog(
					string.Format(Localization.Get("ShopDialogSuccessNote"),Quantity.ToString() + Localization.Get("Orb")),
					"Close", null, true)
			);
		}
	}
}
