/*
 * Shows another player's profile, or the player's own profile when the cid is zero or less. The
 * dialog has a 3D avatar, a friend action button, party, group-chat and guild invite buttons, and
 * a guild label. OnLoad fetches the user, guild and friend data in sequence, then fills the views
 * through the dispatcher. The avatar is built alongside this work. The friend button's label and
 * height follow the Relation property, and each friend action refreshes it. CloseEvent either
 * frees the avatar or puts it back into the cache. It also runs the caller's close callback once
 * and lets the current quest panel restore its own avatar.
 */
namespace App.Controller.Status
{
    using App.Controller.Chat;
    using App.Controller.Quest;
    using App.Model;
    using App.Model.Chat;
    using App.Model.Friend;
    using App.Service;
    using App.Util;
    using App.View.Actor;
    using App.View.Common;
    using App.View.Common.Button;
    using App.View.Status;
    using Sy.Util;
    using System;
    using System.Collections;
    using System.Linq;
    using UnityEngine;

    public class PlayerInfoDialogController : DialogController
    {
        // Drag & Drop項目.
        [SerializeField]
        private GameObject avatar;
        [SerializeField]
        private AvatarRenderTexture renderTexture;
        [SerializeField]
        private ButtonBase friendButton;
        [SerializeField]
        private TextView friendButtonText;
        [SerializeField]
        private ButtonBase inviteButton;
        [SerializeField]
        private ButtonBase inviteGroupButton;
        [SerializeField]
        private ButtonBase inviteGuildButton;
        [SerializeField]
        private TextView guildNameTextView;

        private FriendService.FriendRelation relation_;
        private FriendService.FriendRelation Relation
        {
            get
            {
                return this.relation_;
            }

            set
            {
                this.relation_ = value;
                this.friendButtonText.text = Localization.Get(this.GetButtonLocalizeKey(value));
            }
        }

        // フレンドボタンの文字数によって高さを変えるための高さ.
        private int textHeight = 18;
 
        // ユーザー.
        private Model.User user;

        //フレンド情報更新イベント
        private OnCloseStart updateFriend = null;

        // アバターキャッシュを使ったかどうかのフラグ
        private bool cacheAvatar = false;

        // キャッシュを使わない場合のアバターの親
        private Transform avatarParent = null;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            // CloseEvent handles avatar cleanup and the caller's callback for every way this
            // dialog closes.
            this.onCloseStart = this.CloseEvent;
            // Kept hidden until BuildAvatar finishes building the avatar.
            this.avatar.SetActive(false);

            int cid = request.Get<int>("cid");

