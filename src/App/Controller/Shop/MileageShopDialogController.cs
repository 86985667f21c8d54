/*
 * Mileage shop dialog. It refreshes the user and owned artifacts, shows the mileage balance, and
 * blocks input to the gacha top screen beneath while open. It labels one tab per exchange series
 * from the server. Selecting the first tab fills the list. MileageTabChangeButton does the filling
 * and records itself as CurrentTab.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Sollevik;
using App.Util;
using Prefabs = App.Util.SceneManager.Prefabs;
using App.Controller.Gacha;
using App.Model;
using App.Model.Master;
using App.View.Common.Button;
using App.View.Common;
using App.View.Shop;
using BattleServer.Shared.Logic;
using UnityEngine.UI;

namespace App.Controller.Shop {
	public class MileageShopDialogController : DialogController
    {
        [SerializeField] private TabManager tabManager;
        [SerializeField] private MileageTabChangeButton[] tabChangeButton;
    	public MileageExchangeDialogController exchangeDialogController;	// 詳細ダイアログの参照。ボタンProtectのため

    	[SerializeField] private GameObject scrollTab;	// タブのスクロール格納部分
    	public MileageTabChangeButton CurrentTab { get; set; }

        [SerializeField] private TextView textView;

		/// <summary>
		/// Set only when opened over the gacha top panel; OnUnload re-enables it.
		/// </summary>
		private GraphicRaycaster rayCaster;

		public override IEnumerator OnLoad (ControllerRequest request)
        {
            yield return this.BeginCoroutine(Global.UserService.RequestOwnUser(false));
            yield return this.BeginCoroutine(Global.ArtifactService.RequestList(true));
            // Owned artifacts are refreshed so exchange dialogs count current copies.
            UserArtifactCacher.Instance().UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);

            this.UpdateCurrentCoin();
            this.scrollTab.gameObject.SetActive(true);

            if(Global.SceneManager.CurrentPanelIs<GachaTopPanelController>()) {
            	var panel = Global.SceneManager.GetCurrentPanel() as GachaTopPanelController;
            	rayCaster = panel.GachaTopController.GetComponent<GraphicRaycaster>();
            	rayCaster.enabled = false;
            }

        	yield return this.BeginCoroutine(Global.GachaService.RequestExchangeList());

        	// Buttons past the number of series have their tab hidden, e.g. 4 buttons and 3 series
        	// hide the fourth tab. The others take the series name.
        	for(int i = 0; i < tabChangeButton.Length; i++){
        		if(Global.GachaService.responseExchangeSeries.Length <= i) {
        			tabManager.GetTabs(null)[tabChangeButton[i].tabIndex].SetActive(false);
        			continue;
        		}
	        	tabChangeButton[i].Text = Global.GachaService.responseExchangeSeries[i].name;
        	}

			tabChangeButton[0].OnClickWithoutSE();	// OnLoad前で呼ぶと、UnityのTabボタンの拡大処理とうまく嚙み合わないらしく、表示バグる場合あり

        	this.BeginCoroutine(DelayedReposiiton());
        }

        public void UpdateCurrentCoin()
        {
        	textView.text = Global.UserService.OwnUser.privacyData.gacha_mileage.ToString();
        }

        // タブの終了位置が出力されるタイミングの関係上、
        // Tabのポジションをリセットしておくと、重なる表示がちらついた時に消える表示がもう一度表示されて、
        // きれいに消えなかったのを、遅延して強制初期化することで回避
        IEnumerator DelayedReposiiton()
		{
			yield return new WaitForEndOfFrame();
			this.tabChangeButton[0].ResetTabsPosition();
		}

		public void OnClickLawLink ()
		{
			// Opens the web view dialog with a fixed relative path, as a coroutine tied to this
			// dialog.
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(Prefabs.WebViewDialog, ControllerRequest.Create(new
				{
					url = "law/tokusho",
				})), this);
		}

        public override IEnumerator OnUnload ()
        {
        	if(rayCaster!=null) {
        		rayCaster.enabled = true;
        		rayCaster = null;
        	}
			yield return this.BeginCoroutine(base.OnUnload());
        }
    }
}
