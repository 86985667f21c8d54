/*
 * Guild options menu. OnLoad refreshes the player's guild through RequestGetGuild and then enables
 * buttons by role: the leader gets both the leader and sub-leader menus, a sub-leader gets only
 * the sub-leader menu, and anyone else gets neither. Most other handlers just open another dialog.
 * Leaving and dismissing the guild go through chains of confirm dialogs, where each OK callback
 * starts the next step. Both chains end in UpdateUserStatusAndCloseAllDialog, which reloads the
 * own user and closes the guild top dialog and this one.
 */
using System.Collections;
using App.Controller.Common;
using App.View.Common;
using App.Util;
using App.Model.Master;
using UnityEngine;

namespace App.Controller.Guild
{
    //ギルドオプション画面
    public class GuildOptionDialogController : DialogController
    {
        // ギルドマスターだけが触れる項目のリスト
        [SerializeField] private App.View.Common.Button.ButtonBase[] leaderMenuList;

        // サブリーダーも触れる
        [SerializeField] private App.View.Common.Button.ButtonBase[] subleaderMenuList;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            yield return CoroutineWrapper.BeginCoroutine(base.OnLoad(request));
            // RequestGetGuild must finish before InitializeButtonStatus, because the role check
            // reads OwnGuild's leader_cid and sub_leader_cids.
            yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestGetGuild());

