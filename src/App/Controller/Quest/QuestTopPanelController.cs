/*
 * Drives the quest top screen, where the player's avatar, visitor avatars and the header menus are
 * shown. OnLoad runs a fixed sequence: friend and invitation checks, background and avatar
 * loading, an optional tutorial, a fade-in, and then OnLoadEnd with the login-bonus, news and feed
 * flow in TryLogin. From there the panel opens the world map, and stage selection branches into
 * solo battle, open matchmaking or a scenario script. Matchmaking keeps the chosen stage, map and
 * helpers in fields so the failed and cancel dialogs can retry, cancel or fall back to solo play.
 * Room events come in through handlers that are attached during OnLoad and detached in OnUnload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Holoville.HOTween;
using Sy.Util;
using BattleClient.Logic;
using App.Util;
using App.Model;
using App.Model.Master;
using App.Model.Quest;
using App.Model.Friend;
using App.View.Quest;
using App.View.Common;
using App.View.Common.Bind;
using App.View.Actor;
using App.View.Common.Animation;
using App.View.Guild;
using BattleServer.Shared.Model;
using BattleServer.Shared.Message;
using BattleServer.Shared.Logic;
using BattleServer.Shared.UnityWrap;
using BattleServer.Shared.Util;
using App.Controller.WorldMap;
using PreviewLabs;
using Color = UnityEngine.Color;
using JsonFx;
using App.Service;

using ModelFeature = App.Model.Master.Feature;

namespace App.Controller.Quest
{
    using Npc = App.View.Common.Npc;
    using World = App.Model.Quest.World;
    /// <summary>
    /// Also serves as the IQuestProvider handed to the world map and helper list dialogs, which is
    /// how stage selection comes back to OnSelectStage.
    /// </summary>
    public class QuestTopPanelController : PanelController, IQuestProvider
    {
        [SerializeField]
        private MyRoomBanner banner;
        [SerializeField]
        private Camera fadeCamera;
        [SerializeField]
        private UITexture fadeMask;
        [SerializeField]
        private MarkyController markyController;
        [SerializeField]
        private MyRoomAvatarPopUpController avatarPopUpController;
        [SerializeField]
        private Camera customBGCamera;
        [SerializeField]
        private UITexture customBG;
        [SerializeField]
        private TextView customBGLabel;
        /// <summary>
        /// The first element must carry a MyRoomFooterButtons component, because the world map's
        /// close handler reads it to refresh the guild lock.
        /// </summary>
        [SerializeField]
        private GameObject[] hideObjectsWhenShowCustomBG;

        public HeaderSideMenuView headerSideMenu;

        /// <summary>
        /// Filled by the LoadAvatarPositions callback. SetActiveAvatar, ShowAvatars and ShowAvatar
        /// all index these nodes, so they can run only after OnLoad has loaded the positions.
        /// </summary>
        private Transform[] avatarNodes;
        private Transform ownAvatarNode;
        private Transform npcNode;
        /// <summary>
        /// Random visitor users fetched once per panel instance. Index i in this array pairs with
        /// avatarNodes[i] when ShowAvatar looks a user up.
        /// </summary>
        private App.Model.User[] cacheUsers;
        /// <summary>
        /// Set only when joining through GPSConnectRoom, then forwarded to the quest lobby when the
        /// lobby state changes.
        /// </summary>
        private bool isGPS = false;
        /// <summary>
        /// Polled by WaitForMatching between requests, so a cancellation takes effect only after
        /// the request in flight returns.
        /// </summary>
        private bool cancelledMatching;
        /// <summary>
        /// Stays true for the lifetime of this instance, so a second OnLoad on the same object does
        /// not spawn the NPC again.
        /// </summary>
        private bool isCreatedNpc;
        /// <summary>
        /// These selection fields keep the last matchmaking request so that RetryMatching,
        /// CancelMatching, ChallengeByOneSelf and BackToMyRoom can reuse it after the indicator and
        /// dialogs have taken over control.
        /// </summary>
        private int selectedMapId;
        private int selectedStageId;
        private int[] selectedHelpers;
        private DialogController matchingFailedDialog;
        private DialogController matchingCancelDialog;
        /// <summary>
        /// Stops OnLoad and repeated TryLogin calls from starting more than one TryLoginContinue
        /// chain; OnLoad resets it for each load.
        /// </summary>
        private bool isCheckNewsRunning = false;
        /// <summary>
        /// Read by showReviewDialog, which waits for it. It turns true only at the end of the
        /// non-tutorial OnLoad path.
        /// </summary>
        private bool onLoadIsOver = false;

        /// <summary>
        /// The dialog that currently owns the custom background. LoadCustomBG refuses to run while
        /// it is set, and HideCustomBG acts only for this same dialog.
        /// </summary>
        public DialogController bgChangeDialog { get; set; }

        /// <summary>
        /// Resolves stage, then landscape, then background id, and falls back to the default id if
        /// the stage is missing or the landscape has no room background.
        /// </summary>
        private static string GetBackgroundId(int stageId)
        {
            string def = "mybg00";
            App.Model.Master.Stage stage = MasterCacher<StageCacher, App.Model.Master.Stage>.Instance().FindFromID(stageId);
            if (stage == null)
            {
                return def;
            }

            Landscape landscape = MasterCacher<LandscapeCacher, Landscape>.Instance().FindFromID(stage.landscape_id);
            if (landscape == null || string.IsNullOrEmpty(landscape.myroom_bg_id))
            {
                return def;
            }
            return landscape.myroom_bg_id;
        }

        public void SnsShowContent()
        {
            this.avatarPopUpController.ShowText();
        }

        public void SnsHideContent()
        {
            this.avatarPopUpController.HideText();
        }

        /// <summary>
        /// A helper is needed only in single mode when free slots remain. For example, a limit of 4
        /// with 1 NPC leaves 4-1-1=2 slots, so the result is true; a limit of 2 with 1 NPC leaves
        /// 0, so it is false.
        /// </summary>
        private static bool NeedSelectHelper(App.Model.Master.Stage stage)
        {
            if (stage.mode != QuestMode.single) { return false; }
            if (stage.participantLimit - stage.npcNum - 1 == 0) { return false; }
            return true;
        }

        private static string GetTextMatchingIndicator(QuestMode mode)
        {
            return (mode == QuestMode.single) ?
                Localization.Get("IndicatorTextMatchingSingleMode") :
                Localization.Get("IndicatorTextMatchingOpenMultiMode");
        }

        /// <summary>
        /// 招待のギルドクエに入室
        /// </summary>
        public void InviteQuestConnectRoom(string roomId)
        {
            // 既に入室済み
            if (Room.Instance.IsConnected)
            {
                return;
            }

            // 対戦サーバー固定
            BattleServerConnectionHandler.SelectServerType(BattleServerConnectionHandler.ServerType.Network);

            // Connect's arguments in order are uid, cid, roomId, mode, stageId, count, mapId,
            // helpers and motivation. Here that means a closed room with stage 0, a count of 4,
            // map 0 and no helpers.
            IEnumerator enumerator =
                    Room.Instance.Connect(Global.UserService.OwnUser.uid,
                        Global.UserService.OwnUser.cid,
                        roomId,
                        QuestMode.closed,
                        0,
                        4,
                        0,
                        null,
                        JoinMotivation.invite);
            // Started without waiting, so the call returns before the connection finishes. Arrival
            // in the room is reported through the attached Room events.
            CoroutineWrapper.BeginCoroutine(enumerator);
        }

        /// <summary>
        /// GPSのギルドクエに入室
        /// </summary>
        public void GPSConnectRoom(string roomId)
        {
            // 既に入室済み
            if (Room.Instance.IsConnected)
            {
                return;
            }

            // 対戦サーバー固定
            BattleServerConnectionHandler.SelectServerType(BattleServerConnectionHandler.ServerType.Network);

            // Set before connecting so that OnUpdateQuestLobbyState can pass GPS entry on to the
            // lobby panel.
            isGPS = true;

            IEnumerator enumerator =
                    Room.Instance.Connect(Global.UserService.OwnUser.uid,
                        Global.UserService.OwnUser.cid,
                        roomId,
                        QuestMode.closed,
                        0,
                        4,
                        0,
                        null,
                        JoinMotivation.gps);
            CoroutineWrapper.BeginCoroutine(enumerator);
        }

        /// <summary>
        /// The query is expected to start with "?" and to contain an "id" key, which is sent to the
        /// invitation service.
        /// </summary>
        private IEnumerator FriendInvitation(string query)
        {
            var args = WebviewWrapper.ParseQueryString(query);
            // 直接はここで入っていない
            yield return CoroutineWrapper.BeginCoroutine(Global.InvitationService.RequestProcess(args["id"]));
            // Marks the invitation as handled, so a later OnLoad with the same stored scheme does
            // not resend it.
            Global.InvitationService.urlschemeEnd = true;
            yield return 0;

        }

        /// <summary>
        /// The order matters. The background id decides which rimlight and avatar position assets
        /// load, the positions must exist before the own avatar is created at ownAvatarNode, and
        /// dispatcher values are set before NotifyAsync so the bound views pick them up in one
        /// pass.
        /// </summary>
        public override IEnumerator OnLoad(ControllerRequest request)
        {
            // 前回起動時に何らかの理由でCharacterInfoを送信していない場合もあるので、念のためここでも送る
            sdkpellarel.CharacterInfo();

            // The fade mask starts fully opaque and touches are blocked; FadeIn and the end of
            // OnLoadEnd undo these later.
            onLoadIsOver = false;
            fadeCamera.gameObject.SetActive(true);
            markyController.Initialize();
            fadeMask.alpha = 1.0f;
            CameraMask.touchEnabled = false;
            isCheckNewsRunning = false;

            App.Model.User user = Global.UserService.OwnUser;

            string backgroundId = GetBackgroundId(user.privacyData.last_access_stage_id);

            yield return CoroutineWrapper.BeginCoroutine(Global.FriendService.RequestFriendAllList(true)); // フレンドMAXをチェック

            int isReadCount = Sy.Util.SySkill.CountIsRead(Global.UserService.OwnUser.CurrentJob.job_id);

            // 直接入りでフレンド申請しようとしていたら申請する
            // 最初のサーバー接続要求の中に入れてしまうと遅いため、別のタイミングで確認実行する。
            string urlscheme = Global.FetchUrlScheme();
            if (!string.IsNullOrEmpty(urlscheme))
            {
                if (!Global.InvitationService.urlschemeEnd && urlscheme.IndexOf("?") >= 0)
                {
                    yield return CoroutineWrapper.BeginCoroutine(FriendInvitation(urlscheme.Substring(urlscheme.IndexOf("?"))));
                }
            }
            // 起動時の結果を記憶
            SetJobStatus();
            dispatcher.Set("backgroundId", backgroundId);
            dispatcher.Set("backgroundType", GetType());
            // Badge count for unread items: arrivals minus skills already read plus slot notices.
            // For example, 5 skill arrivals, 3 read and 1 slot notice give 3.
            dispatcher.Set("needConfirm", user.arrival_counts.skills - isReadCount + user.slotsNotify);
            dispatcher.Set("friendNews", Global.FriendService.news);
            dispatcher.Set("NewAdventure", false);
            dispatcher.Set("GachaPopupMessage", Localization.Get("GachaPopupMessage_NewGacha"));

            // マイルームBGM
            Sy.Util.SyAudio.PlayBGM("myroom", true);

            yield return CoroutineWrapper.BeginCoroutine(
                RimlightApplicator.LoadRimlightParameter("mypage", backgroundId)
            );

            yield return CoroutineWrapper.BeginCoroutine(LoadAvatarPositions(BattleServer.Shared.Util.Util.PathCombine("mypage", backgroundId), "AvatarPositions"));

            // When a tutorial starts, StartTutorial's completion callback takes over the rest of
            // the load, and the early break below skips the fade-in and OnLoadEnd here.
            bool isInTutorial = StartTutorial();

            dispatcher.Set("showOrbReward", !isInTutorial && user.arrival_counts.hasOrbReward);

            // アバター作成
            SySingleton<AvatarCache>.Instance.CreateAndPut(user.status,
                ownAvatarNode,
                new DateTime(0),
                false);

            // Pushes every value set above to the bound views before the SNS camera and the side
            // menu are adjusted.
            yield return CoroutineWrapper.BeginCoroutine(dispatcher.NotifyAsync());

            // SNSカメラマークが一瞬表示されるので、ここでアクティブを切り替える
            headerSideMenu.snsCamera.gameObject.SetActive(user.arrival_counts.sns);
            headerSideMenu.Reposition();

            // When returning to the world map, the existing own avatar view is refreshed in place.
            if (request.Get<bool>("startWorldmap"))
            {
                // 自分自身の更新
                var avatarCharacterView = ownAvatarNode.GetComponentInChildren<BindCharacterView>();
                avatarCharacterView.UpdateView();
            }

            AttachRoomAction();
            if (isInTutorial)
            {
                yield break;
            }
            // Waits for the background texture so the fade-in does not reveal a half-loaded scene.
            while (BackgroundTextureView.isLoadingTexture)
            {
                yield return 0;
            }
            FadeIn();
            bool isTryLogin = true;
            // Opening the world map during load skips TryLogin here; the world map's close handler
            // runs TryLogin instead, because isOnLoad is passed as true.
            if (request != null && request.Get<bool>("startWorldmap"))
            {
                isTryLogin = false;
                ShowWorldMapDialogByStageId(request.Get<int>("stageId"), true, request.Get<bool>("notShowStageSelect"));
            }
            // なるべく他の誰かのロックとか考えたくないので、ここの終了をロック代わりに待っている。
            yield return CoroutineWrapper.BeginCoroutine(OnLoadEnd(isTryLogin), this);
            CameraMask.touchEnabled = true;
            // The NPC is created only while its world stage is uncleared and it has not already
            // been made on this instance. Its position, rotation and scale are local to the path
            // node.
            if (IsExistNpc(isCreatedNpc))
            {
                CreateNpcRequest(30001001, npcNode, new Vector3(-5f, -1f, 0f), Quaternion.identity, new Vector3(0.8f, 0.8f, 0.8f), false);
                isCreatedNpc = true;
            }
            onLoadIsOver = true;
        }

        /// <summary>
        /// 職変更の処理
        /// </summary>
        /// <param name="isJobChange">職変更フラグ</param>
        public void OnJobChange(bool isJobChange)
        {
            // アバター作成
            CoroutineWrapper.BeginCoroutine(BuildAvatar(isJobChange));
            SetJobStatus();
            dispatcher.Notify();

        }

        /// <summary>
        /// 指定した職に就いたときのステータスを表示
        /// </summary>
        private void SetJobStatus()
        {
            // Main job experience is always published. Sub-job values are set only when
            // SubJobIsKansuto is true, so otherwise the views keep their old values.
            App.Model.User user = Global.UserService.OwnUser;
            // 職が変わったら、表示上の数字もあわせる
            dispatcher.Set("user", Global.UserService.OwnUser);
            dispatcher.Set("expBar", user.CurrentJob.CalculateJobExpBar());
            // At the maximum level the label reads "MAX"; otherwise the localized format is filled
            // with the remaining experience.
            dispatcher.Set("needExp", user.CurrentJob.isMaxLevel ? "MAX" : string.Format(Localization.Get("NeedExpLabel"), user.CurrentJob.NeedExp()));

            if (user.SubJobIsKansuto)
            {
                dispatcher.Set("subExpBar", user.SubCurrentJob.CalculateJobExpBar());
                dispatcher.Set("subNeedExp", user.SubCurrentJob.isMaxLevel ? "MAX" : string.Format(Localization.Get("NeedExpLabel"), user.SubCurrentJob.NeedExp()));
            }
        }

        public override IEnumerator OnUnload()
        {
            // Handlers are detached first so that room events cannot reach a panel that is being
            // torn down, and then the popups and all cached avatars are released.
            DetachRoomAction();
            avatarPopUpController.DestroyPopUpAll();
            yield return CoroutineWrapper.BeginCoroutine(SySingleton<AvatarCache>.Instance.FreeAllAvatar(), this);
        }

        /// <summary>
        /// The load callback instantiates the positions prefab under the AvatarCamera child and
        /// fills avatarNodes, ownAvatarNode and npcNode. The final wait is what lets OnLoad rely on
        /// those fields being set.
        /// </summary>
        private IEnumerator LoadAvatarPositions(string path, string resourceName)
        {
            CoroutineWrapper.BeginCoroutine(
                SyResources.Load(path, false, handle =>
                {
                    var avatarCameraGameObject = transform.FindChild("AvatarCamera").gameObject;
                    var avatarCamera = avatarCameraGameObject.GetComponent<Camera>();
                    avatarPopUpController.SetCamera(avatarCamera);
                    GameObject obj = NGUITools.AddChild(avatarCameraGameObject, handle.GetObject<GameObject>(resourceName, true));

                    // Button animations on the placed nodes are turned off so avatar nodes do not
                    // animate like buttons.
                    var buttonAnimationList = obj.GetComponentsInChildren<UIButtonAnimation>();
                    foreach (var buttonAnimation in buttonAnimationList)
                    {
                        buttonAnimation.enabled = false;
                    }

                    var avatarPositionParent = obj.GetComponent<MyPageAvatarPositionObject>();
                    avatarNodes = avatarPositionParent.GetAvatarNodes();
                    ownAvatarNode = avatarPositionParent.GetOwnAvatarNode();
                    npcNode = avatarPositionParent.GetNpcNode();
                }));

            yield return CoroutineWrapper.BeginCoroutine(SyResources.WaitForLoadEnd(), this);
        }

        /// <summary>
        /// Ignored while a dialog is loading or the player info dialog is open. While a custom
        /// background is shown, only the player's own avatar reacts.
        /// </summary>
        public void OnClickAvatar(GameObject sender)
        {
            if (Global.SceneManager.dialogLoading)
            {
                return;
            }

            if (Global.SceneManager.DialogIsActive(SceneManager.Prefabs.PlayerInfoDialog))
            {
                return;
            }

            var avatarCharacterView = sender.GetComponentInChildren<BindCharacterView>();
            if (avatarCharacterView == null)
            {
                return;
            }

            // The uid comes from the avatar cache entry bound to the tapped view.
            int uid = SySingleton<AvatarCache>.GetInstance().GetUid(avatarCharacterView.gameObject);
            if (customBG.gameObject.GetActive() && uid != Global.UserService.OwnUser.uid)
            {
                return;
            }

            if (Global.SceneManager.DialogIsActive(SceneManager.Prefabs.StatusSummaryDialog))
            {
                // An open status summary is closed so the player info dialog does not stack on it.
                Global.SceneManager.FindDialog(SceneManager.Prefabs.StatusSummaryDialog).Close();
            }

            // UserList must contain this uid, because First throws when no element matches.
            App.Model.User targetUser = Global.UserService.UserList.First(a => a.uid == uid);
            avatarPopUpController.DestroyPopUp(targetUser.uid);

            CoroutineWrapper.BeginCoroutine(
                Global.SceneManager.ShowDialog(SceneManager.Prefabs.PlayerInfoDialog, ControllerRequest.Create(
                    "cid", targetUser.cid
                ), true), this
            );
        }

        /// <summary>
        /// Toggles every visitor node and the NPC node together; it needs LoadAvatarPositions to
        /// have run first.
        /// </summary>
        public void SetActiveAvatar(bool active)
        {
            foreach (var node in avatarNodes)
            {
                node.gameObject.SetActive(active);
            }

            npcNode.gameObject.SetActive(active);
        }

        /// <summary>
        /// True only while the fixed world stage is uncleared and no NPC was created yet.
        /// ExitScenario passes false here to test the clear state alone.
        /// </summary>
        private static bool IsExistNpc(bool isCreatedNpc)
        {
            // ジャールクエストクリアチェックだけでもいいかなぁ。
            // フラグとると上書きしちゃった時にバグがでちゃうけど
            // フラグとるのとクリアチェックならクリアチェックかな・・・。
            return !World.IsCleard(1106108) && !isCreatedNpc;
        }

        public YieldInstruction CreateNpcRequest(int id, Transform root, Vector3 pos,
            Quaternion rot, Vector3 scl, bool isLoadVoice = true)
        {
            return CoroutineWrapper.BeginCoroutine(CreateNpc(id, root, pos, rot, scl, isLoadVoice), this);
        }

        /// <summary>
        /// Loads the path prefab, places the NPC under the path's first child at the given local
        /// transform and builds it from the avatar NPC master when the id exists. An unknown id
        /// leaves an unbuilt NPC in place.
        /// </summary>
        private static IEnumerator CreateNpc(int id, Transform root, Vector3 pos,
            Quaternion rot, Vector3 scl, bool isLoadVoice = true)
        {
            GameObject path = null;
            yield return CoroutineWrapper.BeginCoroutine(
                    SyResources.Load("InBuild/Path", true, handle =>
            {
                GameObject pathPrefab = handle.GetObject<GameObject>("on000010@mypage");

                path = NGUITools.AddChild(root.gameObject, pathPrefab);
            }));

            GameObject obj = GameObject.Instantiate(Global.ScenarioManager.GetNpcPrefab()) as GameObject;
            obj.transform.parent = path.transform.GetChild(0);
            obj.transform.localPosition = pos;
            obj.transform.localRotation = rot;
            obj.transform.localScale = scl;
            // Matches the layer of the root so that the same camera that renders the room also
            // renders the NPC.
            obj.layer = root.gameObject.layer;

            Npc avatar = obj.GetComponent<Npc>();

            AvatarNpc targetNpc = MasterCacher<AvatarNpcCacher, AvatarNpc>.Instance().FirstOrDefault(n => n.id == id);
            if (targetNpc != null)
            {
                yield return CoroutineWrapper.BeginCoroutine(avatar.Build(targetNpc, isLoadVoice: isLoadVoice), null);
            }
        }


        public void FadeIn()
        {
            // Fades the mask alpha from its current value to 0 over 0.5 seconds, then hides the
            // fade camera so it stops covering the scene.
            HOTween.To(fadeMask, 0.5f, new TweenParms().Prop("alpha", 0).OnComplete(() =>
            {
                fadeCamera.gameObject.SetActive(false);
            }));
        }

        /// <summary>
        /// Returns whether a quest top tutorial started. On finish, the callback chains into the
        /// next tutorial by calling itself again. Only when no further tutorial starts does it
        /// clear the tutorial mask flag and run the deferred load end.
        /// </summary>
        private bool StartTutorial()
        {
            bool isStarted = TutorialManager.Instance.StartQuestTopScene();
            if (isStarted)
            {
                CameraMask.isTutorial = true;
                TutorialManager.Instance.OnFinish = () =>
                {
                    // Unity's overloaded equality makes a destroyed component compare equal to
                    // null, so a panel destroyed mid-tutorial only clears the flag.
                    if (this == null)
                    {
                        CameraMask.isTutorial = false;
                        return;
                    }
                    if (!gameObject.activeInHierarchy)
                    {
                        CameraMask.isTutorial = false;
                        return;
                    }
                    if (!StartTutorial())
                    {
                        CameraMask.isTutorial = false;
                        CoroutineWrapper.BeginCoroutine(OnLoadEndAfterTutorial(), this);
                    }
                };
            }
            return isStarted;
        }

        /// <summary>
        /// Each do-while yields at least one frame, then waits out the status summary and the world
        /// map, which tutorials may open, before finishing the load without TryLogin.
        /// </summary>
        private IEnumerator OnLoadEndAfterTutorial()
        {
            do
            {
                yield return null;
            } while (Global.SceneManager.DialogIsActive(SceneManager.Prefabs.StatusSummaryDialog));

            do
            {
                yield return null;
            } while (Global.SceneManager.DialogIsActive(SceneManager.Prefabs.WorldMapDialog));

            yield return CoroutineWrapper.BeginCoroutine(OnLoadEnd(false), this);
            CameraMask.touchEnabled = true;
        }

        /// <summary>
        /// Shows the offerwall dialog only when the list is non-empty, and lets the player touch
        /// while it is open. The caller blocks touch again afterward.
        /// </summary>
        private IEnumerator ShowOfferwall()
        {
            yield return CoroutineWrapper.BeginCoroutine(Global.OfferwallService.RequestOfferwallList(0));
            if (Global.OfferwallService.offerwallList.Length > 0)
            {
                CameraMask.touchEnabled = true;
                yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.OfferwallDialog, null, true));
                while (Global.SceneManager.DialogIsActive(SceneManager.Prefabs.OfferwallDialog))
                {
                    yield return 0;
                }
            }
        }

        /// <summary>
        /// Checks every 600 seconds whether the daily reload time has passed and reruns TryLogin if
        /// so. It restarts itself instead of looping, so the chain continues for as long as the
        /// owner keeps it running.
        /// </summary>
        private IEnumerator TryLoginContinue()
        {
            yield return new WaitForSeconds(600f);
            // ToOADate counts days as a double; truncating to int gives a whole day number that
            // can be compared with the stored one.
            int currentDate = (int)DateTime.Now.ToOADate();
            int lastWatchedDate = PreviewLabs.PlayerPrefs.GetInt("QuestTopWebViewDate");
            // True after two or more days, or on the next day from 5 o'clock. For example, with a
            // stored day of 100, the flag is false on day 101 at 4:30, true on day 101 at 5:10,
            // and true any time on day 102.
            bool reloadTimeFlag = lastWatchedDate + 1 < currentDate || (lastWatchedDate + 1 == currentDate && DateTime.Now.Hour >= 5);
            if (reloadTimeFlag)
            {
                yield return CoroutineWrapper.BeginCoroutine(TryLogin(), this);
            }
            CoroutineWrapper.BeginCoroutine(TryLoginContinue(), this);
        }

        /// <summary>
        /// Runs the login sequence: bonus data, stamp dialogs, offerwall, news web view,
        /// achievements, feeds and ticker, then visitor avatars. The helper report and review
        /// prompts follow only when no news was shown. Bonus data is fetched once, or again after
        /// the daily reload time.
        /// </summary>
        private IEnumerator TryLogin()
        {
            int currentDate = (int)DateTime.Now.ToOADate();
            int lastWatchedDate = PreviewLabs.PlayerPrefs.GetInt("QuestTopWebViewDate");
            bool reloadTimeFlag = lastWatchedDate + 1 < currentDate || (lastWatchedDate + 1 == currentDate && DateTime.Now.Hour >= 5);
            bool checkAchivements = false;
            bool isShowNews = false;

            // Achievements are reported only when fresh bonus data was requested in this call.
            if (Global.LoginBonusService.response == null || reloadTimeFlag)
            {
                checkAchivements = true;
                yield return CoroutineWrapper.BeginCoroutine(Global.LoginBonusService.RequestBonusList());
                yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true));
                HeaderManager.DispatcherNotify();
                // A non-empty helper report is stored as JSON in preferences.
                // showHelperReportDialog later reads it and clears it after showing it.
                if (Global.LoginBonusService.response.helperReport != null && Global.LoginBonusService.response.helperReport.count > 0)
                {
                    string helperReport = JsonFx.JsonWriter.Serialize(Global.LoginBonusService.response.helperReport);
                    PreviewLabs.PlayerPrefs.SetString("HelperReport", helperReport);
                }
            }
            Dispatcher.Set("together_show", Global.LoginBonusService.response.together_show);
            Dispatcher.Notify();

            string pushUrl = string.Empty;
            // The push payload is read once and deleted. A missing extra_data key gives a null
            // URL, which the news check below treats like an empty one.
            if (UnityEngine.PlayerPrefs.HasKey("PushInfo"))
            {
                string pushInfo = UnityEngine.PlayerPrefs.GetString("PushInfo");
                var info = BattleServer.Shared.Util.JsonSerializer.Deserialize<Dictionary<string, string>>(pushInfo);
                UnityEngine.PlayerPrefs.DeleteKey("PushInfo");
                pushUrl = info.ContainsKey("extra_data") ? info["extra_data"] : null;
            }

            Indicator.Hide(Indicator.Type.Transition, true, null);
            CameraMask.touchEnabled = true;

            // The first stamp is the login bonus, shown in its own dialog. Each shown stamp is set
            // to null so that a later TryLogin on the same response skips it.
            if (Global.LoginBonusService.response.stamp.Length > 0 && Global.LoginBonusService.response.stamp[0] != null)
            {
                ControllerRequest req = ControllerRequest.Create("stamp", Global.LoginBonusService.response.stamp[0]);
                yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.LoginBonusDialog, req, true));
                do
                {
                    yield return null;
                } while (Global.SceneManager.DialogIsActive(SceneManager.Prefabs.LoginBonusDialog));
                Global.LoginBonusService.response.stamp[0] = null;
            }

            // Stamps after the first use the VIP bonus dialog. They are shown one at a time, each
            // waiting for the previous dialog to close, and null entries are skipped.
            if (Global.LoginBonusService.response.stamp.Length > 1)
            {
                for (int i = 1; i < Global.LoginBonusService.response.stamp.Length; i++)
                {
                    LoginBonusService.LoginStampList stamp = Global.LoginBonusService.response.stamp[i];
                    if (stamp == null)
                    {
                        continue;
                    }
                    ControllerRequest req = ControllerRequest.Create("stamp", stamp);
                    yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.VIPBonusDialog, req, true));
                    do
                    {
                        yield return null;
                    } while (Global.SceneManager.DialogIsActive(SceneManager.Prefabs.VIPBonusDialog));
                    Global.LoginBonusService.response.stamp[i] = null;
                }
            }

            CameraMask.touchEnabled = false;
            yield return CoroutineWrapper.BeginCoroutine(ShowOfferwall(), this);

            if (SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.newsShow > 0)
            {
                // News is shown when a push URL exists, the server flags news, or the daily reload
                // is due. A push URL takes priority over the default news page.
                if (!string.IsNullOrEmpty(pushUrl) || Global.LoginBonusService.response.is_news || reloadTimeFlag)
                {
                    DialogController webview = Global.SceneManager.FindDialog(SceneManager.Prefabs.WebViewDialog);
                    if (webview != null)
                    {
                        yield return CoroutineWrapper.BeginCoroutine(webview.UnloadAnimationRoutine());
                    }
                    string url = string.IsNullOrEmpty(pushUrl) ? "news/index" : pushUrl;
                    // Saving today's day number resets the daily reload rule, so the next
                    // automatic news showing comes on the following day at 5 o'clock or later.
                    PreviewLabs.PlayerPrefs.SetInt("QuestTopWebViewDate", currentDate);
                    DialogController.OnCloseStart closeEvent = null;
                    // The own user and header are refreshed on close only for the default news
                    // page with unread news.
                    if (string.IsNullOrEmpty(pushUrl) && Global.UserService.OwnUser.arrival_counts.news)
                    {
                        closeEvent = () =>
                        {
                            CoroutineWrapper.BeginCoroutine(CloseNewsDialog());
                        };
                    }
                    CameraMask.touchEnabled = true;
                    ControllerRequest request = ControllerRequest.Create("url", url, "closeEvent", closeEvent);
                    yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.WebViewDialog, request, true));
                    Global.LoginBonusService.response.is_news = false;
                    isShowNews = true;
                }
            }

            if (checkAchivements)
            {
                DebugWrap.Log("check achievement", false);
                string[] achievement = Global.LoginBonusService.response.achievement;
                if (achievement != null && achievement.Any())
                {
                    AchievementService.ReportProgressWithOutCompleted(Global.LoginBonusService.response.achievement);
                }
            }

            // The first TryLogin after a load starts the 600-second recheck chain; later calls see
            // the flag and do not start another.
            if (!isCheckNewsRunning)
            {
                isCheckNewsRunning = true;
                CoroutineWrapper.BeginCoroutine(TryLoginContinue(), this);
            }

            // Feeds, ticker and avatars wait until any news web view has closed.
            do
            {
                yield return null;
            } while (Global.SceneManager.DialogIsActive(SceneManager.Prefabs.WebViewDialog));

            FeedService feedService = new FeedService();
            yield return CoroutineWrapper.BeginCoroutine(feedService.RequestFeeds());
            yield return CoroutineWrapper.BeginCoroutine(SySingleton<TickerManager>.Instance.ShowTicker(GetType()));
            SySingleton<TickerManager>.Instance.SetNoticeInfo(feedService);

            CoroutineWrapper.BeginCoroutine(ShowAvatars(), this);
            CameraMask.touchEnabled = true;

            if (!isShowNews)
            {
                yield return CoroutineWrapper.BeginCoroutine(showHelperReportDialog());
            }
            if (!isShowNews)
            {
                CoroutineWrapper.BeginCoroutine(showReviewDialog());
            }
        }

        /// <summary>
        /// Loads treasure boxes only if neither list is cached, then push options and features,
        /// then the optional login flow, then chat, channel subscriptions and phrases. The header
        /// icons and banners are updated only after all of these finish.
        /// </summary>
        private IEnumerator OnLoadEnd(bool IsTryLogin)
        {
            if (Global.TreasureboxService.chestList == null && Global.TreasureboxService.salaryList == null)
            {
                yield return CoroutineWrapper.BeginCoroutine(Global.TreasureboxService.RequestTreasureboxList(), this);
            }
            headerSideMenu.chestButton.ToShow();

            yield return CoroutineWrapper.BeginCoroutine(Global.OptionService.RequestGetPushOptions());
            yield return CoroutineWrapper.BeginCoroutine(Global.FeatureService.RequestFeatureList(true), this);
            // The feature cache is rebuilt keyed by id; duplicate ids would make ToDictionary
            // throw.
            MasterCacher<FeatureCacher, ModelFeature>.Instance().Reset(Global.FeatureService.featureList.ToDictionary(f => f.id));

            if (IsTryLogin)
            {
                yield return CoroutineWrapper.BeginCoroutine(TryLogin(), this);
            }

            yield return CoroutineWrapper.BeginCoroutine(Global.ChatService.RequestChatList(true));
            Global.SubscribeChannels();

            if (Global.PhraseService.phrases == null)
            {
                yield return CoroutineWrapper.BeginCoroutine(Global.PhraseService.RequestPhraseList());
            }

            headerSideMenu.UpdateEventIcon();
            banner.SetFeatures(Global.FeatureService.featureList);
            banner.StartBannerAnims();

            // A gacha feature counts as new while fewer than gachaNewTtl seconds have passed since
            // its session start on the server clock. For example, with a TTL of 86400 and a start
            // 3600 seconds ago, 3600 < 86400 sets the flag.
            int index = Array.FindIndex(Global.FeatureService.featureList, child =>
            {
                if (child.type != "gacha")
                {
                    return false;
                }
                return (HttpClient.ServerTimeNow - child.sessionFrom).TotalSeconds < SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.gachaNewTtl;
            });
            if (index >= 0)
            {
                Dispatcher.Set("new_gacha_show", true);
                Dispatcher.Notify();
            }
        }

        /// <summary>
        /// Shows the stored helper report only when it has helpers and a positive lupi or exp
        /// total. The stored value is cleared only after the dialog closes, so a report that was
        /// not shown stays for a later attempt.
        /// </summary>
        private IEnumerator showHelperReportDialog()
        {
            string cacheData = PreviewLabs.PlayerPrefs.GetString("HelperReport");
            if (string.IsNullOrEmpty(cacheData))
            {
                yield break;
            }

            App.Model.Helper.HelperReport helperReport = JsonFx.JsonReader.Deserialize<App.Model.Helper.HelperReport>(cacheData);
            if (helperReport.count > 0 && helperReport.users != null && helperReport.users.Length > 0)
            {
                if (helperReport.lupi > 0 || helperReport.exp > 0)
                {
                    ControllerRequest request = ControllerRequest.Create("helperReport", helperReport);
                    yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.HelperReportDialog, request, true));
                    while (Global.SceneManager.DialogIsActive(SceneManager.Prefabs.HelperReportDialog))
                    {
                        yield return 0;
                    }
                    PreviewLabs.PlayerPrefs.SetString("HelperReport", string.Empty);
                }
            }
        }

        /// <summary>
        /// Waits for OnLoad to finish, then asks the server whether to prompt for a review. The
        /// confirm button opens the review URL through openReviewUrl.
        /// </summary>
        private IEnumerator showReviewDialog()
        {
            while (!onLoadIsOver)
            {
                yield return 0;
            }

            yield return CoroutineWrapper.BeginCoroutine(Global.ReviewService.RequestPromotion(), this);
            if (Global.ReviewService.isReview)
            {
                IEnumerator coroutine = SySingleton<ConfirmDialogManager>.Instance.ShowDialog(string.Empty, "ReviewUrgeMessage", "ReviewButton", "Close", openReviewUrl, null, true, false, 0);
                yield return CoroutineWrapper.BeginCoroutine(coroutine, this);
            }
        }

        private IEnumerator openReviewUrl()
        {
            // The finish request is awaited before the store URL opens; the thanks dialog is
            // queued one frame after leaving.
            yield return CoroutineWrapper.BeginCoroutine(Global.ReviewService.RequestFinish(), this);
            Application.OpenURL(Global.ReviewService.reviewUrl);
            yield return new WaitForEndOfFrame();
            CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog("ReviewThanksMessage", "ok", null, true, false));
        }

        /// <summary>
        /// Skipped entirely when the avatar-cut preference is set. Otherwise the visitor list is
        /// built once from the footprint list, shuffled, cut to the number of nodes and cached for
        /// later calls.
        /// </summary>
        public IEnumerator ShowAvatars()
        {
            if (PreviewLabs.PlayerPrefs.GetBool("IsQuestTopAvatarCut"))
            {
                yield break;
            }

            if (cacheUsers == null)
            {
                if (Global.FootPrintService.responseFootPrintAllList == null)
                {
                    yield return CoroutineWrapper.BeginCoroutine(Global.FootPrintService.RequestFootPrintAllList(true), this);
                }
                Profile[] profiles = Global.FootPrintService.responseFootPrintAllList.all;
                // Sorting by fresh GUIDs shuffles the profiles. Take keeps at most one profile per
                // node, so 10 profiles with 6 nodes yield 6 cids, and 3 profiles yield 3.
                int[] cids = profiles
                    .OrderBy(i => Guid.NewGuid())
                    .Take(avatarNodes.Length)
                    .Select(profile => profile.cid)
                    .ToArray();
                yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestUserList(cids), this);
                // Taken from the shared user list that the request just replaced, so the index
                // order here sets which node each user appears on.
                cacheUsers = Global.UserService.UserList;
            }

            CoroutineWrapper.BeginCoroutine(avatarPopUpController.ShowAvatars(cacheUsers, avatarNodes));
        }

        /// <summary>
        /// Re-shows one visitor on the node with the same index as that user in cacheUsers. It does
        /// nothing before the first ShowAvatars or for an unknown uid.
        /// </summary>
        public void ShowAvatar(int uid)
        {
            if (cacheUsers == null)
            {
                return;
            }

            for (int i = 0; i < cacheUsers.Length; i++)
            {
                App.Model.User user = cacheUsers[i];
                if (uid != user.uid)
                {
                    continue;
                }
                CoroutineWrapper.BeginCoroutine(avatarPopUpController.ShowAvatar(user, avatarNodes[i]), this);
                break;
            }
        }

        public void ShowChatWindowDialog()
        {
            ControllerRequest request = new ControllerRequest();
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.ChatDialog, request, true));
        }

        public void ShowInformationDialog()
        {
            if (Global.SceneManager.dialogLoading)
            {
                return;
            }
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.ChatDialog, ControllerRequest.Create("channel", App.Model.Chat.ChannelType.feed), true));
        }

        public void ShowPresentBoxDialog()
        {
            if (Global.SceneManager.dialogLoading)
            {
                return;
            }
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.PresentBoxDialog, null, true));
        }

        public void ShowWorldMapDialog()
        {
            ShowWorldMapDialogByStageId(0, false, false);
        }

        /// <summary>
        /// Ignored while any dialog loads or the world map is already open. A stageId of 0 is what
        /// the plain world map button passes.
        /// </summary>
        public void ShowWorldMapDialogByStageId(int stageId, bool isOnLoad = false, bool notShowStageSelect = false)
        {
            if (Global.SceneManager.dialogLoading)
            {
                return;
            }
            if (Global.SceneManager.DialogIsActive(SceneManager.Prefabs.WorldMapDialog))
            {
                return;
            }

            // Runs when the world map begins closing. It restores visitor avatars outside
            // tutorials, finishes the deferred login when the map was opened during load, and
            // refreshes the footer's guild lock.
            DialogController.OnCloseStart onCloseStart = () =>
            {
                if (!TutorialManager.Instance.IsTutorialRunning)
                {
                    CoroutineWrapper.BeginCoroutine(ShowAvatars(), this);
                }
                if (isOnLoad)
                {
                    CoroutineWrapper.BeginCoroutine(TryLogin(), this);
                }
                hideObjectsWhenShowCustomBG[0].GetComponent<MyRoomFooterButtons>().UpdateGuildLock();
            };

            ControllerRequest request = ControllerRequest.Create(
                "questProvider", this,
                "stageId", stageId,
                "onCloseStart", onCloseStart,
                "notShowStageSelect", notShowStageSelect);
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.WorldMapDialog, request, true));
            CoroutineWrapper.BeginCoroutine(SySingleton<TickerManager>.Instance.ShowTicker(typeof(WorldMapDialogController)));
        }

        public void ShowMissionDialog()
        {
            if (Global.SceneManager.dialogLoading)
            {
                return;
            }
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.MissionLetterDialog, null, true));
        }

        public void ShowAdventureMapDialog()
        {
            if (Global.SceneManager.dialogLoading)
            {
                return;
            }
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.AdventureMapDialog, null, true));
        }

        /// <summary>
        /// The dialog object is read from the enumerator's Current right after the coroutine
        /// starts, so this depends on ShowDialog yielding the dialog's GameObject first. With
        /// CloseDialog false, the dialog stays open until RetryMatching or CancelMatching closes
        /// it.
        /// </summary>
        private DialogController ShowMatchingFailedDialog()
        {
            Func<IEnumerator> onOk = RetryMatching;
            Func<IEnumerator> onCancel = CancelMatchingByFailedDialog;
            ControllerRequest request = ControllerRequest.Create(
                "TitleText", "MatchingFailedDialogTitleText",
                "ConfirmText", "MatchingFailedDialogConfirmText",
                "YesButtonText", "MatchingFailedDialogYesButtonText",
                "onOk", onOk,
                "onCancel", onCancel,
                "CloseDialog", false);
            IEnumerator enumerator = Global.SceneManager.ShowDialog(SceneManager.Prefabs.MatchingFailedDialog, request, true);
            CoroutineWrapper.BeginCoroutine(enumerator);
            GameObject dialogObject = enumerator.Current as GameObject;
            return dialogObject.GetComponent<DialogController>();
        }

        /// <summary>
        /// OK means playing alone and cancel means stopping matchmaking. The close handler brings
        /// the matching indicator back through ContinueMatching.
        /// </summary>
        private DialogController ShowMatchingCancelDialog()
        {
            Func<IEnumerator> onOk = ChallengeByOneSelf;
            Func<IEnumerator> onCancel = CancelMatchingByCancelDialog;
            DialogController.OnCloseStart onClose = () =>
            {
                CoroutineWrapper.BeginCoroutine(ContinueMatching());
            };
            ControllerRequest request = ControllerRequest.Create(
                "onOk", onOk,
                "onCancel", onCancel,
                "onClose", onClose);
            IEnumerator enumerator = Global.SceneManager.ShowDialog(SceneManager.Prefabs.MatchingCancelDialog, request, true);
            CoroutineWrapper.BeginCoroutine(enumerator);
            GameObject dialogObject = enumerator.Current as GameObject;
            return dialogObject.GetComponent<DialogController>();
        }

        /// <summary>
        /// Routes a banner tap by its URL. An absolute URI with the app's custom scheme is handled
        /// in-app by host and query, a URL starting with "http" opens externally, and any other
        /// value is treated as a web view path.
        /// </summary>
        public IEnumerator OnClickBanner(GameObject obj)
        {
            if (Global.SceneManager.dialogLoading)
            {
                yield break;
            }

            MyRoomBannerChild child = obj.GetComponent<MyRoomBannerChild>();
            ModelFeature currentFeature = child.feature;
            if (string.IsNullOrEmpty(currentFeature.bannerUrl))
            {
                yield break;
            }

            Uri uri;
            if (Uri.TryCreate(currentFeature.bannerUrl, UriKind.Absolute, out uri) && uri.Scheme == "sollevik")
            {
                WebviewWrapper.CustomSchemeAdapt(uri.Host, WebviewWrapper.ParseQueryString(uri.Query), null);
            }
            else if (currentFeature.bannerUrl.StartsWith("http", StringComparison.Ordinal))
            {
                Application.OpenURL(currentFeature.bannerUrl);
            }
            else
            {
                // Any open web view is unloaded first so only one web view dialog exists at a
                // time.
                DialogController webview = Global.SceneManager.FindDialog(SceneManager.Prefabs.WebViewDialog);
                if (webview != null)
                {
                    yield return CoroutineWrapper.BeginCoroutine(webview.UnloadAnimationRoutine());
                }
                ControllerRequest request = ControllerRequest.Create("url", currentFeature.bannerUrl);
                CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.WebViewDialog, request, true));
            }
        }

        /// <summary>
        /// Opens the default news page. Unread news triggers an own-user refresh when the page
        /// closes, so the header badge updates.
        /// </summary>
        public IEnumerator OnClickNewsList()
        {
            DialogController webview = Global.SceneManager.FindDialog(SceneManager.Prefabs.WebViewDialog);
            if (webview != null)
            {
                yield return CoroutineWrapper.BeginCoroutine(webview.UnloadAnimationRoutine());
            }

            DialogController.OnCloseStart closeEvent = null;
            if (Global.UserService.OwnUser.arrival_counts.news)
            {
                closeEvent = () =>
                {
                    CoroutineWrapper.BeginCoroutine(CloseNewsDialog());
                };
            }
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.WebViewDialog, ControllerRequest.Create("url", "news/index", "closeEvent", closeEvent), true));
        }

        public IEnumerator CloseNewsDialog()
        {
            yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(false), this);
            HeaderManager.DispatcherNotify();
        }

        public void OnSelectStage(App.Model.Master.Stage stage)
        {
            OnSelectStage(stage, null, 0);
        }

        /// <summary>
        /// Without helpers, a stage that needs them opens the helper list first; that list receives
        /// this panel as its quest provider. Scenario stages store their id for ExitScenario before
        /// the script starts.
        /// </summary>
        public void OnSelectStage(App.Model.Master.Stage stage, int[] helpers, int mapId)
        {
            if (helpers == null && NeedSelectHelper(stage))
            {
                ControllerRequest request = ControllerRequest.Create(
                    "stageMaster", stage,
                    "questProvider", this,
                    "mapId", mapId);
                CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.HelperListDialog, request, true), this);
                return;
            }

            switch (stage.mode)
            {
                case QuestMode.single:
                    // Solo play switches to the local server only when the config disables
                    // networked solo play; otherwise the previously selected server type remains.
                    // Infinity stages pass true as checkedAp, which skips the AP check.
                    if (SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.battleConnection.single_user_network == 0)
                    {
                        BattleServerConnectionHandler.SelectServerType(BattleServerConnectionHandler.ServerType.Local);
                    }
                    CoroutineWrapper.BeginCoroutine(GotoBattle(stage, helpers, mapId, stage.IsInfinity));
                    break;
                case QuestMode.opened:
                    BattleServerConnectionHandler.SelectServerType(BattleServerConnectionHandler.ServerType.Network);
                    CoroutineWrapper.BeginCoroutine(GotoBattle(stage, helpers, mapId, false));
                    break;
                case QuestMode.scenario:
                    selectedStageId = stage.id;
                    avatarPopUpController.DestroyPopUpAll();
                    Func<IEnumerator> onExit = ExitScenario;
                    Global.ScenarioManager.ExecuteScript(stage.scenarioId, onExit, false);
                    break;
            }
        }

        public void OnGoToLobby()
        {
            LoadQuestLobbyPanel(0);
        }

        /// <summary>
        /// Runs after a scenario script ends. An uncleared stage is rewarded and the NPC is hidden
        /// once its world stage counts as cleared; then the room's rimlight is reloaded and the
        /// world map is refreshed at the stage.
        /// </summary>
        public IEnumerator ExitScenario()
        {
            if (!TutorialManager.Instance.IsTutorialRunning)
            {
                CameraMask.touchEnabled = false;
            }
            FadeIn();

            World[] worlds = Global.QuestService.worlds;
            if (worlds == null)
            {
                DebugWrap.LogError("worlds is null");
                yield break;
            }

            int stageId = selectedStageId;
            App.Model.Quest.Stage stage = App.Model.Users.QuestUtil.FindStage(stageId, worlds);
            if (stage == null)
            {
                DebugWrap.LogError("stage is null");
                yield break;
            }

            Sy.Util.SyAudio.PlayBGM("myroom", true);

            if (!stage.is_cleared)
            {
                yield return CoroutineWrapper.BeginCoroutine(RequestScenarioReward(stageId));
                // False is passed so only the clear state decides, whatever isCreatedNpc holds.
                if (!IsExistNpc(false))
                {
                    npcNode.gameObject.SetActive(false);
                }
            }

            yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.WaitForLoadCurrentScene());

            App.Model.User user = Global.UserService.OwnUser;
            string backgroundId = GetBackgroundId(user.privacyData.last_access_stage_id);
            yield return CoroutineWrapper.BeginCoroutine(RimlightApplicator.LoadRimlightParameter("mypage", backgroundId));

            WorldMapDialogController worldMapDialog = Global.SceneManager.FindDialog(SceneManager.Prefabs.WorldMapDialog) as WorldMapDialogController;
            if (worldMapDialog != null)
            {
                worldMapDialog.ReloadWorldMap(stageId);
            }

            if (!TutorialManager.Instance.IsTutorialRunning)
            {
                CameraMask.touchEnabled = true;
            }
        }

        /// <summary>
        /// Compares the stage's AP cost with current AP at server time. Labyrinth stages fetch
        /// their cost from the server first. When AP is short, the orb purchase dialog gets a
        /// process that reruns this method with checkedAp true, so the check is not repeated after
        /// buying.
        /// </summary>
        private IEnumerator GotoBattle(App.Model.Master.Stage stage, int[] helpers, int mapId, bool checkedAp = false)
        {
            DateTime dateTimeNow = HttpClient.ServerTimeNow;
            int currentAp = Global.UserService.OwnUser.GetCurrentAp(dateTimeNow);
            int useAp = 0;

            if (stage.area.world.IsLabyrinthWorld)
            {
                yield return CoroutineWrapper.BeginCoroutine(Global.QuestService.RequestLabyrinthStage(stage.id), this);
                LabyrinthStage labyrinthStage = Global.QuestService.labyrinthStage;
                useAp = labyrinthStage.useAP;
            }
            else
            {
                useAp = stage.ap;
            }

            if (!checkedAp && useAp > currentAp)
            {
                // For example, a cost of 15 with 10 AP gives a shortfall of 5, which is turned
                // into an orb count and shown as the point value.
                int orb = Orb.GetOrbByAp(useAp - currentAp);
                Func<IEnumerator> process = () => GotoBattle(stage, helpers, mapId, true);
                DialogController.OnCloseStart close = () =>
                {
                    CoroutineWrapper.BeginCoroutine(CancelStartQuest());
                };

                ControllerRequest request = new ControllerRequest();
                request.Set("process", process);
                request.Set("close", close);
                request.Set("point", useAp - currentAp);
                request.Set("orb", orb);
                request.Set("name", "AP");
                request.Set("tab", null);
                yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.BuyOrbConfirmDialog, request, true));
                yield break;
            }

            yield return CoroutineWrapper.BeginCoroutine(LoadQuestProcessPanel(stage.id, helpers, mapId));
        }

        /// <summary>
        /// Sends the scenario exit, refreshes the own user, and shows the first-clear reward dialog
        /// until it closes.
        /// </summary>
        private IEnumerator RequestScenarioReward(int stageId)
        {
            yield return CoroutineWrapper.BeginCoroutine(Global.QuestService.ExitScenario(stageId));
            yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true));
            // The world list request is created here but only started after the reward dialog
            // closes, at the end of this method.
            IEnumerator coroutine = Global.QuestService.RequestAllWorlds();
            yield return CoroutineWrapper.BeginCoroutine(HeaderManager.DispatcherNotifyAsync());

            QuestReward rewards = new QuestReward();
            rewards.stage_exp = Global.QuestService.responseExitScenario.exp;
            rewards.stage_lupi = Global.QuestService.responseExitScenario.lupi;
            rewards.first_clear_reward = Global.QuestService.responseExitScenario.stage_treasure;

            ControllerRequest req = ControllerRequest.Create(
                "rewards", rewards,
                "backgroundEnabled", true,
                "isStory", true);
            yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.FirstClearRewardDialog, req, true));
            // The dialog (a plain DialogController) shows the request's rewards through its Bind views.
            Global.SceneManager.FindDialog(SceneManager.Prefabs.FirstClearRewardDialog).Dispatcher.Set("rewards", rewards);
            Global.SceneManager.FindDialog(SceneManager.Prefabs.FirstClearRewardDialog).Dispatcher.Notify();
            // Touch is forced on so the reward dialog can be dismissed even if touch was blocked
            // by ExitScenario.
            CameraMask.touchForceEnabled();
            while (Global.SceneManager.DialogIsActive(SceneManager.Prefabs.FirstClearRewardDialog))
            {
                yield return 0;
            }
            yield return CoroutineWrapper.BeginCoroutine(coroutine);
        }

        /// <summary>
        /// Solo play connects at once to a new room id made of 32 hex digits with a count of 1.
        /// Other modes store the selection, poll for a match, and then connect, show the failed
        /// dialog, or just hide the indicator after a cancel.
        /// </summary>
        private IEnumerator LoadQuestProcessPanel(int stageId, int[] helpers, int mapId = 0)
        {
            App.Model.Master.Stage stage = MasterCacher<StageCacher, App.Model.Master.Stage>.Instance().FindFromID(stageId);
            string textIndicator = GetTextMatchingIndicator(stage.mode);
            Action callback = OnClickMatchingIndicator;
            // Only open matchmaking lets the player tap the indicator to bring up the cancel
            // dialog.
            if (stage.mode != QuestMode.opened)
            {
                callback = null;
            }
            Indicator.Show(Indicator.Type.TransitionMiddle, textIndicator, false, null, callback);

            if (stage.mode == QuestMode.single)
            {
                string _roomId = Guid.NewGuid().ToString("N");
                Connect(_roomId, QuestMode.single, 1, mapId, stageId, helpers);
                yield break;
            }

            cancelledMatching = false;
            selectedMapId = mapId;
            selectedStageId = stageId;
            selectedHelpers = helpers;

            IEnumerator coroutine = WaitForMatching(stageId, stage.mode);
            yield return CoroutineWrapper.BeginCoroutine(coroutine);
            // WaitForMatching's last yielded value is its result, so Current holds the match info,
            // or null after a cancel or a missing response.
            MatchingInfo matchingInfo = coroutine.Current as MatchingInfo;
            if (matchingInfo == null)
            {
                Indicator.Hide(Indicator.Type.TransitionMiddle, true, null);
                yield break;
            }

            if (matchingInfo.completed == MatchingState.failed)
            {
                Indicator.Hide(Indicator.Type.TransitionMiddle, true, null);
                if (matchingCancelDialog != null)
                {
                    Global.SceneManager.CloseDialog(matchingCancelDialog);
                }
                matchingFailedDialog = ShowMatchingFailedDialog();
                yield break;
            }

            string roomId = matchingInfo.room_id;
            QuestMode mode = matchingInfo.mode;
            int count = matchingInfo.room_count;
            // A matched room is joined with the server's room id, mode and member count, and
            // without helpers.
            Connect(roomId, mode, count, mapId, stageId, null);
        }

        private void Connect(string roomId, QuestMode mode, int count, int mapId, int stageId, int[] helpers)
        {
            int uid = Global.UserService.OwnUser.uid;
            int cid = Global.UserService.OwnUser.cid;
            CoroutineWrapper.BeginCoroutine(Room.Instance.Connect(uid, cid, roomId, mode, stageId, count, mapId, helpers, JoinMotivation.create));
        }

        /// <summary>
        /// Must be balanced by DetachRoomAction, because every call adds one more subscription to
        /// each event.
        /// </summary>
        private void AttachRoomAction()
        {
            Room.Instance.OnDepart += OnDepart;
            Room.Instance.OnError += OnError;
            Room.Instance.OnDisconnect += OnDisconnected;
            Room.Instance.OnUpdateQuestLobbyState += OnUpdateQuestLobbyState;
            Room.Instance.CanRecieveMessage = true;
        }

        private void DetachRoomAction()
        {
            Room.Instance.CanRecieveMessage = false;
            Room.Instance.OnDepart -= OnDepart;
            Room.Instance.OnError -= OnError;
            Room.Instance.OnDisconnect -= OnDisconnected;
            Room.Instance.OnUpdateQuestLobbyState -= OnUpdateQuestLobbyState;
        }

        /// <summary>
        /// Repeats the match request until it is done, fails, returns nothing or is cancelled. Each
        /// round waits only for the part of the retry interval the request did not use. For
        /// example, with a 5 second interval and a 1.2 second call it waits 3.8 seconds, and after
        /// a 6 second call it goes again at once.
        /// </summary>
        private IEnumerator WaitForMatching(int stageId, QuestMode mode)
        {
            QuestService service = new QuestService();
            MatchingInfo info = null;
            while (!cancelledMatching)
            {
                DateTime startTime = DateTime.Now;
                yield return CoroutineWrapper.BeginCoroutine(service.MatchRoom(stageId, mode));
                info = service.matchingInfo;
                if (info == null)
                {
                    break;
                }
                if (info.completed == MatchingState.done)
                {
                    break;
                }
                if (info.completed == MatchingState.failed)
                {
                    break;
                }
                if (cancelledMatching)
                {
                    info = null;
                    break;
                }

                TimeSpan span = DateTime.Now - startTime;
                float interval = (float)span.TotalSeconds;
                int matchingInterval = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.battleConnection.retry_interval;
                float remaining = matchingInterval - interval;
                if (remaining > 0f)
                {
                    yield return new WaitForSeconds(remaining);
                }
            }

            // A cancellation yields null, which makes the caller hide the indicator and stop.
            if (cancelledMatching)
            {
                yield return null;
            }
            else
            {
                yield return info;
            }
        }

        private void OnClickMatchingIndicator()
        {
            Indicator.Hide(Indicator.Type.TransitionMiddle, true, null);
            matchingCancelDialog = ShowMatchingCancelDialog();
        }

        private IEnumerator CancelStartQuest()
        {
            DialogController stgDialog = Global.SceneManager.FindDialog(SceneManager.Prefabs.StageSelectDialog);
            StageSelectController controller = stgDialog as StageSelectController;
            if (controller != null)
            {
                controller.IsStartQuest = false;
            }
            yield break;
        }

        /// <summary>
        /// The cancel request is fired without waiting. The flag stops the polling loop after its
        /// current request, and the stage select's start state is cleared so the player can pick
        /// again.
        /// </summary>
        private IEnumerator CancelMatching(DialogController dialogController)
        {
            CoroutineWrapper.BeginCoroutine(Global.QuestService.CancelMatch(selectedStageId));
            Global.SceneManager.CloseDialog(dialogController);
            cancelledMatching = true;
            CoroutineWrapper.BeginCoroutine(CancelStartQuest());
            yield break;
        }

        private IEnumerator CancelMatchingByCancelDialog()
        {
            yield return CoroutineWrapper.BeginCoroutine(CancelMatching(matchingCancelDialog), this);
        }

        private IEnumerator CancelMatchingByFailedDialog()
        {
            yield return CoroutineWrapper.BeginCoroutine(CancelMatching(matchingFailedDialog), this);
        }

        /// <summary>
        /// Cancels matchmaking, then starts a solo room for the same stage on map 0, but only if
        /// the stage select dialog is still open and no quest start is pending.
        /// </summary>
        private IEnumerator ChallengeByOneSelf()
        {
            yield return CoroutineWrapper.BeginCoroutine(CancelMatchingByCancelDialog());
            StageSelectController stgDialogController = Global.SceneManager.FindDialog(SceneManager.Prefabs.StageSelectDialog) as StageSelectController;
            if (stgDialogController != null && !stgDialogController.IsStartQuest)
            {
                string _roomId = Guid.NewGuid().ToString("N");
                Connect(_roomId, QuestMode.single, 1, 0, selectedStageId, null);
            }
        }

        private IEnumerator ContinueMatching()
        {
            string textIndicator = GetTextMatchingIndicator(QuestMode.opened);
            Indicator.Show(Indicator.Type.TransitionMiddle, textIndicator, false, null, OnClickMatchingIndicator);
            yield break;
        }

        /// <summary>
        /// Restarts matchmaking with the stored stage, helpers and map, then closes the failed
        /// dialog.
        /// </summary>
        private IEnumerator RetryMatching()
        {
            CoroutineWrapper.BeginCoroutine(LoadQuestProcessPanel(selectedStageId, selectedHelpers, selectedMapId));
            Global.SceneManager.CloseDialog(matchingFailedDialog);
            yield break;
        }

        private void OnDepart(DepartMessage message)
        {
            Indicator.Hide(Indicator.Type.TransitionMiddle, true, null);
            CoroutineWrapper.BeginCoroutine(LoadBattlePanel(message));
        }

        /// <summary>
        /// Disconnects and disposes the room before showing the localized error. A maintenance
        /// error returns to the top panel; the callback's empty enumerator serves as a coroutine
        /// that does nothing.
        /// </summary>
        private void OnError(ErrorMessage message)
        {
            IEnumerator waitForDisconnect = WaitForDisconnect(() =>
            {
                Indicator.Hide(Indicator.Type.TransitionMiddle, true, null);
                IEnumerator dialog = SySingleton<ConfirmDialogManager>.Instance.ShowDialog(Room.ErrorTypeToLocalizeKey[message.errorType], "ok", () =>
                {
                    if (message.errorType == ErrorType.Maintenance)
                    {
                        CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadTopPanel(), this);
                    }
                    return new ArrayList().GetEnumerator();
                }, true, true);
                CoroutineWrapper.BeginCoroutine(dialog);
            });
            CoroutineWrapper.BeginCoroutine(waitForDisconnect);
        }

        /// <summary>
        /// A timeout shows the kick error, whose OK returns to the world map; any other disconnect
        /// just hides the indicator.
        /// </summary>
        private void OnDisconnected(bool timeout)
        {
            Indicator.Hide(Indicator.Type.TransitionMiddle, true, null);
            if (timeout)
            {
                ShowError(ErrorType.KickRoom);
            }
        }

        private void OnUpdateQuestLobbyState(int userId, int stageId)
        {
            // Message handling stops before the lobby loads so this panel reacts to the lobby
            // state only once.
            Room.Instance.CanRecieveMessage = false;
            ControllerRequest request = ControllerRequest.Create("invited", true, "isGPS", isGPS);
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(SceneManager.Panel.QuestLobbyPanel, request));
        }

        private void ShowError(ErrorType type)
        {
            string message = Room.ErrorTypeToLocalizeKey[type];
            // The OK label changes when the world map is open. A non-maintenance error reopens the
            // world map at the last selected stage through BackToMyRoom.
            string okButton = Global.SceneManager.DialogIsActive(SceneManager.Prefabs.WorldMapDialog) ? "ok" : "QuestAlertErrorOkButton";
            IEnumerator dialog = SySingleton<ConfirmDialogManager>.Instance.ShowDialog(message, okButton, () =>
            {
                if (type == ErrorType.Maintenance)
                {
                    CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadTopPanel(), this);
                }
                else
                {
                    CoroutineWrapper.BeginCoroutine(BackToMyRoom());
                }
                return new ArrayList().GetEnumerator();
            }, false, true);
            CoroutineWrapper.BeginCoroutine(dialog);
        }

        /// <summary>
        /// Re-subscribes this panel's room handlers after the room is disposed, and then runs the
        /// callback whether or not a connection existed.
        /// </summary>
        private IEnumerator WaitForDisconnect(Action callback)
        {
            if (Room.Instance.IsConnected)
            {
                IEnumerator coroutine = Room.Instance.Disconnect();
                yield return CoroutineWrapper.BeginCoroutine(coroutine);
                Room.Instance.Dispose();
            }
            AttachRoomAction();
            if (callback != null)
            {
                callback();
            }
        }

        private IEnumerator BackToMyRoom()
        {
            yield return CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.CloseDialog(null));
            ShowWorldMapDialogByStageId(selectedStageId, false, false);
        }

        public void LoadQuestLobbyPanel(int inviteCid = 0)
        {
            ControllerRequest request = ControllerRequest.Create("inviteCid", inviteCid);
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(SceneManager.Panel.QuestLobbyPanel, request));
        }

        /// <summary>
        /// Shows a scenario background as a full custom backdrop owned by the given dialog. Room UI
        /// is scaled to zero, the ticker hides unless chat is open, and the texture named with the
        /// "_cp" suffix replaces the avatars once it loads. A null dialog leaves the ownership
        /// guard open for the next call.
        /// </summary>
        public IEnumerator LoadCustomBG(string backgroundId, string text = "", DialogController dialog = null)
        {
            if (bgChangeDialog != null)
            {
                yield break;
            }
            bgChangeDialog = dialog;

            string textureName = backgroundId + "_cp";
            foreach (GameObject obj in hideObjectsWhenShowCustomBG)
            {
                obj.transform.localScale = Vector3.zero;
            }

            if (!Global.SceneManager.DialogIsActive(SceneManager.Prefabs.ChatDialog))
            {
                SySingleton<TickerManager>.Instance.HideTicker();
            }

            string path = BattleServer.Shared.Util.Util.PathCombine("Scenario/bg", backgroundId);
            SySingleton<SyResourcesSlot>.Instance.Salon.Request(path, false, null);
            yield return CoroutineWrapper.BeginCoroutine(SyResources.Load(path, false, handle =>
            {
                // The load finishes asynchronously, so the panel may already be destroyed when the
                // callback runs; the texture is applied only while it still exists.
                if (gameObject != null)
                {
                    Texture2D texture = handle.GetObject<Texture2D>(textureName, true);
                    if (texture != null)
                    {
                        customBG.mainTexture = texture;
                        customBG.gameObject.SetActive(true);
                        customBG.enabled = true;
                        customBGCamera.enabled = true;
                        avatarPopUpController.gameObject.SetActive(false);
                    }
                }
            }), this);

            customBGLabel.text = text;
            headerSideMenu.CloseNews();
        }

        /// <summary>
        /// Only the owning dialog can hide the backdrop. It restores the UI scale, ticker and
        /// avatars and frees the loaded background slot.
        /// </summary>
        public void HideCustomBG(DialogController dialog)
        {
            if (bgChangeDialog != dialog)
            {
                return;
            }
            bgChangeDialog = null;

            if (!Global.SceneManager.DialogIsActive(SceneManager.Prefabs.ChatDialog))
            {
                CoroutineWrapper.BeginCoroutine(SySingleton<TickerManager>.Instance.ShowTicker(GetType()));
            }

            foreach (GameObject obj in hideObjectsWhenShowCustomBG)
            {
                obj.transform.localScale = Vector3.one;
            }

            customBG.gameObject.SetActive(false);
            customBG.mainTexture = null;
            customBGCamera.enabled = false;
            avatarPopUpController.gameObject.SetActive(true);
            SySingleton<SyResourcesSlot>.Instance.Salon.Destroy();
            headerSideMenu.CloseNews();
        }

        public void ShowTutorialMissionDialog()
        {
            if (Global.SceneManager.dialogLoading)
            {
                return;
            }
            ControllerRequest request = ControllerRequest.Create("tab", "normal");
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.MissionLetterDialog, request, true));
        }

        public void ShowStatusSummary()
        {
            if (Global.SceneManager.dialogLoading)
            {
                return;
            }
            if (Global.SceneManager.DialogIsActive(SceneManager.Prefabs.StatusSummaryDialog))
            {
                return;
            }
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.StatusSummaryDialog, null, true));
        }

        public void EquipmentButtonClick()
        {
            if (Global.SceneManager.DialogIsActive(SceneManager.Prefabs.EquipmentDialog))
            {
                return;
            }
            ControllerRequest request = new ControllerRequest();
            DialogController.OnCloseStart onCloseStart = () =>
            {
                CoroutineWrapper.BeginCoroutine(BuildAvatar(false));
            };
            request.Set("OnCloseStart", onCloseStart);
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.EquipmentDialog, request, true));
        }

        /// <summary>
        /// Recreates the own avatar under the current avatar's parent. It plays the job change
        /// animation when asked, waits for the build, and then frees avatar resources that are not
        /// in the cache's keep list.
        /// </summary>
        private IEnumerator BuildAvatar(bool isJobChange = false)
        {
            Transform avatarParent = SySingleton<AvatarCache>.Instance.GetAvatar(Global.UserService.OwnUser.uid).transform.parent;
            GameObject obj = SySingleton<AvatarCache>.Instance.CreateAndPut(Global.UserService.OwnUser.status, avatarParent, DateTime.Now, false);
            if (isJobChange)
            {
                App.View.Common.Avatar.RunJobChangeAnim(obj);
            }
            yield return CoroutineWrapper.BeginCoroutine(SySingleton<AvatarCache>.Instance.WaitForBuilding(Global.UserService.OwnUser.uid));
            SySingleton<AvatarCache>.Instance.FreeAvatarResourcesAll(SySingleton<AvatarCache>.Instance.GetKeepList());
        }
    }
}
