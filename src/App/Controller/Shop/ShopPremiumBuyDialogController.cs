/*
 * Shows one premium shop item in a dialog and carries out its purchase. OnLoad reads the item and
 * its kind flags from the ControllerRequest, then fills the labels, the icon and the bonus-content
 * scroll list, and sets the list's height by item kind. OnClickBuyButton compares the matching
 * balance (guild coins, token coins or orbs) with the item's cost. It then either starts
 * PurchaseItem or shows a shortfall dialog. PurchaseItem calls the matching ShopService request,
 * checks the response status, refreshes the user and shows a success dialog. Direct-payment items
 * go through Call_Recharge instead, which waits on the static isRuning flag until
 * RunupRechargeReceiver sets it back to 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.Util;
using App.NGUI;
using App.Model;
using App.Model.Shop;
using App.Service;
using App.View.Common;
using App.View.Common.Button;
using BattleServer.Shared.Logic;
using Sy.Util;
using Sollevik;
using UnityEngine;



namespace App.Controller.Shop
{
	public class ShopPremiumBuyDialogController : DialogController
	{
        /// <summary>
        /// Local y of the bonus scroll view: packageY for ordinary items, tokenPackageY for token
        /// items.
        /// </summary>
        private const float packageY = 1.7f;
        private const float tokenPackageY = -138f;
        private ShopService shopService = new ShopService();
		[SerializeField]
		private ScrollView package;
		[SerializeField]
		private UISprite icon;
		[SerializeField]
		private TextView name;
		[SerializeField]
		private TextView description;
		[SerializeField]
		private TextView caution;
		[SerializeField]
		private TextView price;
        [SerializeField]
        private UIButton buyButton;
		/// <summary>
		/// Set only by a successful OnLoad; the click handlers and coroutines dereference it
		/// without a null check.
		/// </summary>
		private ShopPremiumItem item;
		private TabChangeButton shopTab;
		private Action closeFun;
		/// <summary>
		/// Kept aside and copied into onCloseStart only on the paths that finish a purchase, so a
		/// plain close does not fire it.
		/// </summary>
		private OnCloseStart closeEvent_;
        /// <summary>
        /// The three kind flags are tested in the order guild, token, direct payment, so the first
        /// true flag decides the currency and the purchase route.
        /// </summary>
        private bool isGuildItem;
        private bool isTokenItem;
        private bool isDirectPaymentItem;
        public static string _rechargestatic;
        /// <summary>
        /// Shared by every instance: 1 while a recharge result is awaited, 0 once
        /// RunupRechargeReceiver has run.
        /// </summary>
        public static int isRuning = 0;
		public override IEnumerator OnLoad(ControllerRequest request)
		{
            Debug.LogError (" OnClickBuyConfirmButton : aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa#");
			// パッケージアイテム取得
			ShopPremiumItem _item = request.Get<ShopPremiumItem>("item");
            if (_item == null)
            {
                // With no item the dialog stops loading and every other field keeps its previous
                // value.
                yield break;
            }

			this.item = _item;
			this.shopTab = request.Get<TabChangeButton>("tab");
			this.closeFun = request.Get<Action>("closeFun");
			if (this.closeFun == null)
			{
				// With no caller-supplied close action, closing simply closes this dialog.
				this.closeFun = () => {
					this.Close();
				};
			}
            this.isGuildItem = request.Get<bool>("isGuildItem");
            this.isTokenItem = request.Get<bool>("isTokenItem");
            this.isDirectPaymentItem = request.Get<bool>("isDirectPaymentItem");
            this.closeEvent_ = request.Get<DialogController.OnCloseStart>("closeEvent");
			// Cleared so that closing without buying does not run the caller's close event.
			this.onCloseStart = null;
			this.buyButton.enabled = true;
			
			this.item.SetIcon(this.icon);
			this.icon.MakePixelPerfect();
			
			// アイテム情報をセット
			name.text = item.name;
			// When no description view is bound, the text is published through the Dispatcher
			// instead.
			if (description == null)
			{
				Dispatcher.Set("description", item.detail);
			}
			else
			{
				description.text = item.detail;
			}
            Dispatcher.Set("isTokenItem", isTokenItem);
			price.text = item.price.ToString();

            // Each child of the price label is named after a payment type, and only the child
            // whose name equals item.paymentType.ToString() stays active.
            foreach (Transform t in price.transform)
            {
                t.gameObject.SetActive(t.name == item.paymentType.ToString());
            }

			// Pushes the values set on the Dispatcher above.
			Dispatcher.Notify();
			
			// パッケージ描画
			NGUIUIScrollView scrollView = this.package.GetComponentInParent<NGUIUIScrollView>();
			// The x and z taken here are reused below; only y is replaced.
			Vector3 packagePosition = scrollView.transform.localPosition;
			List<BonusContent> listPackage = CreateBonusContetListWithOrb(this.item);
			package.UpdateView(listPackage);
            caution.text = item.caution;
            scrollView.transform.localPosition = new Vector3(packagePosition.x, isTokenItem ? tokenPackageY : packageY, packagePosition.z);
			yield return 0;
		}

        private List<BonusContent> CreateBonusContetListWithOrb(ShopPremiumItem item)
        {
            // The bonus list is copied into a new list, so adding the orb entries leaves
            // item.package unchanged.
            List<BonusContent> list = new List<BonusContent>(item.package);
            // Example: a package of 2 entries with quantity 100 and addition 0 gives 3 entries,
            // the last an orb entry of 100.
            if (item.quantity > 0)
            {
                list.Add(new BonusContent { type = BonusContentType.orb, quantity = item.quantity });
            }

            if (item.addition > 0)
            {
                list.Add(new BonusContent { type = BonusContentType.orb_additional, quantity = item.addition });
            }
            
            return list;
        }

		public void OnClickBuyConfirmButton()
		{
            Debug.LogError (" OnClickBuyConfirmButton : 11111#");
            // Only an exact 0 counts as sold out; any other value goes on to the confirm dialog.
            if (item.remain_count == 0)
            {
                CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog("ShopDialogAlreadyLimitMessage", "ok", () =>
                {
                    this.closeFun();
                    // An empty enumerator satisfies the callback's IEnumerator return type without
                    // starting further work.
                    return new System.Collections.ArrayList().GetEnumerator();
                }, true, false), this);
                return;
            }
			// Handed to the confirm dialog, which runs it to pass on the close event and close
			// this dialog.
			Action process = () => {
				this.onCloseStart = this.closeEvent_;
				this.closeFun();
			};
			
			ControllerRequest request = ControllerRequest.Create(new object[]{
                "item", this.item, "process", process });
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.OfferwallBuyConfirmDialog, request, true));
		}


		public void OnClickBuyButton()
		{
            Debug.LogError (" OnClickBuyConfirmButton : 222#");
			// The close button's enabled state serves as a once-only guard, because it is switched
			// off before any purchase work starts.
			if (!closeDialogButton.buttonEnabled)
            {
                return;
            }
			
            closeDialogButton.buttonEnabled = false;
			int coin = 0;
            if (this.isGuildItem)
            {
                coin = Global.UserService.OwnUser.privacyData.guild_coin;
            }
            else if(this.isTokenItem)
            {
                coin = Global.UserService.OwnUser.privacyData.token_coin;
            }
            else
            {
                coin = Global.UserService.OwnUser.orb;
            }


            // Direct-payment items skip the balance check. Example: a balance of 50 against a cost
            // of 80 goes to the shortfall dialogs unless the item is direct-payment.
            if (coin >= this.item.orb || isDirectPaymentItem)
			{
				CoroutineWrapper.BeginCoroutine(this.PurchaseItem());
			}
			else
			{
                if (this.isGuildItem)
                {
                    CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog("ShopDialogFailedTitleAtGuild", "ok"), this);
                    return;
                }
                if (this.isTokenItem)
                {
                    CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog("ShopDialogFailedTitleAtToken", "ok"), this);
                    return;
                }
				// Ordinary orb shortfall: OK switches to the shop tab and closes this dialog, or
				// opens the shop dialog when no tab was passed in.
				CoroutineWrapper.BeginCoroutine(
					ConfirmDialogManager.Instance.ShowDialog("ShopDialogFailedTitle", "ShopDialogFailedNote", "ok", "Cancel", () => {
					if (this.shopTab != null)
					{
						this.shopTab.OnClickWithoutSE();
						this.closeFun();
						return new System.Collections.ArrayList().GetEnumerator();
					}
					else
					{
						return Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.ShopDialog, new ControllerRequest());
					}
				}), this);
			}

            
		}
        /// <summary>
        /// Receives the recharge status string. It starts a user refresh without waiting for it, so
        /// the success dialog can appear before the refresh finishes. Only "1" counts as success.
        /// Setting isRuning to 0 at the end is what ends the wait in Call_Recharge.
        /// </summary>
        public void RunupRechargeReceiver(string rechargestatic)
        {
             _rechargestatic=rechargestatic;
            Debug.Log("------RunupRechargeReceiver 1#-----"+rechargestatic.ToString());
			CoroutineWrapper.BeginCoroutine(OnUserUpdate());
            if (rechargestatic.ToString().Equals("1"))
            {
                Sy.Util.SyAudio.PlaySystemSE("sys_cast_skill_a");
                this.ShowSuccessDialog(item.name);
            }
            isRuning=0;
        }
        //主程序购买入口
        private IEnumerator Call_Recharge()
        {
            // Set before the SDK call, so a result delivered during that call still ends the loop
            // below.
            isRuning = 1;
            sdkpellarel.Call_Recharge(item.id);
            // Polls once per frame with no timeout; only RunupRechargeReceiver ends it.
            while(isRuning==1)
            {
                 yield return 0;
            }
            // Reached whatever status was received, so the close event fires after any recharge
            // result.
            onCloseStart=closeEvent_;
            closeFun();
        }

        /// <summary>
        /// Guild items look only at responseGuild; other items take responsePremium first, then
        /// responseToken. When none is set, the result is unknown.
        /// </summary>
        private ShopService.ShopItemStatusType GetResponseStatusType(ShopService service)
        {
            if (isGuildItem)
            {
                if (service.responseGuild != null)
                {
                    return service.responseGuild.status;
                }
            }
            else
            {
                if (service.responsePremium != null)
                {
                    return service.responsePremium.status;
                }
                if (service.responseToken != null)
                {
                    return service.responseToken.status;
                }
            }
            return ShopService.ShopItemStatusType.unknown;
        }
        /// <summary>
        /// Yields each frame until the Purchase.Execute callback fires; the CurrencyInfo it passes
        /// is ignored.
        /// </summary>
        private IEnumerator PurchaseDirect(string id)
        {
            bool isWaiting = true;
            Purchase.Execute(id,
                (CurrencyInfo info) =>
                {
                    isWaiting = false;
                });

            while (isWaiting)
            {
                yield return 0;
            }
        }
        private IEnumerator PurchaseItem()
        {
			// A fresh service per purchase, so the response fields read afterwards belong to this
			// purchase only.
			ShopService shopService = new ShopService();
            if (this.isGuildItem)
            {
                yield return CoroutineWrapper.BeginCoroutine(shopService.GuildBuyItem(item as ShopGuildItem, 1));
            }
            else if (this.isTokenItem)
            {
                yield return CoroutineWrapper.BeginCoroutine(shopService.TokenBuyItem(item as ShopTokenItem, 1));
            }
            else if (isDirectPaymentItem)//黄金的直购
            {
                Debug.LogError(" OnClickBuyConfirmButton : 444#");
                Debug.LogError(" OnClickBuyConfirmButton :GAMEOBJ 333# "+gameObject.name);
                  yield return CoroutineWrapper.BeginCoroutine(Call_Recharge());
            }
            else
            {
                yield return CoroutineWrapper.BeginCoroutine(shopService.PremiumBuyItem(item, 1));
            }

            // Direct-payment results arrive through RunupRechargeReceiver, so the server status
            // checks apply only to the other routes.
            if (!isDirectPaymentItem)
			{
	            ShopService.ShopItemStatusType status = this.GetResponseStatusType(shopService);
	            if (status == ShopService.ShopItemStatusType.lack)
	            {
	                CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog("ShopDialogFailedTitle", "Close"));
	                closeFun();
	                yield break;
	            }
	            else if (status == ShopService.ShopItemStatusType.over_limit)
	            {
	                CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog("ShopDialogAlreadyClosed", "Close"));
	                closeFun();
	                yield break;
	            }
	            else if (status != ShopService.ShopItemStatusType.purchased)
	            {
	                CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog("PurchaseError", "Close"));
	                closeFun();
	                yield break;
	            }
			}
            // The success path: refresh balances first so the header shows the new amounts, then
            // confirm and close with the close event.
            if (!isDirectPaymentItem)
            {
                yield return CoroutineWrapper.BeginCoroutine(OnUserUpdate());
                Sy.Util.SyAudio.PlaySystemSE("sys_cast_skill_a");
                this.ShowSuccessDialog(item.name);
                onCloseStart = closeEvent_;
                closeFun();
            }
        }

		/// <summary>
		/// Reloads the orb balance and then the own user, in that order, before updating push tags
		/// and notifying the header.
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
			// OK closes the mini alert by finding it by prefab, since it is shown as a separate
			// dialog.
			Func<IEnumerator> onOk = () => {
				Global.SceneManager.FindDialog(Util.SceneManager.Prefabs.ShopMiniAlertDialog).Close();
				return new System.Collections.ArrayList().GetEnumerator();
			};
		
			ControllerRequest request = ControllerRequest.Create(new object[]{
                "TitleText", string.Format(Localization.Get("ShopDialogSuccessNote"), name), "ConfirmText",Localization.Get("ShopDialogSuccessSubNote"), "YesButtonText", Localization.Get("Close"), "onOk", onOk });
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.ShopMiniAlertDialog, request));
		}
	

	}
}
