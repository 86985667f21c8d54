/*
 * Renders one token shop item row and opens the premium buy dialog for it. UpdateWidget stores the
 * ShopTokenItem and starts the refresh countdown. It then sets the remaining count, buy limit,
 * next purchase time and price button from that stored item. Clicking marks the request as a token
 * item, and closing the buy dialog makes the shop dialog reload its token list.
 */
using App.Controller.Shop;
using App.Model.Shop;
using App.Service;
using App.Util;
using App.View.Common;
using App.View.Common.Button;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using App.Controller;

namespace App.View.Shop
{
	public class ShopTokenListItemView : ListViewBase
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
		
		private ShopTokenItem item;
		
		public string itemId { 
			get {
				return this.item.id;
			} 
		}
		
		public override void UpdateView()
		{
		}
		
		public override void UpdateWidget(App.Model.ModelBase model)
		{
			this.item = model as ShopTokenItem;
			this.name.text = this.item.name;
			this.description.text = this.item.description;
			this.item.SetIcon (this.icon);
			
			CoroutineWrapper.BeginCoroutine(this.SetLimitTime(), this);
			
			this.SetRemainCount ();
			this.SetBuyLimitQuantity ();
			this.SetNextTime ();
			
			this.SetBuyButton ();
		}
		
		private void SetBuyButton()
		{
			ButtonBase button = this.GetComponent<ButtonBase> ();
			// Only a positive remaining count enables the button and shows the price and currency;
			// otherwise the already-limit text is shown.
			button.buttonEnabled = this.item.remain_count > 0;
			
			// Each currency icon is hidden before one is shown, so a reused row drops the previous
			// item's icon.
			this.ClearPaymentIcon ();
			if (this.item.remain_count > 0)
			{
				this.price.text = this.item.price.ToString ();
				this.price.transform.Find (this.item.paymentType.ToString ()).gameObject.SetActive (true);
			}
			else
			{
				this.price.text = Localization.Get ("ShopDialogAlreadyLimit");
			}
		}
		
		private void ClearPaymentIcon()
		{
			foreach (ShopItem.PaymentType paymentType in Enum.GetValues(typeof(ShopItem.PaymentType)))
			{
				Transform other = this.price.transform.Find (paymentType.ToString ());
				if (other != null)
				{
					other.gameObject.SetActive (false);
				}
			}
		}
		
		private void SetNextTime()
		{
			if (this.item.CanBuy ())
			{
				this.disableBackground.SetActive (false);
				this.nextBuyTime.gameObject.SetActive (false);
				return;
			}
			
			// Unbuyable items are greyed out. The next-time label remains only with a refresh term
			// and a next term before the close date.
			this.disableBackground.SetActive (true);
			this.nextBuyTime.gameObject.SetActive (true);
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
			
			// The time is clamped at zero, then shown in whole days from 24 hours up, e.g. 72.5
			// hours gives 3 days; below that it is shown in whole hours.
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
			// The buy limit label is always hidden for token items.
			this.buyLimitQuantity.gameObject.SetActive (false);
			return;
		}
		
		private void SetRemainCount()
		{
			// The count is hidden for unbuyable items and when 99 or more are left.
			if (!this.item.CanBuy () || this.item.remain_count >= 99)
			{
				this.remainCount.transform.parent.gameObject.SetActive (false);
				return;
			}
			
			this.remainCount.transform.parent.gameObject.SetActive (true);
			this.remainCount.text = string.Format (Localization.Get ("PremiumRemainCount"), this.item.remain_count);
		}
		
		private IEnumerator SetLimitTime()
		{
			// Closed, everlasting and non-refreshing items get no countdown, and their timer group
			// is hidden.
			if (this.item.IsClosed || UnityUtil.IsEverlasting (this.item.close_date) || this.item.refresh_term == 0)
			{
				this.limitTime.transform.parent.gameObject.SetActive (false);
				yield break;
			}
			
			this.limitTime.transform.parent.gameObject.SetActive (true);
			TimeSpan ts = this.item.close_date - HttpClient.ServerTimeNow;
			
			if (this.item.refresh_term != 0)
			{
				// This counts whole refresh periods since opening, with hours truncated to an int
				// before dividing. For example, 50.5 hours with a 24 hour term gives 2, so the
				// next refresh is open plus 72 hours.
				int itr = (int)((HttpClient.ServerTimeNow - this.item.open_date).TotalHours) / this.item.refresh_term;
				DateTime nextRefreshTime = this.item.open_date.AddHours (Convert.ToDouble ((itr + 1) * this.item.refresh_term));
				ts = nextRefreshTime - HttpClient.ServerTimeNow;
			}
			
			// A returned wait of 0 ends the countdown; otherwise the coroutine restarts after that
			// many seconds.
			int wait = this.limitTime.SetLimitTime (ts);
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
			
			ShopDialogController controller = this.GetController<TabController>().GetParentController() as ShopDialogController;
			// This runs when the buy dialog starts closing and reloads the token list.
			DialogController.OnCloseStart closeEvent = delegate() 
			{
				CoroutineWrapper.BeginCoroutine(controller.UpdateTokenList());
			};
			
			List<GameObject> tabs = controller.tabManager.GetTabs ();
			TabChangeButton tabChangeButton = tabs [0].GetComponent<TabChangeButton> ();
			
			// isTokenItem takes the place of the isGuildItem key used by the guild and premium
			// rows.
			ControllerRequest request = ControllerRequest.Create (new object[] { 
				"item", this.item, 
				"closeEvent", closeEvent, 
				"tab", tabChangeButton,
				"isTokenItem", true,
				"isDirectPaymentItem", this.item.type == ShopItem.ShopItemType.direct
			});
			
			Global.SceneManager.LoadDialog (controller.premiumBuyDialog, request);
		}
	}
}
