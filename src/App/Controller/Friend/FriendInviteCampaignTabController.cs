/*
 * Shows the friend-invitation campaign tab: a background texture loaded for the campaign's feature
 * id, plus one clear mark per completed reward step at positions given by the server. GetCampaign
 * reuses the cached InvitationService.friendInvite while its feature's session is open, and
 * otherwise requests it again and starts the texture load without waiting. The invite button
 * switches the parent dialog to tab 3, and the caution button opens the campaign's caution page in
 * a web view. Marks are destroyed on unload, while BackgroundDestroy releases the texture and its
 * resource slot.
 */
namespace App.Controller.Friend
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using App.Model.Users;
    using App.Util;
    using App.View.Common;
    using BattleServer.Shared.Util;
    using Sy.Util;
    using UnityEngine;

    /// <summary>
    /// 友達紹介タブ
    /// </summary>
    public class FriendInviteCampaignTabController : TabController
    {
        #region Inspectorで設定するフィールド
        [SerializeField]
        private UITexture background = null;
        [SerializeField]
        private GameObject clearMark = null;
        [SerializeField]
        private GameObject inviteButton = null;
        #endregion

        /// <summary>
        /// Clones made by ShowClearMark, kept so that OnUnload can destroy them.
        /// </summary>
        private List<GameObject> clearMarks = new List<GameObject>();
        private App.Service.InvitationService service = null;

        private FriendInviteDialogController parentController
        {
            get
            {
                return this.GetParentController() as FriendInviteDialogController;
            }
        }

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            this.service = Global.InvitationService;

            yield return App.Util.CoroutineWrapper.BeginCoroutine(this.GetCampaign());

            this.ShowClearMark();

            yield return 0;
        }

        private IEnumerator GetCampaign()
        {
            // キャッシュ情報があるなら再通信しない
            if (service.friendInvite != null)
            {
                // The cache counts as valid only from sessionFrom up to, but not including,
                // sessionTo of the campaign's feature. On a valid cache the texture load is
                // skipped too.
                var feature = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.FeatureCacher, App.Model.Master.Feature>.Instance().FindFromID(service.friendInvite.feature_id);
                var now = App.Service.HttpClient.ServerTimeNow;

                if (now >= feature.sessionFrom && now < feature.sessionTo)
                {
                    yield break;
                }
            }

            yield return App.Util.CoroutineWrapper.BeginCoroutine(service.RequestIndex());

            // Started without waiting, so OnLoad places the marks while the texture may still be
            // loading.
            App.Util.CoroutineWrapper.BeginCoroutine(this.ShowTexture());
        }

        private IEnumerator ShowTexture()
        {
            // For a feature id of 12, this gives invitation_12, the texture name invitation_12_CP
            // and a path of Offerwall combined with invitation_12.
            var backgroundId = string.Format("invitation_{0}", service.friendInvite.feature_id);
            var textureName = string.Format("{0}_CP", backgroundId);
            var path = BattleServer.Shared.Util.Util.PathCombine("Offerwall", backgroundId);

            // Any invitation asset loaded earlier is released before the new path is requested.
            SySingleton<SyResourcesSlot>.Instance.Invitation.Destroy();
            SySingleton<SyResourcesSlot>.Instance.Invitation.Request(path, false);

            yield return App.Util.CoroutineWrapper.BeginCoroutine(Sy.Util.SyResources.Load(path, false, (handle) =>
            {
                // Skips the assignment when this object's GameObject compares equal to null, which
                // Unity reports for a destroyed object.
                if (this.gameObject == null)
                {
                    return;
                }

                Texture2D texture = handle.GetObject<Texture2D>(textureName);

                this.background.mainTexture = texture;
            }), this);

            yield return 0;
        }

        private void ShowClearMark()
        {
            var levels = service.friendInvite.reward.friend_level.Keys.ToArray();

            // One mark is made per reward level key, capped by the number of positions in
            // complete; for example, 5 levels and 2 positions give 2 marks.
            for (int i = 0; i < levels.Length && i < service.friendInvite.complete.Length; ++i)
            {
                var mark = UnityEngine.Object.Instantiate(this.clearMark) as GameObject;
                mark.SetActive(true);
                // The clone sits beside the template under the same parent, with rotation and
                // scale reset before the position is applied.
                mark.transform.parent = this.clearMark.transform.parent;
                mark.transform.localRotation = Quaternion.identity;
                mark.transform.localScale = Vector3.one;
                var pos = service.friendInvite.complete[i];
                // Each entry holds x at index 0 and y at index 1, converted to float; z is left at
                // 0.
                mark.transform.localPosition = new Vector3(pos[0] * 1.0f, pos[1] * 1.0f);
                this.clearMarks.Add(mark);
            }
        }

        /// <summary>
        /// 招待ボタン押下
        /// </summary>
        private void OnClickInviteButton()
        {
            // 招待へ
            this.parentController.ShowTab(3);
        }

        private void OnClickCautionButton()
        {
            App.Util.CoroutineWrapper.BeginCoroutine(
                        Global.SceneManager.ShowDialog(
                            App.Util.SceneManager.Prefabs.WebViewDialog,
                            ControllerRequest.Create("url", service.friendInvite.caution_url)), this);
        }

        public void BackgroundDestroy()
        {
            this.background.mainTexture = null;
            SySingleton<SyResourcesSlot>.Instance.Invitation.Destroy();
        }

        public override IEnumerator OnUnload()
        {
            foreach (var mark in this.clearMarks)
            {
                Destroy(mark);
            }
            this.clearMarks.Clear();

            yield return App.Util.CoroutineWrapper.BeginCoroutine(base.OnUnload());
        }
    }
}
