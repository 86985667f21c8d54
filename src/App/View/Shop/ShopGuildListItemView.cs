/*
 * Renders one guild shop item row and opens the premium buy dialog for it. UpdateWidget stores the
 * ShopGuildItem, then sets up the remaining count, buy limit, guild level and buy button. It
 * starts the expiry countdown last because SetLimitTime reads the disable background that
 * SetGuildLevel has just set. Every step and itemId read the stored item, so UpdateWidget must run
 * before any of them.
 */
using App.Controller;
using App.Controller.Shop;
using App.Controller.Status;
using App.Controller.WorldMap;
using App.Controller.ItemList;
using App.Model.Shop;
using App.Service;
using App.Util;
using App.View.Common;
using App.View.Common.Button;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace App.View.Shop
{
	public class ShopGuildListItemView : ListViewBase
	{
		[SerializeField]
		private TextView name;
		[SerializeField]
		private TextView description;
		[SerializeField]
		private TextView limitTime;
		[SerializeField]
		private TextView buyLimitQuantity;
		[SerializeField]
		private TextView remainCount;
		[SerializeField]
		private UISprite icon;
		[SerializeField]
		private TextView nextBuyTime;
		[SerializeField]
		private GameObject disableBackground;
		[SerializeField]
		private TextView price;

		private ShopGuildItem item;

		public string itemId { 
			get {
				return this.item.id;
			} 
		}
		
		public override void UpdateWidget(App.Model.ModelBase model)
		{
			this.item = model as ShopGuildItem;
			this.name.text = this.item.name;
			this.description.text = this.item.description;
			this.item.SetIcon (this.icon);
			
			this.SetRemainCount ();
			this.SetBuyLimitQuantity ();
			this.SetGuildLevel ();

			this.SetBuyButton ();

			CoroutineWrapper.BeginCoroutine(this.SetLimitTime(), this);
		}

		private void SetBuyButton()
		{
			ButtonBase button = this.GetComponent<ButtonBase> ();
			// With zero or fewer remaining, the button is disabled and the already-limit text
			// replaces the price and currency icon.
			button.buttonEnabled = this.item.remain_count > 0;
			if (this.item.remain_count > 0)
			{
				this.price.text = this.item.price.ToString ();
				// The currency icon is a child of the price label, named after the payment type.
				this.price.transform.Find (this.item.paymentType.ToString ()).gameObject.SetActive (true);
			}
			else
			{
				this.price.text = Localization.Get ("ShopDialogAlreadyLimit");
			}
		}

		private void SetGuildLevel()
		{
			// A guild id of 0 counts as no guild, so level 0 is used.
			int guildLevel = 0;
			if (Global.UserService.OwnGuild.id != 0)
			{
				guildLevel = Global.UserService.OwnGuild.level;
			}

			if (this.item.CanBuy (guildLevel))
			{
				this.disableBackground.SetActive (false);
				this.nextBuyTime.gameObject.SetActive (false);
				return;
			}

			this.disableBackground.SetActive (true);
			this.nextBuyTime.gameObject.SetActive (true);
			// Below the required level, e.g. item level 5 against guild level 3, the unlock text
			// is shown and the remaining count group is hidden.
			if (this.item.guild_level > guildLevel)
			{
				this.nextBuyTime.text = string.Format (Localization.Get("UnlockGuildShopItemText"), this.item.guild_level);
				this.remainCount.transform.parent.gameObject.SetActive (false);
				return;
			}

			if (this.item.refresh_term == 0)
			{
				this.nextBuyTime.gameObject.SetActive (false);
				return;
			}

			if (this.item.next_term >= this.item.close_date)
			{
				this.nextBuyTime.gameObject.SetActive (false);
				return;
			}

			// This is the time until the next purchase window, clamped at zero; 50 hours shows 2
			// days and 23.9 hours shows 23 hours.
			TimeSpan ts = this.item.next_term - HttpClient.ServerTimeNow;
			if (ts < new TimeSpan (0))
			{
				ts = new TimeSpan (0);
			}

			int totalHour = (int)ts.TotalHours;
			if (totalHour >= 24)
			{
				int day = Mathf.FloorToInt (totalHour / 24f);
				this.nextBuyTime.text = string.Format (Localization.Get ("PremiumNextTimeDay"), day);
			}
			else
			{
				this.nextBuyTime.text = string.Format (Localization.Get ("PremiumNextTimeHour"), totalHour);
			}
		}

		private void SetBuyLimitQuantity()
		{
			if (this.item.refresh_term == 0)
			{
				this.buyLimitQuantity.gameObject.SetActive (false);
				return;
			}

			this.buyLimitQuantity.gameObject.SetActive (true);
			// Terms over 24 hours pick the number format, e.g. 168 gives 7 days plus the buy limit
			// quantity. Terms of 24 or fewer pick the quantity format, which still receives the
			// floored day count.
			this.buyLimitQuantity.text = string.Format (Localization.Get(this.item.refresh_term > 24 ? "PremiumBuyLimitNumber" : "PremiumBuyLimitQuantity"), 
			                                            Mathf.FloorToInt(this.item.refresh_term / 24f), 
			                                            this.item.buy_limit_quantity);
		}

		private void SetRemainCount()
		{
			// The remaining count is shown only for a buyable item with at most 99 left.
			if (!this.item.CanBuy () || this.item.remain_count > 99)
			{
				this.remainCount.transform.parent.gameObject.SetActive (false);
				return;
			}

			this.remainCount.transform.parent.gameObject.SetActive (true);
			this.remainCount.text = string.Format (Localization.Get ("PremiumRemainCount"), this.item.remain_count);
		}

		private IEnumerator SetLimitTime()
		{
			if (this.item.IsClosed || UnityUtil.IsEverlasting (this.item.close_date) || this.disableBackground.activeSelf)
			{
				this.limitTime.transform.parent.gameObject.SetActive (false);
				yield break;
			}

			this.limitTime.transform.parent.gameObject.SetActive (true);
			// The label's result is used as the seconds to wait before the next update. A result
			// of 0 ends the countdown; otherwise this coroutine starts itself again after the
			// wait.
			int wait = this.limitTime.SetLimitTime (this.item.close_date);
			if (wait == 0)
			{
				yield break;
			}

			yield return new WaitForSeconds (wait);
			CoroutineWrapper.BeginCoroutine(this.SetLimitTime(), this);
		}

		public void OnClickItem()
		{
			if (Global.SceneManager.dialogLoading) return;
			// Clicks are ignored for unbuyable items, or when the item needs a higher guild level
			// than the own guild has.
			if (!this.item.CanBuy () || this.item.guild_level > Global.UserService.OwnGuild.level) return;

			ShopDialogController controller = this.GetController<TabController>().GetParentController() as ShopDialogController;
			// When the buy dialog starts closing, the shop dialog reloads its guild list.
			DialogController.OnCloseStart closeEvent = delegate() 
			{
				CoroutineWrapper.BeginCoroutine(controller.UpdateGuildList());
			};

			List<GameObject> tabs = controller.tabManager.GetTabs ();
			TabChangeButton tabChangeButton = tabs [0].GetComponent<TabChangeButton> ();

			ControllerRequest request = ControllerRequest.Create (new object[] { 
								"item", this.item, 
								"closeEvent", closeEvent, 
								"tab", tabChangeButton,
								"isGuildItem", true,
								"isDirectPaymentItem", this.item.type == ShopItem.ShopItemType.direct
							});
			
			Global.SceneManager.LoadDialog (controller.premiumBuyDialog, request);
		}
	}
}
