/*
 * Shows the helper report dialog. OnLoad reads a HelperReport from the request, publishes its
 * count, exp and lupi to the dispatcher and fills the profile list with its users. The thanks
 * button sends a request through the ticker service and then closes the dialog.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.View;
using App.View.Common;
using App.Model;
using App.Util;
using App.Service;
using App.Model.Helper;


namespace App.Controller.Mission
{
	public class HelperReportDialogController : DialogController
	{
		/** メッセージ */
		[SerializeField]
		private TextView message;
		
		/** メッセージ(依頼なし) */
		[SerializeField]
		private GameObject noMessage;
		
		/** プロフィールリスト */
		[SerializeField]
		private ScrollView profileList;

		/// <summary>
		/// 初回処理
		/// </summary>
		/// <param name="request">Request.</param>
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			var helperReport = request.Get<HelperReport>("helperReport");
			
			// The count is set and notified before the zero check, so the early return still
			// publishes it. When the count is zero, the message text, exp, lupi and profile list
			// are left untouched.
			Dispatcher.Set("helperReportCount", helperReport.count);
			if(helperReport.count == 0) {
				Dispatcher.Notify();
				yield break;
			}
			
			message.text = string.Format(Localization.Get("HelperReportCountMessage"), helperReport.count);
			
			Dispatcher.Set("exp", helperReport.exp);
			Dispatcher.Set("lupi", helperReport.lupi);
			Dispatcher.Notify();
			
			// プロフィールリスト更新
			profileList.UpdateView(helperReport.users,false,0);
			
			yield return 0;
		}
		
		/// <summary>
		/// 「ありがとう」ボタン押下時の処理
		/// </summary>
		public IEnumerator OnClickThanks()
		{
			var service = new TickerService();
			// The wrapped request is yielded, so Close runs only after the request coroutine has
			// finished.
			yield return CoroutineWrapper.BeginCoroutine(service.RequestHelper(),this);
			
			Close();
		}
	}
}
