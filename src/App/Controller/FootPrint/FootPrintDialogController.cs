/*
 * Opens the footprint dialog. It keeps the caller's close callback and waits for the full
 * footprint list and then the full friend list to load. It then selects the first tab without its
 * click sound and plays the balloon sound. Both requests finish before any tab is shown, so a tab
 * that reads the footprint service sees the response fetched here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.View.Common;
using Sy.Util;

namespace App.Controller.FootPrint
{
    public class FootPrintDialogController : DialogController
    {
        #region Inspectorで設定するフィールド
        [SerializeField]
        /// <summary>
        /// タブマネージャー
        /// </summary>
        private TabManager tabManager = null;
        #endregion

        /// <summary>
        /// initialize.
        /// </summary>
        /// <param name="request">Request.</param>
        public override IEnumerator OnLoad(ControllerRequest request)
        {
            this.onCloseStart = request.Get<OnCloseStart>("closeEvent");

            yield return App.Util.CoroutineWrapper.BeginCoroutine(Global.FootPrintService.RequestFootPrintAllList());

            yield return App.Util.CoroutineWrapper.BeginCoroutine(Global.FriendService.RequestFriendAllList());

			// tabManagerの初期化
			List<GameObject> tabButtons = this.tabManager.GetTabs();
			
			// 取得したTabChangeButton(TabManager)オブジェクトから TabChangeButton(Common)を取得する
            App.View.Common.Button.TabChangeButton tabChangeButton = tabButtons[0].GetComponent<App.View.Common.Button.TabChangeButton>();
            // OnClickWithoutSE is used so that only the balloon sound below plays on opening;
            // tabButtons must hold at least one tab.
            tabChangeButton.OnClickWithoutSE();
            SyAudio.PlaySE("sys_balloon");
        }

        /// <summary>
        /// 戻るボタン
        /// </summary>
        public void ClickBackButton()
        {
            Global.SceneManager.CloseDialog(this);
        }
    }
}
