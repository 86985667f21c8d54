/*
 * Opens the friend dialog. It keeps the caller's close callback and refreshes the friend list
 * through Global.UpdateFriendList. It then opens the first tab without its click sound and plays
 * the balloon sound once. ClickBackButton closes the dialog through the scene manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.View.Common;
using App.View.Common.Button;
using App.View.Friend;
using Sy.Util;

namespace App.Controller.Friend
{
    public class FriendDialogController : DialogController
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
            
			// フレンドリストの取得
			yield return App.Util.CoroutineWrapper.BeginCoroutine(Global.UpdateFriendList(false));
			
			// tabManagerの初期化
			List<GameObject> tabButtons = this.tabManager.GetTabs();
			
			// 取得したTabChangeButton(TabManager)オブジェクトから TabChangeButton(Common)を取得する
			TabChangeButton tabChangeButton = tabButtons[0].GetComponent<TabChangeButton>();
            // The first tab in the manager's list is opened as if clicked, with its own sound
            // skipped; at least one tab must exist.
            tabChangeButton.OnClickWithoutSE();
            SyAudio.PlaySE("sys_balloon");
		}

		/// <summary>
		/// 戻るボタン
		/// </summary>
		public void ClickBackButton(){
			Global.SceneManager.CloseDialog(this);
		}
	}
}
