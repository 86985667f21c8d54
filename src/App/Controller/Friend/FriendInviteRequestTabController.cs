/*
 * Lists invitation candidates and lets the player send a friend request from a row. ListUpdate
 * asks the service for candidates on every call and shows them. A request goes through
 * FriendManager's check, FriendService and a friend-list refresh, then runs ListUpdate again so
 * the list reflects the new state.
 */
namespace App.Controller.Friend
{
    using System.Collections;
    using App.Model.Friend;
    using App.View.Common;
    using App.View.Friend;
    using Sy.Util;
    using UnityEngine;

    /// <summary>
    /// 友達紹介申請タブ
    /// </summary>
    public class FriendInviteRequestTabController : TabController
    {
        #region Inspectorで設定するフィールド
        [SerializeField]
        private ScrollView listView = null;
        #endregion

        private App.Service.InvitationService service;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            this.service = Global.InvitationService;
            
            App.Util.CoroutineWrapper.BeginCoroutine(this.ListUpdate());

            yield return 0;
        }

        public IEnumerator ListUpdate()
        {
            // There is no cache check: each call sends the candidate request.
            yield return App.Util.CoroutineWrapper.BeginCoroutine(this.service.RequestCandidate());

            var data = this.service.candidates;
            this.listView.UpdateView(data, false, 0);
        }

        public IEnumerator FriendRequest(GameObject button)
        {
            // The row view is looked up on the button's direct parent.
            yield return App.Util.CoroutineWrapper.BeginCoroutine(this.FriendRequest(button.transform.parent.GetComponent<FriendInviteListChildView>()));
        }

        public IEnumerator FriendRequest(FriendInviteListChildView child)
        {
            Profile profile = child.GetProfile();

            // Returns without sending or refreshing when FriendManager.CheckRequesting reports
            // false.
            if (!App.Util.FriendManager.CheckRequesting())
            {
                yield break;
            }

            // 申請実行
            yield return App.Util.CoroutineWrapper.BeginCoroutine(Global.FriendService.RequestFriendRequest(profile.cid));

            string errorMessage = App.Util.FriendManager.GetFriendRequestError();

            if (!string.IsNullOrEmpty(errorMessage))
            {
                // The error text is used as a Localization key. The dialog is not awaited, and the
                // refresh below still runs.
                App.Util.CoroutineWrapper.BeginCoroutine(App.Util.ConfirmDialogManager.Instance.ShowDialog(Localization.Get(errorMessage), "OK", null, true, false));
            }

            // フレンドリストの更新
            yield return App.Util.CoroutineWrapper.BeginCoroutine(Global.UpdateFriendList(false));

            yield return App.Util.CoroutineWrapper.BeginCoroutine(this.ListUpdate());
        }
    }
}
