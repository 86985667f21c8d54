/*
 * Opens the friend-invitation dialog in one of two layouts. When the feature list holds an
 * invitation campaign that is running now, the tab manager is shown, the friend list is refreshed
 * and the first tab opens. Otherwise only the no-campaign tab is shown and loaded. ShowTab is
 * public; the campaign tab uses it to jump to the invite tab. Unloading clears InvitationService's
 * cached friends, candidates and invitation, then releases the campaign background.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.Service;
using App.View.Common;
using App.View.Common.Button;
using Sy.Util;
using System;

namespace App.Controller.Friend
{
    /// <summary>
    /// 友達紹介コントローラー
    /// </summary>
    public class FriendInviteDialogController : DialogController
    {
        #region Inspectorで設定するフィールド
        /// <summary>
        /// タブマネージャー
        /// </summary>
        [SerializeField]
        private TabManager tabManager = null;

        [SerializeField]
        private TabChangeButton noCampaignTab = null;

        [SerializeField]
        private FriendInviteCampaignTabController campaignTab = null;
        #endregion

        private bool isCampaign = false;

        /// <summary>
        /// initialize.
        /// </summary>
        /// <param name="request">Request.</param>
        public override IEnumerator OnLoad(ControllerRequest request)
        {
            this.onCloseStart = request.Get<OnCloseStart>("closeEvent");

            // キャンペーンは複数存在しないので、最初に見つかったものを展開する
            var index = Array.FindIndex(Global.FeatureService.featureList, child =>
            {
                if (child.type != "campaign")
                {
                    return false;
                }

                if (child.sub_type != "invitation")
                {
                    return false;
                }

                if (HttpClient.ServerTimeNow < child.sessionFrom)
                {
                    return false;
                }

                if (HttpClient.ServerTimeNow > child.to)
                {
                    return false;
                }

                return true;
            });

            // FindIndex returns -1 when nothing matches, which selects the no-campaign layout.
            this.isCampaign = index >= 0;

            if (this.isCampaign)
            {
                this.tabManager.gameObject.SetActive(true);
                this.noCampaignTab.gameObject.SetActive(false);

                // フレンドリストの取得
                yield return App.Util.CoroutineWrapper.BeginCoroutine(Global.UpdateFriendList(false));

                this.ShowTab(0);
            }
            else
            {
                this.tabManager.gameObject.SetActive(false);
                this.noCampaignTab.gameObject.SetActive(true);

                yield return App.Util.CoroutineWrapper.BeginCoroutine(this.noCampaignTab.LoadTab());
            }

            yield return 0;
        }

        /// <summary>
        /// index is a position in the tab manager's list and must fall within it. The tab is opened
        /// as if clicked, without its own sound, and the balloon sound plays.
        /// </summary>
        public void ShowTab(int index)
        {
            // tabManagerの初期化
            List<GameObject> tabButtons = tabManager.GetTabs();

            // 取得したTabChangeButton(TabManager)オブジェクトから TabChangeButton(Common)を取得する
            TabChangeButton tabChangeButton = tabButtons[index].GetComponent<TabChangeButton>();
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

        public override IEnumerator OnUnload()
        {
            // 情報を削除しないと退出後に通信が強制発生するので
            Global.InvitationService.friends = null;
            Global.InvitationService.candidates = null;
            Global.InvitationService.friendInvite = null;

            yield return App.Util.CoroutineWrapper.BeginCoroutine(base.OnUnload());

            // Campaginでくっついてるタブで書き換え
            this.campaignTab.BackgroundDestroy();
        }
    }
}
