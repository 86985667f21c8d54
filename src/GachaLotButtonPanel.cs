/*
 * Fills in a gacha lot button panel: cost, mileage medals, owned orbs or tickets, and a reset or
 * reopen countdown. InitializeContentToPayOrb, InitializeContentToTicket and
 * InitializeContentToStep each set up their own widgets and then call InitializeContent, which
 * shows the cost and mileage and decides whether the countdown stays visible. SetStepupResetTime
 * keeps the countdown text current by restarting itself after each wait.
 */
using System.Collections;
using App.Model.Feature;
using static App.Model.Feature.Gacha;
using static App.Global;
using App.Model.Master;
using App.Service;
using App.Util;
using App.View.Gacha;
using UnityEngine;
using UnityEngine.UI;


public class GachaLotButtonPanel : MonoBehaviour {
	public Text costText;
	public Text payOrbAmount;
	public Text ownMedalAmount;
	public Text rareMedalNum;
	public Image_NGUI medalIcon;
	public Text nextTime;
	public Button lotButton;
	public GachaDescriptionView description;
	public PayInfo payInfo { get; private set; }

	public void InitializeContent(PayInfo info) {
		payInfo = info;
		// Direct-purchase lots show their price. Every other pay type shows the required amount of
		// its currency.
		int payAmount = info.type == PayType.direct ? info.price : info.needAmount;
		int mileageAmount = info.mileage;

		costText.text = string.Format("{0}", payAmount);
		if (rareMedalNum != null) {
			if (mileageAmount > 0) {
				rareMedalNum.transform.parent.gameObject.SetActive(true);
				rareMedalNum.text = string.Format("×{0}", mileageAmount);
			} else {
				rareMedalNum.transform.parent.gameObject.SetActive(false);
			}
		}

		// Countdown starts hidden and is only shown for step draws that have a reset date; a
		// paid-orb lot with no draws left keeps the reopen time InitializeContentToPayOrb shows.
		if (nextTime != null && (info.type != PayType.pay_orb || info.remainCount > 0)) {
			nextTime.transform.parent.gameObject.SetActive(false);
		}
		// A nextDate of DateTime.MinValue means there is no reset date, so no countdown is
		// started.
		if (info.step > 0 && nextTime != null && info.nextDate != System.DateTime.MinValue) {
			CoroutineWrapper.BeginCoroutine(SetStepupResetTime(info.nextDate), this);
			nextTime.transform.parent.gameObject.SetActive(true);
		}
	}

	public void InitializeContentToPayOrb(PayInfo info) {
		if (payOrbAmount != null) {
			payOrbAmount.text = App.Global.UserService.OwnUser.privacyData.pay_orb.ToString();
		}

		if (info.remainCount > 0) {
			lotButton.enabled = true;
			nextTime.transform.parent.gameObject.SetActive(false);
		}
		else {
			lotButton.enabled = false;
			nextTime.transform.parent.gameObject.SetActive(true);
			
			// ts is the time left until the lot reopens. Above one hour it shows truncated whole
			// hours, so 90 minutes shows 1. Otherwise it shows whole minutes, so exactly one hour
			// shows 60.
			var ts = info.nextDate - HttpClient.ServerTimeNow;
			if (ts.TotalHours > 1) {
				nextTime.text = string.Format(Localization.Get("PayOrbGachaOpenPeriodHour"), (int)ts.TotalHours);
			} else {
				nextTime.text = string.Format(Localization.Get("PayOrbGachaOpenPeriodMinute"), (int)ts.TotalMinutes);
			}
		}
		
		// InitializeContent runs after this. Its nextTime check leaves the reopen label visible
		// when remainCount is 0.
		InitializeContent(info);
	}

	public void InitializeContentToTicket(PayInfo info, string ticketImage) {
		if (ownMedalAmount == null) {
			// When the field is unassigned, it falls back to the first Text found on this object
			// or its children.
			ownMedalAmount = GetComponentInChildren<Text>();
		}
		ownMedalAmount.text = string.Format(Localization.Get("RemainTicketCount"), info.stockAmount);

		medalIcon.atlas = new Item().GetAtlas(ticketImage);
		medalIcon.UpdateSprite(ticketImage);
		medalIcon.MakePixelPerfect();
		
		InitializeContent(info);
	}
	
	public void InitializeContentToStep(PayInfo info) {
		// The countdown's parent doubles as the lot container. It stays hidden unless a reset date
		// exists.
		var lot = nextTime.transform.parent;
		lot.gameObject.SetActive(false);
		
		if (info.nextDate != System.DateTime.MinValue) {
			CoroutineWrapper.BeginCoroutine(SetStepupResetTime(info.nextDate), this);
			lot.gameObject.SetActive(true);

			// With draws left, the ButtonMask is hidden and the container's Image_NGUI is
			// disabled. With none left, the button is disabled and the mask is shown.
			if (info.remainCount > 0) {
				lotButton.enabled = true;
				lot.Find("ButtonMask").gameObject.SetActive(false);
				lot.GetComponent<Image_NGUI>().enabled = false;
			}
			else {
				lotButton.enabled = false;
				lot.Find("ButtonMask").gameObject.SetActive(true);
			}
		}
		
		InitializeContent(info);
		description.UpdateWidget(info);
	}
	
	/// <summary>
	/// Each pass writes the remaining time and then starts a new copy of itself after waiting. At
	/// 2h05m left it shows 2 and 5 and refreshes after 60 seconds. At 30m10s left it shows 30 and
	/// 10 and refreshes every second.
	/// </summary>
	private IEnumerator SetStepupResetTime(System.DateTime nextDate) {
		var ts = nextDate - HttpClient.ServerTimeNow;

		if (ts.TotalHours > 1) {
			nextTime.text = string.Format(Localization.Get("StepupGachaResetHour"), (int)ts.TotalHours, ts.Minutes);
			yield return new WaitForSeconds(60);
		}
		else {
			nextTime.text = string.Format(Localization.Get("StepupGachaResetMinute"), ts.Minutes, ts.Seconds);
			yield return new WaitForSeconds(1);
		}
		
		CoroutineWrapper.BeginCoroutine(SetStepupResetTime(nextDate), this);
	}
}
