/*
 * Shows the player's current AP and, while AP is below its maximum, the time left until the next
 * point recovers. When the component is enabled, a coroutine starts that waits one second, reads
 * the own user's AP at server time, updates the text and colour, and then starts a new copy of
 * itself. The chain stops only when no own user is loaded.
 */
using System.Collections;
using UnityEngine;
using static App.Global;
using BattleServer.Shared.Logic;
using BattleServer.Shared.UnityWrap;
using App.View.Common;
using App.Service;
using App.Util;
using Sy;

public class ApRemainTime : App.View.ViewBase
{
	[SerializeField] private TextView txtAp;
	[SerializeField] private TextView remain;

	//色変更
	[SerializeField] private App.View.Common.TextViewSetting.FontColor highColor;
	[SerializeField] private App.View.Common.TextViewSetting.FontColor equalColor;
	[SerializeField] private App.View.Common.TextViewSetting.FontColor rowColor = App.View.Common.TextViewSetting.FontColor.Yellow;	

	void OnEnable()
	{
		CoroutineWrapper.BeginCoroutine(Loop(), this);
	}

	/// <summary>スタミナ枠専用のため、この中で</summary>
	IEnumerator Loop()
	{
		// Each pass waits a second first, so the labels keep their previous text for up to a
		// second after enabling.
		yield return new WaitForSeconds(1);
		if (App.Global.UserService.OwnUser == null)
		{
			yield break;
		}

		var dateTimeNow = HttpClient.ServerTimeNow;
		var ap = App.Global.UserService.OwnUser.GetCurrentAp(dateTimeNow);
		if (txtAp != null)
		{
			// txtAp may be unset; SetApColor below checks it as well.
			txtAp.text = ap.ToString(); 
		}
		SetApColor(ap, App.Global.UserService.OwnUser.ap_max);
		if (ap < App.Global.UserService.OwnUser.ap_max)
		{
			StaminaUpdate();
		}
		else if (remain != null)
		{
			remain.text = string.Empty;
		}
		
		// A fresh coroutine is started each tick instead of looping, and each one ends right after
		// this call.
		CoroutineWrapper.BeginCoroutine(Loop(), this);
	}

	//スタミナ残り時間表示
	private void StaminaUpdate()
	{
		if (remain == null)
		{
			return;
		}
		remain.gameObject.SetActive(true);
		var last_ap_date = App.Global.UserService.OwnUser.privacyData.last_ap_date;
		// Elapsed seconds since the last AP timestamp. Taken modulo the recovery interval, this
		// gives the position inside the current cycle.
		var timeSpan = HttpClient.ServerTimeNow - last_ap_date;
		int sec = (int) timeSpan.TotalSeconds;
		// Time left in the cycle. For example, with recoverApTime 300 and 430 seconds elapsed, 430
		// % 300 = 130 and 300 - 130 = 170.
		var remainTime = SingleMasterCacher<ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.constant.recoverApTime - sec % SingleMasterCacher<ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.constant.recoverApTime;
		// Shown as minutes:seconds with two-digit seconds, so 170 becomes "2:50".
		remain.text = Localization.Get("RemainTime") + (remainTime / 60).ToString() + ":" + (remainTime % 60).ToString("00");
	}

	// スタミナ色変更
	private void SetApColor(int before_value, int after_value)
	{
		if (txtAp == null)
		{
			return;
		}
		if (before_value > after_value)
		{
			txtAp.SetTextColor(rowColor);
		}
		else if (before_value == after_value)
		{
			txtAp.SetTextColor(equalColor);
		}
		else if (before_value < after_value)
		{
			txtAp.SetTextColor(highColor);
		}
	}
}
