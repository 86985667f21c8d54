/*
 * Drives the status summary dialog's actions for the user it shows. Each friend action (request,
 * cancel, accept, remove, block, unblock) calls Global.FriendService with that user's cid, then
 * reads FriendManager.GetFriendRequestError: a non-empty message opens an error dialog and ends
 * the coroutine, otherwise UpdateStatusBtton refreshes the friend list and the controller's
 * buttons. The Show methods open sub-dialogs through a ControllerRequest, passing this view's
 * Reload, ReloadAndBuild, OnChangeEquipment, OnCloseStart or OnChangeJob as named callbacks. jobId
 * holds the own user's job from before a job change, so BuildAvatar can tell whether to play the
 * job change animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.Util;
using UnityEngine;
using Sy.Util;
using App.View.Actor;
using App.View.Common;
using App.Controller;
using App.Controller.Quest;
using App.Controller.Chat;
using App.Controller.Status;
using UnityEngine.Serialization;
using App.Model.Users;
using App.Model;

namespace App.View.Status
{
    /// <summary>
    /// ステータス表示ビュー
    /// </summary>
    public class StatusSummaryView : ViewBase
    {

        /// <summary>
        /// ※【対処】　ダイアログ上で【プロローグ】→【魔法剣士】の転職を試みると表示が崩れる
        /// </summary>
        private int? jobId;

        /// <summary>
        /// Returns the user held by the dialog's StatusSummaryDialogController; every friend, block
        /// and report call below reads its cid, muid or nickname from here, fetching it afresh on
        /// each call.
        /// </summary>
        public UserStatus GetUser()
        {
            var controller = GetController() as StatusSummaryDialogController;
            return controller.GetUserStatus();
        }

        /// <summary>
        /// The friend list is reloaded first so SetFriendStatusType works from current data, and
        /// the dispatcher notification is awaited before SetDressColor runs.
        /// </summary>
        public IEnumerator UpdateStatusBtton()
        {
            var controller = GetController() as StatusSummaryDialogController;
            yield return Global.UpdateFriendList().BeginCoroutine();
            controller.SetFriendStatusType();
            yield return controller.Dispatcher.NotifyAsync().BeginCoroutine();
            controller.SetDressColor();
        }

        /// <summary>
        /// 相手フレンド申請キャンセル
        /// </summary>
        /// <returns></returns>
        public IEnumerator FriendCancel()
        {
            // Every request method below has the same shape: await the request, then the error
            // check decides between an error dialog and a button refresh.
            yield return Global.FriendService.RequestFriendCancel(GetUser().cid).BeginCoroutine();

            var errorMessage = FriendManager.GetFriendRequestError();
            if (!string.IsNullOrEmpty(errorMessage))
            {
                // The error dialog is started without being awaited, and yield break skips the
                // refresh, so the buttons keep the state they had before the failed request.
                SySingleton<ConfirmDialogManager>.Instance.ShowDialog(errorMessage, "OK").BeginCoroutine();
                yield break;
            }

            yield return UpdateStatusBtton().BeginCoroutine();
        }

        /// <summary>
        /// フレンド解除
        /// </summary>
        /// <returns></returns>
        public IEnumerator FriendRemove()
        {
            //　フレンドリストからの削除
            if (Global.FriendService.photonFriendList.ContainsKey(GetUser().muid))
            {
                // The local entry is keyed by muid while the server request uses cid; it is
                // removed before the request is sent, so it is gone even if the request then
                // reports an error.
                Global.FriendService.photonFriendList.Remove(GetUser().muid);
            }

            yield return Global.FriendService.RequestFriendRemove(GetUser().cid).BeginCoroutine();

            var errorMessage = FriendManager.GetFriendRequestError();
            if (!string.IsNullOrEmpty(errorMessage))
            {
                SySingleton<ConfirmDialogManager>.Instance.ShowDialog(errorMessage, "OK").BeginCoroutine();
                yield break;
            }

            yield return UpdateStatusBtton().BeginCoroutine();
            // A successful removal also reloads the chat dialog's personal tab, when that dialog
            // is open.
            ReloadFrindChatTab();
        }

        /// <summary>
        /// フレンド申請承認
        /// </summary>
        /// <returns></returns>
        public IEnumerator FriendAccept()
        {
            yield return Global.FriendService.RequestFriendAccept(GetUser().cid).BeginCoroutine();

            var errorMessage = FriendManager.GetFriendRequestError();
            if (!string.IsNullOrEmpty(errorMessage))
            {
                SySingleton<ConfirmDialogManager>.Instance.ShowDialog(errorMessage, "OK").BeginCoroutine();
                yield break;
            }

            yield return UpdateStatusBtton().BeginCoroutine();
        }

        /// <summary>
        /// フレンド申請
        /// </summary>
        /// <returns></returns>
        public IEnumerator FriendRequest()
        {
            // When CheckRequesting returns false, no request is sent and no dialog or refresh
            // happens here.
            if (!FriendManager.CheckRequesting())
            {
                yield break;
            }

            yield return Global.FriendService.RequestFriendRequest(GetUser().cid).BeginCoroutine();

            var errorMessage = FriendManager.GetFriendRequestError();
            if (!string.IsNullOrEmpty(errorMessage))
            {
                SySingleton<ConfirmDialogManager>.Instance.ShowDialog(errorMessage, "OK").BeginCoroutine();
                yield break;
            }

            yield return UpdateStatusBtton().BeginCoroutine();
        }

        /// <summary>
        /// ブラック解除
        /// </summary>
        /// <returns></returns>
        public IEnumerator UnBlacklistUser()
        {
            yield return Global.FriendService.RequestFriendUnBlock(GetUser().cid).BeginCoroutine();

            var errorMessage = FriendManager.GetFriendRequestError();
            if (!string.IsNullOrEmpty(errorMessage))
            {
                SySingleton<ConfirmDialogManager>.Instance.ShowDialog(errorMessage, "OK").BeginCoroutine();
                yield break;
            }

            yield return UpdateStatusBtton().BeginCoroutine();
        }

        /// <summary>
        /// ブラックリストに無理やり登録。端末UIから起動。
        /// </summary>
        public void BlacklistUser()
        {
            // Shows the same confirmation as FriendBlock but is not awaited and passes an extra
            // trailing argument; FriendBlockRun is handed to the dialog as a callback, so the
            // block request is run from the dialog, not from here.
            SySingleton<ConfirmDialogManager>.Instance.ShowDialog((GetUser().nickname + Localization.Get("BlockTitle")), Localization.Get("BlockNote"), "ok", "Cancel", this.FriendBlockRun, null, true, false, -18).BeginCoroutine(this);
        }

        /// <summary>
        /// ブロック
        /// </summary>
        /// <returns></returns>
        public IEnumerator FriendBlock()
        {
            // Unlike BlacklistUser, this coroutine waits until the confirmation dialog has
            // finished.
            yield return SySingleton<ConfirmDialogManager>.Instance.ShowDialog((GetUser().nickname + Localization.Get("BlockTitle")), Localization.Get("BlockNote"), "ok", "Cancel", this.FriendBlockRun, null, true, false).BeginCoroutine(this);
        }

        /// <summary>
        /// ブロック
        /// </summary>
        /// <returns></returns>
        public IEnumerator FriendBlockRun()
        {
            yield return Global.FriendService.RequestFriendBlock(GetUser().cid).BeginCoroutine();

            var errorMessage = FriendManager.GetFriendRequestError();
            if (!string.IsNullOrEmpty(errorMessage))
            {
                SySingleton<ConfirmDialogManager>.Instance.ShowDialog(errorMessage, "OK").BeginCoroutine();
                yield break;
            }

            yield return UpdateStatusBtton().BeginCoroutine();
            // Like FriendRemove, a successful block reloads the personal chat tab.
            ReloadFrindChatTab();
        }

        //装備詳細表示
        public IEnumerator EquipmentDetailShow()
        {
            // Returns early when the equipment dialog is already open, so a second tap does not
            // stack another one; the skill dialog below uses the same guard, the command dialog
            // does not.
            if (Global.SceneManager.DialogIsActive(SceneManager.Prefabs.EquipmentDialog))
                yield break;
            var req = new ControllerRequest();
            // When the dialog starts closing, OnCloseStart calls ExecuteBuildAvatar without the
            // job change flag, so the avatar is only touched when the current panel is the quest
            // lobby; each equipment change reloads the controller through OnChangeEquipment.
            DialogController.OnCloseStart closeEvent = this.OnCloseStart;
            req.Set<DialogController.OnCloseStart>("OnCloseStart", closeEvent);
            System.Action method = this.OnChangeEquipment;
            req.Set<System.Action>("OnChangeEquipment", method);


            yield return Global.SceneManager.ShowDialog(App.Util.SceneManager.Prefabs.EquipmentDialog, req, true).BeginCoroutine();
        }

        //指令セット表示
        public IEnumerator CommandSetShow()
        {
            var req = new ControllerRequest();
            System.Action method = this.Reload;
            req.Set<System.Action>("OnChangeCommand", method);

            yield return Global.SceneManager.ShowDialog(App.Util.SceneManager.Prefabs.BattleCommandDialog, req, true).BeginCoroutine();
        }

        //固有スキルセット表示
        public IEnumerator SkillSetShow()
        {
            if (Global.SceneManager.DialogIsActive(SceneManager.Prefabs.SkillLearnDialog))
                yield break;
            var req = new ControllerRequest();
            System.Action reload = this.Reload;
            // Learning or checking a skill only reloads the controller; a skill reset also
            // rebuilds the avatar, passing true so the build happens outside the quest lobby as
            // well.
            System.Action rebuild = this.ReloadAndBuild;
            req.Set<System.Action>("OnSkillLearn", reload);
            req.Set<System.Action>("OnSkillCheck", reload);
            req.Set<System.Action>("OnSkillReset", rebuild);

            yield return Global.SceneManager.ShowDialog(App.Util.SceneManager.Prefabs.SkillLearnDialog, req, true).BeginCoroutine();
        }

        //ステータス詳細表示
        public IEnumerator StatusDetailShow()
        {
            // The detail dialog receives the displayed user, which is not necessarily the own
            // user, under the "UserStatus" key.
            var request = ControllerRequest.Create("UserStatus", GetUser());

            yield return Global.SceneManager.ShowDialog(App.Util.SceneManager.Prefabs.StatusDetailsDialog, request, true)
                .BeginCoroutine();
        }

        public void OnClickJobChange()
        {
            // Records the own user's job before the dialog opens so BuildAvatar can compare it
            // afterwards. Example: recorded job 3, the player switches to job 5, the rebuild sees
            // 3 != 5 and plays the animation.
            jobId = Global.UserService.OwnUser.job_id;
            var req = new ControllerRequest();
            System.Action method = this.OnChangeJob;
            req.Set<System.Action>("OnChangeJob", method);

            // Started without waiting, so this method returns while the job change dialog is still
            // open.
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(App.Util.SceneManager.Prefabs.JobChangeDialog, req, true));
        }

        void OnChangeJob()
        {
            // After a job change the avatar is rebuilt and the controller reloaded, then the
            // current panel's bindings get the own user, its job's exp bar and the needed-exp
            // text: "MAX" at max level, otherwise NeedExp formatted into the localized
            // NeedExpLabel.
            ExecuteBuildAvatar(true);
            Reload();
            var panel = Global.SceneManager.GetCurrentPanel();
            panel.Dispatcher.Set("user", Global.UserService.OwnUser);
            panel.Dispatcher.Set("expBar", Global.UserService.OwnUser.CurrentJob.CalculateJobExpBar());
            panel.Dispatcher.Set("needExp", Global.UserService.OwnUser.CurrentJob.isMaxLevel ? "MAX" : string.Format(Localization.Get("NeedExpLabel"), Global.UserService.OwnUser.CurrentJob.NeedExp()));
            panel.Dispatcher.Notify();
        }
        /// <summary>
        /// コントローラを再ロードする
        /// </summary>
        public void OnChangeEquipment()
        {
            Reload();
        }
        void Reload()
        {
            var controller = GetController() as StatusSummaryDialogController;
            // Nothing is reloaded when the controller is missing or its game object is inactive,
            // so callbacks that fire after the dialog has closed do nothing.
            if (controller == null || !controller.gameObject.activeSelf)
            {
                return;
            }
            // Reloads with the controller's own request, then StatusChanged runs on the reloaded
            // state.
            controller.Reload(controller.request, true);
            controller.StatusChanged();
        }

        void ReloadAndBuild()
        {
            Reload();
            ExecuteBuildAvatar(true);
        }

        void ReloadFrindChatTab()
        {
            var controller = Global.SceneManager.FindDialog(App.Util.SceneManager.Prefabs.ChatDialog) as ChatDialogController;
            // Acts only when the chat dialog is open and its current tab is a personal channel;
            // the tab is reloaded first, then the top friend is selected in it.
            if ((controller != null) && (controller.GetCurrentChatTab().ChannelType == Model.Chat.ChannelType.personal))
            {
                controller.GetCurrentChatTab().Reload(null, true);
                FriendChatTabController fct = controller.GetCurrentChatTab() as FriendChatTabController;
                fct.SelectTopFriend();
            }
        }
        void OnCloseStart()
        {
            ExecuteBuildAvatar();
        }

        public void ExecuteBuildAvatar(bool isJobChange = false)
        {
            // In the quest lobby the avatar's touch event is refreshed for the own user whatever
            // the flag is; elsewhere the avatar is rebuilt only when isJobChange is true.
            if (Global.SceneManager.CurrentPanelIs<QuestLobbyPanelController>())
            {
                var panel = (QuestLobbyPanelController)Global.SceneManager.GetCurrentPanel();
                panel.UpdateAvatarTouchEvent(Global.UserService.OwnUser.uid).BeginCoroutine();
            }
            else if (isJobChange)
            {
                BuildAvatar().BeginCoroutine(this);
            }
        }

        IEnumerator BuildAvatar()
        {
            // The new avatar is placed under the same parent as the own user's currently cached
            // avatar.
            var avatarParent = AvatarCache.Instance.GetAvatar(Global.UserService.OwnUser.uid).transform.parent;
            var obj = AvatarCache.Instance.CreateAndPut(Global.UserService.OwnUser.status, avatarParent, DateTime.Now, false);
            // The animation plays only when a job was recorded and differs from the current one; a
            // null jobId, as before the job change dialog has ever opened, skips it.
            if (jobId != null && jobId != Global.UserService.OwnUser.job_id)
            {
                App.View.Common.Avatar.RunJobChangeAnim(obj);
            }
            yield return AvatarCache.Instance.WaitForBuilding(Global.UserService.OwnUser.uid).BeginCoroutine();
            // Once building finishes, jobId is updated, so a later rebuild without a job change,
            // such as after a skill reset, does not animate again; resources outside the cache's
            // keep list are then freed.
            jobId = Global.UserService.OwnUser.job_id;
            AvatarCache.Instance.FreeAvatarResourcesAll(AvatarCache.Instance.GetKeepList());
        }

        public IEnumerator ReportUser()
        {
            var request = new ControllerRequest();
            // The report dialog receives the displayed user's nickname and cid.
            request.Set("name", GetUser().nickname);
            request.Set("cid", GetUser().cid);
            yield return Global.SceneManager.ShowDialog(App.Util.SceneManager.Prefabs.ReportUserDialog, request, true).BeginCoroutine();
        }
    }
}