            // A cid of zero or less means the own profile, which needs only its guild fetched.
            if (cid > 0)
            {
                UserService service = new UserService();
                yield return CoroutineWrapper.BeginCoroutine(service.RequestOtherUser(cid));
                // Fetched here so OtherGuild below holds this player's guild. On the own profile
                // it is fetched by the own cid.
                yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestGuildProfile(cid));
                this.user = service.OtherUser;
            }
            else
            {
                yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestGuildProfile(Global.UserService.OwnUser.cid));
                this.user = Global.UserService.OwnUser;
            }

            // Records whether the avatar cache may be used for this user. CloseEvent reads this
            // flag to choose between freeing the avatar and putting it back.
            this.cacheAvatar = SySingleton<AvatarCache>.Instance.CanUseCache(this.user.status, DateTime.MinValue);

            // フレンド情報更新
            yield return CoroutineWrapper.BeginCoroutine(Global.FriendService.RequestFriendAllList(true));
            // Setting Relation also updates the friend button's text and height. On the own
            // profile the lookup uses the cid as passed in, which may be zero.
            this.Relation = Global.FriendService.GetFriendRelation(cid);
            this.updateFriend = request.Get<OnCloseStart>("closeEvent");

            // The same blacklist lookup is repeated in InitializeInviteButtonSetting for the guild
            // invite button.
            var addedBlackList = (System.Array.Find(Global.FriendService.responseFriendAllList.blacklist, a => a.cid == this.user.status.cid) != null);

            // Party invites are off during a quest and for blocked players.
            this.inviteButton.buttonEnabled = !(Global.SceneManager.GetCurrentPanel() is QuestProcessController) && !addedBlackList;

            // The button stays clickable and only shows its disabled overlay. A tap then reaches
            // OnClickInvitePartyButton, which explains the level requirement.
            if (this.inviteButton.buttonEnabled && !Global.UserService.OwnUser.CanOpenInviteTab())
            {
                this.inviteButton.disabledButton.SetActive(true);
            }

            this.inviteGroupButton.buttonEnabled = !addedBlackList;

            // The views bound to these keys are filled when NotifyAsync runs below.
            this.dispatcher.Set("user", this.user);
            this.dispatcher.Set("battleParams", BattleParams.Create(this.user.status));
            this.dispatcher.Set("totalPower", this.user.status.CurrentJob.totalPower);

            if (this.cacheAvatar)
            {
                // The cached avatar's current parent is saved so CloseEvent can recreate the
                // avatar under the same transform. When the cache is not used it stays null.
                this.avatarParent = SySingleton<AvatarCache>.Instance.GetAvatar(this.user.status.uid).transform.parent;
            }

            // The avatar build is started without waiting, so it runs alongside the dispatcher
            // notify and the guild setup.
            CoroutineWrapper.BeginCoroutine(BuildAvatar());
            yield return CoroutineWrapper.BeginCoroutine(this.dispatcher.NotifyAsync());

            var guild = Global.UserService.OtherGuild;
            // A guild id of 0 means the player has no guild, so the label is hidden.
            if (guild.id != 0)
            {
                this.guildNameTextView.gameObject.SetActive(true);
                this.guildNameTextView.text = string.Format(Localization.Get("GuildBelongingLabel"), guild.name);
            }
            else
            {
                this.guildNameTextView.gameObject.SetActive(false);
            }

            yield return CoroutineWrapper.BeginCoroutine(this.InitializeInviteButtonSetting());

            // The avatar render texture is shrunk on the labyrinth panel, and OnUnload restores
            // the default scale.
            if (Global.SceneManager.CurrentPanelIs<LabyrinthTopPanelController>())
            {
                renderTexture.transform.localScale = new Vector3(0.003125f, 0.003125f, 0.003125f);
            }
        }

        public override IEnumerator OnUnload()
        {
            renderTexture.transform.localScale = Vector3.one;
            yield return base.OnUnload();
        }

        /// <summary>
        /// ギルド招待ボタンの状態を更新する
        /// </summary>
        /// <returns>処理</returns>
        public IEnumerator InitializeInviteButtonSetting()
        {
            // The button is enabled only when the player has a guild and leads or sub-leads it,
            // and the target is not blacklisted.
            this.inviteGuildButton.buttonEnabled = (Global.UserService.OwnGuild.id != 0) && (Global.UserService.OwnGuild.leader_cid == Global.UserService.OwnUser.cid || Global.UserService.OwnGuild.sub_leader_cids.Contains(Global.UserService.OwnUser.cid)) && (System.Array.Find(Global.FriendService.responseFriendAllList.blacklist, a => a.cid == this.user.status.cid) == null);

            // The label is only updated when the player has a guild. The member list fetched here
            // is also what OnClickInviteGuildButton checks.
            if (Global.UserService.OwnGuild.id != 0)
            {
                yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestOwnMemberList(false));
                // A target who already has a pending invitation gets the cancel label, and
                // otherwise the invite label.
                if (Global.GuildService.responseOwnGuildMemberList.requesting.Any(a => a.cid == this.user.cid))
                {
                    this.inviteGuildButton.Text = Localization.Get("GuildInviteCancelLabel");
                }
                else
                {
                    this.inviteGuildButton.Text = Localization.Get("GuildInviteLable");
                }
            }
       }

        private IEnumerator BuildAvatar()
        {
            var obj = SySingleton<AvatarCache>.Instance.GetAvatar(this.user.status.uid);

            this.renderTexture.SetAvatar(this.user.status);
            // Waits until the cache reports the avatar as built before showing it.
            yield return CoroutineWrapper.BeginCoroutine(SySingleton<AvatarCache>.Instance.WaitForBuilding(this.user.status.uid));

            avatar.SetActive(true);
        }

        /// <summary>
        /// フレンドボタンを押したとき.
        /// </summary>
        private IEnumerator OnClickFriendButton()
        {
            // The relation is re-read from the service, not from the Relation property, so the
            // action matches the latest friend list.
            var relation = Global.FriendService.GetFriendRelation(this.user.cid);
            if (relation == FriendService.FriendRelation.None)
            {
                // When this check fails, nothing is sent.
                if (!FriendManager.CheckRequesting())
                {
                    yield break;
                }
                // フレンド申請処理.
                yield return CoroutineWrapper.BeginCoroutine(Global.FriendService.RequestFriendRequest(this.user.cid));
                // Each branch follows the same pattern. A request error shows an OK dialog,
                // without waiting for it, and stops with Relation unchanged. Otherwise the friend
                // list is refreshed and the button is updated to the new relation.
                string errorMessage = FriendManager.GetFriendRequestError();
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(errorMessage, "OK"));
                    yield break;
                }
                // フレンド一覧更新.
                yield return CoroutineWrapper.BeginCoroutine(Global.UpdateFriendList(false));
                this.Relation = Global.FriendService.GetFriendRelation(this.user.cid);
            }
            else if (relation == FriendService.FriendRelation.Friend)
            {
                // チャット画面からダイレクトチャットを表示する.
                var request = new ControllerRequest();
                // The chat dialog opens on the personal channel addressed to this player's cid.
                // The profile dialog is then closed.
                request.Set("channel", ChannelType.personal);
                request.Set("cid", this.user.cid);
                yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.ChatDialog, request));

                var chatDialog = Global.SceneManager.FindDialog(SceneManager.Prefabs.ChatDialog) as ChatDialogController;
                CoroutineWrapper.BeginCoroutine(chatDialog.ChangeTab(ChannelType.personal, request));
                this.Close();
            }
            else if (relation == FriendService.FriendRelation.Request)
            {
                // キャンセル処理.
                yield return CoroutineWrapper.BeginCoroutine(Global.FriendService.RequestFriendCancel(this.user.cid));
                string errorMessage = FriendManager.GetFriendRequestError();
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(errorMessage, "OK"));
                    yield break;
                }
                // フレンド一覧更新.
                yield return CoroutineWrapper.BeginCoroutine(Global.UpdateFriendList(false));
                this.Relation = Global.FriendService.GetFriendRelation(this.user.cid);
            }
            else if (relation == FriendService.FriendRelation.Blacklist)
            {
                // ブロック解除処理
                yield return CoroutineWrapper.BeginCoroutine(Global.FriendService.RequestFriendUnBlock(this.user.cid));
                string errorMessage = FriendManager.GetFriendRequestError();
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(errorMessage, "OK"));
                    yield break;
                }
                // フレンド一覧更新.
                yield return CoroutineWrapper.BeginCoroutine(Global.UpdateFriendList(false));
                this.Relation = Global.FriendService.GetFriendRelation(this.user.cid);
            }
            else if (relation == FriendService.FriendRelation.Pending)
            {
                // 承認
                yield return CoroutineWrapper.BeginCoroutine(Global.FriendService.RequestFriendAccept(this.user.cid));
                string errorMessage = FriendManager.GetFriendRequestError();
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(errorMessage, "OK"));
                    yield break;
                }
                // フレンド一覧更新.
                yield return CoroutineWrapper.BeginCoroutine(Global.UpdateFriendList(false));
                this.Relation = Global.FriendService.GetFriendRelation(this.user.cid);
            }
        }

        /// <summary>
        /// グループチャットに招待ボタンを押したとき.
        /// </summary>
        private void OnClickGroupChatButton()
        {
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.SelectGroupChatDialog, ControllerRequest.Create("cid", this.user.cid)));
        }

        /// <summary>
        /// パーティーに招待ボタンを押したとき.
        /// </summary>
        private void OnClickInvitePartyButton()
        {
            if (!Global.UserService.OwnUser.CanOpenInviteTab())
            {
                // The number 8 is passed in as the format argument of the level message.
                var text = string.Format(Localization.Get("LessLevelToMultiPlayButtonMessage"), 8);
                CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(text, "OK"));
                return;
            }

            var panel = Global.SceneManager.GetCurrentPanel();
            // The action depends on the panel underneath. The quest top panel opens a lobby for
            // this player. The quest lobby invites them to the current room. The guild event panel
            // opens a lobby if no room is connected, and otherwise invites them. On any other
            // panel nothing happens.
            if (panel is QuestTopPanelController)
            {
                (panel as QuestTopPanelController).LoadQuestLobbyPanel(this.user.status.cid);
            }
            else if (panel is QuestLobbyPanelController)
            {
                var service = new QuestService();
                CoroutineWrapper.BeginCoroutine(service.InviteRoom(new int[] { this.user.status.cid }, BattleClient.Logic.Room.Instance.RoomID));
                this.Close(true);
            }
            else if (panel is App.Controller.Guild.GuildEventTopPanelController)
            {
                if (!BattleClient.Logic.Room.Instance.IsConnected)
                {
                    (panel as App.Controller.Guild.GuildEventTopPanelController).LoadQuestLobbyPanel(this.user.status.cid);
                }
                else
                {
                    var service = new QuestService();
                    CoroutineWrapper.BeginCoroutine(service.InviteRoom(new int[] { this.user.status.cid }, BattleClient.Logic.Room.Instance.RoomID));
                    this.Close(true);
                }
            }
        }

        /// <summary>
        /// ギルド招待ボタンを押したとき.
        /// </summary>
        /// <returns>ギルド招待シーケンス</returns>
        public IEnumerator OnClickInviteGuildButton()
        {
            // Uses the member list fetched in InitializeInviteButtonSetting. A pending invite is
            // cancelled and the label refreshed, and otherwise the invite request dialog opens.
            if (Global.GuildService.responseOwnGuildMemberList.requesting.Any(a => a.cid == this.user.cid))
            {
                // 招待申請済みなら、取消し処理.
                yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestInviteCancel(this.user.cid));
                yield return CoroutineWrapper.BeginCoroutine(this.InitializeInviteButtonSetting());
            }
            else
            {
                yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.GuildInviteRequestDialog, ControllerRequest.Create("cid", this.user.cid)));
            }
        }

        /// <summary>
        /// ステータスサマリボタンを押したとき.
        /// </summary>
        private void ShowStatusSummary()
        {
            // When the summary dialog closes, this re-reads the relation and reassigns Relation
            // only if it changed, so the button label stays in step with any friend action taken
            // there.
            OnCloseStart closeEvent = () =>
            {
                var relation = Global.FriendService.GetFriendRelation(this.user.cid);
                if (this.Relation != relation)
                {
                    this.Relation = relation;
                }
            };
            var request = ControllerRequest.Create(
                "cid", this.user.cid,
                "status", this.user.status,
                "onCloseStart", closeEvent
            );
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.StatusSummaryDialog, request));
        }

        /// <summary>
        /// ギルド名を押したとき.
        /// </summary>
        public IEnumerator OnClickGuildName()
        {
            // The guild is reloaded by id first. The own-guild dialog is used when the id matches
            // the player's guild, and the other-guild dialog otherwise.
            yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestOtherGuild(Global.UserService.OtherGuild.id));
            var prefab = (Global.UserService.OtherGuild.id != Global.UserService.OwnGuild.id) ? SceneManager.Prefabs.GuildOtherUserTopDialog : SceneManager.Prefabs.GuildTopDialog;
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(prefab, ControllerRequest.Create("guild", Global.UserService.OtherGuild)));
        }

        /// <summary>
        /// 状態ごとにキー名を返す.
        /// </summary>
        private string GetButtonLocalizeKey(FriendService.FriendRelation relation)
        {
            string key = string.Empty;
            // The label height is reset to 18 on every call and doubled to 36 only for Friend, so
            // switching away from Friend shrinks the label again.
            this.friendButtonText.height = this.textHeight;

            // A relation not listed here returns an empty key.
            switch (relation)
            {
                case FriendService.FriendRelation.None:
                    key = "ButtonLabelTextAskToBeMyFriend";
                    break;
                case FriendService.FriendRelation.Friend:
                    key = "ButtonLabelTextFriendChat";
                    this.friendButtonText.height = this.textHeight * 2;
                    break;
                case FriendService.FriendRelation.Request:
                    key = "ButtonLabelTextFriendRequest";
                    break;
                case FriendService.FriendRelation.Pending:
                    key = "ButtonLabelTextFriendPending";
                    break;
                case FriendService.FriendRelation.Blacklist:
                    key = "ButtonLabelTextFriendBlacklist";
                    break;
            }

            return key;
        }

        //Close時処理
        private void CloseEvent()
        {
            // When viewing another player whose avatar was not cached, the avatar object is freed,
            // along with every avatar resource not on the cache's keep list. Otherwise the avatar
            // is recreated in the cache under the saved parent and its build is started without
            // waiting.
            if (this.user.uid != Global.UserService.OwnUser.status.uid && !this.cacheAvatar)
            {
                // キャッシュしない場合は消しておく
                SySingleton<AvatarCache>.Instance.FreeAvatarObject(this.user.uid);
                // アバターリソースも消しておく
                SySingleton<AvatarCache>.Instance.FreeAvatarResourcesAll(SySingleton<AvatarCache>.Instance.GetKeepList());
            }
            else
            {
                // キャッシュの場合、とりあえず戻しておく
                var avatar = SySingleton<AvatarCache>.Instance.CreateAndPut(this.user.status, this.avatarParent, DateTime.Now, false);
                CoroutineWrapper.BeginCoroutine(SySingleton<AvatarCache>.Instance.WaitForBuilding(this.user.uid));
            }

            // The caller's callback runs once and is then cleared, so a second CloseEvent does not
            // repeat it.
            if (this.updateFriend != null)
            {
                this.updateFriend();
            }

            this.updateFriend = null;

            // RT使ってるのでパネルのシーケンスに任せると遅い
            if( Global.SceneManager.CurrentPanelIs<App.Controller.Quest.QuestLobbyPanelController>())
            {
                //QuestLobbyの場合はReactiveAvatarを呼んで外部でbuilding処理
                //このパスは交流フェイズ以外だと処理されない事に注意！
                App.Controller.Quest.QuestLobbyPanelController panel = (App.Controller.Quest.QuestLobbyPanelController)(Global.SceneManager.GetCurrentPanel());
                panel.ReactiveAvatar(this.user);
            }


            if (Global.SceneManager.CurrentPanelIs<App.Controller.Quest.QuestTopPanelController>())
            {
                //準備
                App.Controller.Quest.QuestTopPanelController panel = (App.Controller.Quest.QuestTopPanelController)(Global.SceneManager.GetCurrentPanel());
                if (panel != null)
                {
                    // The quest top panel is asked to show this user's avatar again after the
                    // dialog closes.
                    panel.ShowAvatar(this.user.uid);
                }
            }

        }

    }
}
