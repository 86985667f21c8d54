/*
 * Fills the gacha confirmation dialog from the request's "payinfo", "ticketImage", "title",
 * "process" and "onClose" entries. It shows orb icons for orb pay types, and otherwise medal icons
 * taken from the ticket image. OK runs the supplied process and then closes, and unload calls
 * onClose when one was given.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using App.Controller.Gacha;

namespace App.Controller.Gacha
{
	using Gacha = App.Model.Feature.Gacha;

	/// <summary>
	/// ガチャ実行の紫確認であるOrbGachaConfirmDialogのロジック.
	/// </summary>
	public class OrbGachaConfirmDialogController : DialogController
	{
		[SerializeField]
		private App.View.Common.TextView orb;
		[SerializeField]
		private App.View.Common.TextView orbType;
		[SerializeField]
		private App.View.Common.TextView orbTitle;
		[SerializeField]
		private App.View.Common.TextView title;
		/// <summary>ガチャのオーブアイコン.</summary>
		[SerializeField]
		GameObject[] orbIcon;
		/// <summary>ガチャのメダルアイコン.</summary>
		[SerializeField]
		private App.View.Common.SpriteView[] medalIcon;

		private Action onOKFunc;
		private Action onClose;

		/// <summary>各画面から渡ってくる内容を元にダイアログに表示する文言を作る.</summary>
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			var result = request.Get<App.Model.Feature.PayInfo>("payinfo");
			bool isPaid = result.type == Gacha.PayType.pay_orb;
			// isOrb is true for every type except ticket, so orb, pay_orb and direct show orb
			// text. isPaid picks the paid-orb label only for pay_orb.
			bool isOrb = result.type != Gacha.PayType.ticket;
			// The large number shown is the user's stock, while needAmount goes into the title
			// format.
			int count = result.stockAmount;
			string ticketImage = request.Get<string>("ticketImage");
			onOKFunc = request.Get< System.Action >("process");
			onClose = request.Get<System.Action>("onClose");

			orb.text = "" + count;
			if (isOrb) {
				orbType.text = isPaid ? Localization.Get("GachaConfirmDialogPaidOrb") : Localization.Get("GachaConfirmDialogPossessionOrb");
			} else {
				orbType.text = Localization.Get("GachaConfirmDialogPossessionMedal");
			}
			orbTitle.text = string.Format(Localization.Get(isOrb ? "OrbGachaConfirmLabel": "MedalGachaConfirmLabel"), result.needAmount );
			if (isOrb) {
				foreach (var g in orbIcon) {
					g.SetActive(true);
				}
				foreach (var mi in medalIcon) {
					mi.gameObject.SetActive(false);
				}
			} else {
				foreach (var g in orbIcon) {
					g.SetActive(false);
				}
				foreach (var mi in medalIcon) {
					mi.gameObject.SetActive(true);
					mi.atlas = new Model.Master.Item().GetAtlas(ticketImage);
					mi.spriteName = ticketImage;
				}
			}
			title.text	= request.Get<string>("title");
			
			yield return 0;
		}

		/// <summary>OKボタンが押された時の処理 引数から処理を受け取って実行.</summary>
		public void OnClickOK()
		{
			// OK is ignored while the close button is disabled; the process runs before Close.
			if (this.closeDialogButton.buttonEnabled == false)
			{
				return;
			}

			this.onOKFunc();
			this.Close(true);
		}

		public override IEnumerator OnUnload()
		{
			if ((onClose != null) && (onClose != default(System.Action)))
			{
				onClose();
			}
			yield return 0;
		}
	}

}
