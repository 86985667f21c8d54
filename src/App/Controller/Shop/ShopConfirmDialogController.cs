/*
 * Confirms spending orbs to cover a shortage of AP or lupi, then runs the caller's "process"
 * coroutine. OnLoad reads the request and shows the cost and the owned orbs. It also offers an
 * "all" button that refills AP to its maximum when the missing AP is at least the requested point.
 * Both buy paths check the orb balance first and fall back to ShowShop when it is short. In
 * smoke-test mode, Update presses the all button automatically.
 */
using App.Model.Shop;
using App.Util;
using BattleServer.Shared.Logic;
using System;
using System.Collections;
using UnityEngine;
using Sy;


namespace App.Controller.Shop
{
	public class ShopConfirmDialogController : DialogController
	{
		[SerializeField]
		private App.View.Common.TextView orb;
		[SerializeField]
		private App.View.Common.TextView lupi;
		[SerializeField]
		private App.View.Common.TextView title;
		[SerializeField]
		private App.View.Common.TextView name;
		[SerializeField]
		private App.View.Common.SpriteView icon;
		[SerializeField]
		private App.View.Common.TextView quantity;
		[SerializeField]
		private App.View.Common.TextView allOrb;
		[SerializeField]
		private UIButton allButton;
		[SerializeField]
		private UIButton resolveButton;

		private Func<IEnumerator> onBuyFunc;
		private Func<IEnumerator> onCloseFunc;
		private App.View.Common.Button.TabChangeButton shopTab;

		private int point;
		private string typeName;

		private float timeToNext = 0;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			onBuyFunc = request.Get<Func<IEnumerator>>("process");
			onCloseStart = request.Get<OnCloseStart>("close");
			point = request.Get<int>("point");
			lupi.text = point.ToString();
			orb.text = request.Get<int>("orb").ToString();
			typeName = request.Get<string>("name");
			// Any type name other than "AP" uses the lupi icon.
			icon.spriteName =  string.Format("icon_{0}_001", typeName == "AP" ? "AP" : "lupi");
			name.text = Localization.Get(typeName);
			shopTab = request.Get<App.View.Common.Button.TabChangeButton>("tab");
			timeToNext = 0;

			var time = Service.HttpClient.ServerTimeNow;
			var ap = Global.UserService.OwnUser.GetCurrentAp(time);
			// Example: ap_max 100, current AP 30 and point 50 give 70 missing, and 70 >= 50. The
			// all button then appears, priced at Orb.GetOrbByAp(70), and the resolve button moves
			// to x 110 to make room; otherwise it is centered at x 0.
			if (typeName == "AP" && Global.UserService.OwnUser.ap_max - ap >= point) {
				allButton.gameObject.SetActive(true);
				allOrb.text = Orb.GetOrbByAp(Global.UserService.OwnUser.ap_max - ap).ToString();
				resolveButton.transform.localPosition = new Vector3(110, -100);
			}
			else {
				allButton.gameObject.SetActive(false);
				resolveButton.transform.localPosition = new Vector3(0, -100);
			}

			quantity.text = Global.UserService.OwnUser.orb.ToString();
			title.text = string.Format(Localization.Get("ShopDialogShortLupiTitle"), name.text);

			Dispatcher.Notify();
			yield return 0;
		}

		void Update() 
		{
			if (Global.SceneManager.dialogLoading)
			{
				// ダイアログ読み込み中はスモークテストしない
				return;
			}
			
			if (SyPlayerPrefs.GetBool("IsSmokeTest")) {
				timeToNext += Time.deltaTime;
				// Once the configured delay passes, one automatic click starts. Setting the timer
				// to -120 delays the next one by 120 seconds plus that delay.
				if (timeToNext > ConfigCacher.Instance().Config.autoPlaySpeed.result) {
					CoroutineWrapper.BeginCoroutine(OnClickAllButton(), this);
					timeToNext = -120;
				}
			}
		}

		public IEnumerator OnClickBuyButton()
		{
			if(!closeDialogButton.buttonEnabled) {
				 yield break;
			}
			closeDialogButton.buttonEnabled = false;

			// 購入
			if(Global.UserService.OwnUser.orb < int.Parse(orb.text)) {
				yield return CoroutineWrapper.BeginCoroutine(ShowShop());
				// Only the shortage path re-enables the button; the other paths close the dialog.
				closeDialogButton.buttonEnabled = true;
				yield break;
			}

			// 消費処理
			if(typeName == "AP") {
				// APを使用
				var servise = new Service.ShopService();
				// The user record is reloaded after the restore so the push tags and the caller's
				// process see the new orb balance.
				yield return CoroutineWrapper.BeginCoroutine(servise.RestoreAp(point), this);
				// オーブ再取得
				yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true), this);
				// プッシュ通知のタグも更新する
				Global.UserService.SetOrbPushTags();
				// 処理
				yield return CoroutineWrapper.BeginCoroutine(onBuyFunc(), this);

			} else if(typeName.ToLower() == "lupi") {
				// ルピを使用
				yield return CoroutineWrapper.BeginCoroutine(onBuyFunc(), this);
			}
			
			Close(true);
		}

		public IEnumerator OnClickAllButton()
		{
			if (!closeDialogButton.buttonEnabled) {
				yield break;
			}
			closeDialogButton.buttonEnabled = false;

			// 購入
			if (Global.UserService.OwnUser.orb >= Orb.GetOrbByAp(Global.UserService.OwnUser.ap_max - Global.UserService.OwnUser.GetCurrentAp(Service.HttpClient.ServerTimeNow))) {
				var servise = new Service.ShopService();
				yield return CoroutineWrapper.BeginCoroutine(servise.RestoreAp(0), this);
				yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true), this);
				// プッシュ通知のタグも更新する
				Global.UserService.SetOrbPushTags();
				yield return CoroutineWrapper.BeginCoroutine(onBuyFunc(), this);
			} else {
				yield return CoroutineWrapper.BeginCoroutine(ShowShop(), this);
			}

			Close(true);
		}

		private IEnumerator ShowShop()
		{
			yield return CoroutineWrapper.BeginCoroutine( 
				ConfirmDialogManager.Instance.ShowDialog(
					"ShopDialogFailedTitle",
					"ShopDialogFailedNote",
					"ok",
					"Cancel",
					()=> {
						// A stored tab means this dialog sits inside the shop dialog. The action
						// switches tabs there, closes its open buy dialog, closes this dialog and
						// returns an empty enumerator.
						if(this.shopTab != null) {
							shopTab.OnClickWithoutSE();
							ShopDialogController dialog = Global.SceneManager.FindDialog(App.Util.SceneManager.Prefabs.ShopDialog) as ShopDialogController;
							dialog.CloseBuyDialog();
							
							Close(true);
							return new ArrayList().GetEnumerator(); 
						} 
						// Without a tab, the shop dialog opens with a close event that refreshes
						// the owned orb count shown here.
						OnCloseStart close = ()=>{ quantity.text = Global.UserService.OwnUser.orb.ToString(); } ;
						ControllerRequest request = ControllerRequest.Create(new object[]{ "closeEvent", close });
						return Global.SceneManager.ShowDialog(App.Util.SceneManager.Prefabs.ShopDialog, request, true);
						},
					null,
					true),
				this);
			
		}
	}
}