            InitializeButtonStatus();
        }

        public void InitializeButtonStatus()
        {
            // Every button is disabled first, so a button cannot stay enabled from an earlier
            // call; only the role checks below turn buttons back on.
            foreach (var button in this.leaderMenuList)
            {
                button.buttonEnabled = false;
            }
            foreach (var button in this.subleaderMenuList)
            {
                button.buttonEnabled = false;
            }

            // The leader test comes first, so a leader whose cid also appears in sub_leader_cids
            // still gets the full leader menu.
            if (Global.UserService.OwnGuild.leader_cid == Global.UserService.OwnUser.cid)
            {
                foreach (var button in this.leaderMenuList)
                {
                    button.buttonEnabled = true;
                }
                foreach (var button in this.subleaderMenuList)
                {
                    button.buttonEnabled = true;
                }
            }
            else if (Global.UserService.OwnGuild.sub_leader_cids.Contains(Global.UserService.OwnUser.cid))
            {
                // サブリーダー判定
                foreach (var button in this.subleaderMenuList)
                {
                    button.buttonEnabled = true;
                }

            }
        }

        /// <summary>
        /// Each of these show handlers opens one dialog prefab, with no request data, and waits for
        /// it.
        /// </summary>
        public IEnumerator showGuildSearchDialog()
        {
            yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.SearchGuildDialog));
        }

        public IEnumerator showGuildTransferDialog()
        {
            yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.GuildTransferDialog));
        }

        public IEnumerator showGuildFireDialog()
        {
            yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.GuildFireDialog));
        }

        public IEnumerator showGuildSubLeaderDialog()
        {
            yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.GuildSubLeaderDialog));
        }

        //ギルド退会
        public void onClickConfirmGuildQuit()
        {
            string title = Localization.Get("GuildQuitTitle");
            string message = string.Format(Localization.Get("GuildQuitMessage"), Global.UserService.OwnGuild.name);

            var feature = Global.FeatureService.CurrentFeature;
            // During a feature whose sub_type is "maze", OK leads to a second warning in
            // guildEventConfirm instead of quitting at once. Leaving then needs two confirmations.
            if(feature != null && feature.sub_type == "maze") {
                // The dialog coroutine is started without being waited on, so this void handler
                // returns while the dialog is still open.
                CoroutineWrapper.BeginCoroutine(
                    App.Util.ConfirmDialogManager.Instance.ShowDialog(title, message, "ok", "Cancel", () => guildEventConfirm(), null, true),
                    this
                );
            }else{
                CoroutineWrapper.BeginCoroutine(
                    App.Util.ConfirmDialogManager.Instance.ShowDialog(title, message, "ok", "Cancel", () => quitGuild(), null, true),
                    this
                );
            }
        }

        //イベント中のギルド脱退確認
        public IEnumerator guildEventConfirm()
        {
            var title = Localization.Get("GuildQuitTitle");
            var feature = Global.FeatureService.CurrentFeature;
            var message = string.Format(Localization.Get("GuildEventRequestCaution"), feature.title);
            // This confirm dialog is also started without being awaited. The single yield below
            // only ends this coroutine; quitting happens later from the OK callback.
            CoroutineWrapper.BeginCoroutine(
                App.Util.ConfirmDialogManager.Instance.ShowDialog(title, message, "ok", "Cancel", () => quitGuild(), null, true),
                this
            );
            yield return null;
        }

        private IEnumerator quitGuild()
        {
            var result_message = string.Format(Localization.Get("GuildQuitResultMessage"), Global.UserService.OwnGuild.name);

            yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestQuitGuild());
            yield return CoroutineWrapper.BeginCoroutine(App.Util.ConfirmDialogManager.Instance.ShowDialog(
                result_message,
                "ok",
                () => UpdateUserStatusAndCloseAllDialog(),
                true
            ));
            yield return CoroutineWrapper.BeginCoroutine(Global.UpdateChannelList(true));
        }

        //ギルド解散
        public void onClickConfirmGuildDismiss()
        {
            var title = Localization.Get("GuildDismissTitle");
            var message = string.Format(Localization.Get("GuildDismissConfirmMessage"), Global.UserService.OwnGuild.name);
            var ok = Localization.Get("GuildDismissConfirmOk");
            var cancel = Localization.Get("GuildDismissConfirmCancel");
            // Dismissing takes two danger dialogs. This dialog's OK starts dismissConfirm, whose
            // OK in turn calls dismiss, so RequestDismissGuild is sent only after both have been
            // accepted.
            CoroutineWrapper.BeginCoroutine(
                App.Util.ConfirmDialogManager.Instance.ShowDangerDialog(title, message, ok, cancel, () => dismissConfirm()),
                this
            );
        }

        private IEnumerator dismissConfirm()
        {
            var title = Localization.Get("GuildDismissTitle");
            var message = string.Format(Localization.Get("GuildDismissCautionMessage"), Global.UserService.OwnGuild.name);
            yield return CoroutineWrapper.BeginCoroutine(App.Util.ConfirmDialogManager.Instance.ShowDangerDialog(
                title,
                message,
                "OK",
                "キャンセル",
                () => dismiss()
            ), this);
        }

        private IEnumerator dismiss()
        {
            yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestDismissGuild());
            // The guild name for the result message is read from OwnGuild after
            // RequestDismissGuild has completed.
            var result_message = string.Format(Localization.Get("GuildDismissMessage"), Global.UserService.OwnGuild.name);
            yield return CoroutineWrapper.BeginCoroutine(App.Util.ConfirmDialogManager.Instance.ShowDialog(
                result_message,
                "OK",
                () => UpdateUserStatusAndCloseAllDialog(),
                true));
            yield return CoroutineWrapper.BeginCoroutine(Global.UpdateChannelList(true));
        }

        private IEnumerator UpdateUserStatusAndCloseAllDialog()
        {
            // RequestOwnUser finishes before any dialog closes. The guild top dialog, found by
            // prefab, is closed next, and this dialog is closed last.
            yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser());
            Global.SceneManager.FindDialog(SceneManager.Prefabs.GuildTopDialog).Close(true);
            Close(true);
        }

        public IEnumerator OnClickChangeInfoButton()
        {
            yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.UpdateGuildInfoDialog));
        }

        public IEnumerator OnClickChangeName()
        {
            yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.GuildNameChangeDialog));
        }

        public void OnClickAchievementListButton()
        {
            // This handler returns void, so the coroutine is started with nothing waiting on it.
            CoroutineWrapper.BeginCoroutine(ShowGuildAchievementListDialog());
        }

        private IEnumerator ShowGuildAchievementListDialog()
        {
            // The achievement request for the own guild must finish before
            // GuildService.achievements is read. That value is then passed to the list dialog
            // under the key "archievements".
            yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestGuildAchievementList(Global.UserService.OwnGuild.id));
            var archievements = Global.GuildService.achievements;
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.GuildAchievementListDialog, ControllerRequest.Create("archievements", archievements), true));
        }
    }
}
