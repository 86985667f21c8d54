/*
 * Drives the world map dialog: each child of worldRoot is a WorldInfoView node, and tapping one
 * opens or reloads the stage select dialog, shows a release condition popup, or loads another
 * panel. OnLoad reads the request, sets up buttons, the AP message and the background. It then
 * either rebuilds the map through ReloadWorldMap or reselects the world remembered from the last
 * visit. ReloadWorldMap gives priority to world and grade unlock animations over opening stage
 * select. scrollView.enabled doubles as a busy flag: the animations turn it off, and every input
 * handler returns early while it is off. The isDialogWait flag lets coroutines wait for a confirm
 * dialog's callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BattleServer.Shared.Logic;
using BattleServer.Shared.UnityWrap;
using Sy;
using Sy.Util;
using UnityEngine;
using Holoville.HOTween;
using App.Controller.Quest;
using App.Service;
using App.View.Animation;
using App.View.Common;
using App.View.WorldMap;
using App.Model;
using App.Model.Quest;
using App.Util;
using App.View.Common.Animation;
using Master = App.Model.Master;

namespace App.Controller.WorldMap
{
    public class WorldMapDialogController : DialogController
    {
        [SerializeField] private GameObject worldRoot;
        [SerializeField] private UIScrollView scrollView;
        [SerializeField] private GameObject mapReleaseConditionDialog;
        [SerializeField] private GameObject closeButton;
        [SerializeField] private UIWidget closeButtonWidget;
        [SerializeField] private GameObject closeButton_Lobby;
        [SerializeField] private UIWidget closeButtonLobbyWidget;
        [SerializeField] private GameObject buttonParty;
        [SerializeField] private GameObject buttonMap;
        [SerializeField] private DialogAnimation leftPanelRoot;
        [SerializeField] private DialogAnimation topPanelRoot;
        [SerializeField] private TextView apMessage;
        [SerializeField] private GameObject eventTicker;
        [SerializeField] private GameObject guildEventButton;
        /// <summary>
        /// Hidden in OnLoad and shown again, at the highlighted world's position, only by
        /// __HighLight.
        /// </summary>
        [SerializeField] public GameObject mapCursor;
        public StageSelectAreaListItemView selectedArea;
        private MarkyController markyController;
        private UIPanel markyPanel;
        private IQuestProvider questProvider;
        private World[] worlds;
        /// <summary>
        /// Set by SetBeforeStageEnabled or OnClickCloseButton. Together with isSetWorld it lets the
        /// next OnLoad reselect beforeWorldInfoView instead of rebuilding the map.
        /// </summary>
        private bool isSetStage;
        /// <summary>
        /// Set once the user has tapped an unlocked world in OnClick. It is never cleared in this
        /// class.
        /// </summary>
        private bool isSetWorld;
        /// <summary>
        /// When true, ReloadWorldMap only initializes the world views and skips unlock animations
        /// and stage select.
        /// </summary>
        private bool notShowStageSelect;
        /// <summary>
        /// The last world opened by OnClick. OnLoad reuses it when both isSetStage and isSetWorld
        /// are true and no stageId was requested.
        /// </summary>
        private WorldInfoView beforeWorldInfoView;
        /// <summary>
        /// Set true before a confirm dialog is shown and cleared by the DialogWait callback.
        /// Coroutines poll it each frame to wait for the OK button.
        /// </summary>
        private bool isDialogWait;
        /// <summary>
        /// Filled by UnlockWorldAnim just before the first confirm dialog, and read by
        /// ShowReleaseDialog when that dialog's OK fires.
        /// </summary>
        private string releaseMsg = string.Empty;

        //############ UNITY ################
        public WorldMapDialogController ()
        {
        }

        /// <summary>
        /// The captured local isDragStart is shared by both closures, so panels reappear only after
        /// a drag that really began. UnlockGrade and UnlockWorld call these delegates directly to
        /// reuse the same hide and show behavior.
        /// </summary>
        public override void Awake ()
        {
            base.Awake();

            var isDragStart = false;

            topPanelRoot.HIDE_SPEED = 2.5f;
            leftPanelRoot.HIDE_SPEED = 2.5f;

            scrollView.onDragStarted = delegate () {
                isDragStart = true;
                mapReleaseConditionDialog.SetActive(false);

                topPanelRoot.Hide();
                leftPanelRoot.Hide();
            };
            // A finish with no matching start is ignored, so the panels are not shown twice.
            scrollView.onDragFinished = delegate () {
                if (! isDragStart) {return;}

                topPanelRoot.Show();
                leftPanelRoot.Show();
                isDragStart = false;
            };
        }

        /// <summary>
        /// ShowStageSelectDialog raises DoubleWindowRequest. It is lowered once no dialog load is
        /// pending and stage select is the current dialog, is missing, or is inactive.
        /// </summary>
        private void Update()
        {
            if (Global.SceneManager.DoubleWindowRequest && !Global.SceneManager.GetDialogLoadingStatusNoDoubleRequest())
            {
                var stageSelectController = Global.SceneManager.CurrentDialog as StageSelectController;
                var stageSelectDialog = Global.SceneManager.FindDialog(SceneManager.Prefabs.StageSelectDialog);
                if (stageSelectController != null || stageSelectDialog == null || (stageSelectDialog != null && stageSelectDialog.gameObject.activeSelf != true))
                {
                    Global.SceneManager.DoubleWindowRequest = false;
                }
            }
        }

        //############ SCENE FLOW ################

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            mapCursor.SetActive(false);
            // The marky controller and its panel are looked up once and kept across later loads of
            // this dialog.
            if (markyController == null)
            {
                markyController = FindObjectOfType<MarkyController> ();
            }

            if (markyPanel == null)
            {
                // The ticker's panel is its parent's UIPanel. OnLoad raises its depth as the last
                // step so the ticker draws above every open window.
                markyPanel = markyController.transform.parent.GetComponent<UIPanel> ();
            }

            questProvider = request.Get<IQuestProvider>("questProvider");
            onCloseStart = request.Get<OnCloseStart>("onCloseStart");
            onLoadComplete = request.Get<OnLoadComplete> ("onLoadComplete");
            // A stageId of 0 means no particular stage was requested. ReloadWorldMap and
            // ShowStageSelectDialog treat 0 as "use the latest world".
            var stageId = request.Get<int> ("stageId");

            if (request.Has("notShowStageSelect")) {
                notShowStageSelect = request.Get<bool> ("notShowStageSelect");
            }

            //クエストロビーからの呼び出しがあるので、そのコントローラかとワールドマップに来たときの
            //コントローラかの判断で挙動を変える
            bool isQuestLobby = (questProvider is QuestLobbyPanelController);
            // The Lock child overlays the button when the user may not open the invite tab. The
            // party button itself is hidden entirely in the quest lobby.
            buttonParty.transform.Find("Lock").gameObject.SetActive(! Global.UserService.OwnUser.CanOpenInviteTab());
            buttonParty.SetActive(! isQuestLobby);
            buttonMap.transform.Find("Lock").gameObject.SetActive(!CanOpenMapTab());
            closeButton.SetActive(! isQuestLobby);
            closeButton_Lobby.SetActive(isQuestLobby);

            dispatcher.Set("user", Global.UserService.OwnUser);

            // The AP message names the world that contains the configured apInfiniteStageId. It
            // hides once that stage is cleared.
            int apStageId = SingleMasterCacher<ConfigCacher, Master.ClientConfig>.Instance().Config.questConfig.apInfiniteStageId;
            int apWorldId = MasterCacher<StageCacher, Master.Stage>.Instance().FindFromID(apStageId).area.world.id;
            apMessage.text = string.Format(Localization.Get("WorldMapApInfiniteMessage"), apWorldId);
            apMessage.gameObject.SetActive(!World.IsCleard(apStageId));

            guildEventButton.SetActive(Global.FeatureService.MazeEventIsInSession);

            // Waits for the ticker to appear before starting the EventTicker loop. That loop is
            // not awaited and runs for the life of this component.
            yield return CoroutineWrapper.BeginCoroutine(SySingleton<TickerManager>.Instance.ShowTicker(this.GetType()));
            CoroutineWrapper.BeginCoroutine (EventTicker (), this);

            // A fresh copy of the background texture is instantiated and handed to the UITexture
            // found on the WorldMap child or one of its parents.
            yield return CoroutineWrapper.BeginCoroutine(SyResources.Load("WorldMap", false, delegate (SyResources.Handle handle) {
                    //ワールドマップの背景
                    var texture = (Texture2D)GameObject.Instantiate(handle.GetObject<Texture2D>(BattleServer.Shared.Util.Util.PathCombine("background", "world_bg_000_CP")));
                    var backgroundTexture = scrollView.transform.Find("WorldMap").GetComponentInParent<UITexture>();
                    backgroundTexture.mainTexture = texture;
                }
            ));


            // A full rebuild happens unless a previous world and stage are both remembered. It
            // also happens when a stage is requested or stage select is suppressed. Otherwise the
            // remembered world is reopened and isSetStage is consumed, so the next load rebuilds
            // unless it is set again.
            if (!isSetStage || !isSetWorld || stageId != 0 || notShowStageSelect) {
                ReloadWorldMap (stageId);
                yield return CoroutineWrapper.BeginCoroutine(this.dispatcher.NotifyAsync());
            } else {
                OnClick (beforeWorldInfoView);
                isSetStage = false;
            }

            markyPanel.depth = Global.SceneManager.GetMaxDepth() + 1;
        }

        /// <summary>
        /// Marks that the next OnLoad may restore the previously opened world, provided OnClick has
        /// set isSetWorld.
        /// </summary>
        public void SetBeforeStageEnabled()
        {
            isSetStage = true;
        }

        public void ReloadWorldMap (int stageId)
        {
            // Views missing for a world id are skipped, so worlds without a node on the map are
            // ignored.
            worlds = Global.QuestService.worlds;
            mapReleaseConditionDialog.SetActive(false);
            
            foreach (World world in worlds)
            {
                var worldInfo = FindWorldInfoFromWorldId(world.world_id);
                if (worldInfo != null) {
                    worldInfo.Init(world);
                }
            }
            if (notShowStageSelect) {
                return;
            }

            // An unlock animation, when started, opens stage select itself, so the stageId routing
            // below runs only when nothing was unlocked.
            bool unlocked = PlayUnlockAnimations();
            if (!unlocked) {
                // Stages in an adventure map world open the adventure dialog, and labyrinth stages
                // open nothing. Any other case, including stageId 0, goes to stage select. There a
                // null view falls back to the latest world.
                if (stageId != 0 && MasterCacher<StageCacher, Master.Stage>.Instance().FindFromID(stageId).area.world.isAdventureMap) {
                    ShowAdventureMapDialog();
                    return;
                }
                else if( stageId != 0 && MasterCacher<StageCacher, Master.Stage>.Instance().FindFromID(stageId).area.world.IsLabyrinthWorld ) {
                    return;
                }
                else {
                    ShowStageSelectDialog(FindWorldInfoFromStageId (stageId), stageId);
                }
            }
        }

        /// <summary>
        /// Returns true when it has taken over what the map shows next. During player creation the
        /// latest world is only locked and stage select is skipped. In the tutorial no animation
        /// starts here.
        /// </summary>
        private bool PlayUnlockAnimations()
        {
            World currentWorld = LatestWorldInfo().World;
            if(HttpProgress.HasProgress(HttpProgress.ProgressName.PLAYER_CREATE))
            {
                FindWorldInfoFromWorldId(currentWorld.world_id).Lock();
                return true;
            }
            
            if (HttpProgress.IsTutorial()) { return false; }
            // UnlockWorldAnim stores the world id under LastUnlockedWorld. A world that is not yet
            // watched therefore animates only once, and a stored value of 1 is assumed when
            // nothing is saved.
            if (!currentWorld.is_watched && PreviewLabs.PlayerPrefs.GetInt("LastUnlockedWorld", 1) != currentWorld.world_id) {
                CoroutineWrapper.BeginCoroutine(UnlockWorld(currentWorld.world_id), this);
                return true;
            }

            var unlockWorld = FindGradeUnlockWorldId(worlds);
            if (unlockWorld > 0) {
                CoroutineWrapper.BeginCoroutine(UnlockGrade(unlockWorld), this);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first world whose current grade is above the grade saved in player prefs for
        /// the same world id, or -1. Example: saved (world 2, grade 1) and current (world 2, grade
        /// 2) returns 2. With no saved list it always returns -1.
        /// </summary>
        private int FindGradeUnlockWorldId(World[] worlds)
        {
            var gradeListNew = WorldGrade.CreateList(worlds);
            var gradeListSaved = WorldGrade.ListFromPlayerPref();

            if (gradeListSaved == null) {
                return -1;
            }

            var newMax = gradeListNew.Find(_new => gradeListSaved.Exists(_saved => (_new.world_id == _saved.world_id && _saved.grade < _new.grade)));
            return newMax != null ? newMax.world_id : -1;
        }

        //############ WORLD INFO FUNCTION ################

        private void ShowWorldInfoDiagAndFocus(WorldInfoView sender, int stageId = 0)
        {
            // A null view, for example from an unknown stageId, opens nothing and moves nothing.
            if (sender == null) {
                return;
            }
            ShowWorldInfomation (sender, stageId);
            FocusAtLeft (sender);
            mapReleaseConditionDialog.SetActive(false);
        }

        /// <summary>
        /// Linear scan over the direct children of worldRoot that returns the first view with a
        /// matching WorldId. It expects every child to carry a WorldInfoView.
        /// </summary>
        private WorldInfoView FindWorldInfoFromWorldId (int worldId)
        {
            foreach (Transform worldInfo in worldRoot.transform)
            {
                var wifv = worldInfo.GetComponent<WorldInfoView> ();
                if (wifv.WorldId == worldId) {
                    return wifv;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves stage to area to world through the master arrays. It returns null for a
        /// non-positive id or any lookup that fails.
        /// </summary>
        private WorldInfoView FindWorldInfoFromStageId (int stageId)
        {
            if (stageId <= 0) {
                return null;
            } 

            var stageMaster = System.Array.Find(Global.MasterService.stages, a => a.id == stageId);
            if (stageMaster == null) {
                return null;
            }

            var areaMaster = System.Array.Find(Global.MasterService.areas, a => a.id == stageMaster.area_id);
            if (areaMaster == null) { 
                return null;
            }
            return FindWorldInfoFromWorldId (areaMaster.world_id);
        }

        /// <summary>
        /// Picks the last entry of worlds that is not an event, adventure, week or labyrinth world.
        /// In the quest lobby the world must also contain a stage whose master row has can_closed
        /// set.
        /// </summary>
        private WorldInfoView LatestWorldInfo ()
        {
            bool isQuestLobby = (questProvider is QuestLobbyPanelController);
            var world = System.Array.FindLast(worlds, a => ! a.IsEventWorld &&
                                                           ! a.IsAdventureMap && 
                                                           ! a.IsWeekWorld && 
                                                           ! a.IsLabyrinthWorld &&
                                                           (! isQuestLobby || HasCanCloseWorld(a)));

            // Only logs when nothing matches.
            if (world == null) {
                DebugWrap.LogError ("World NotFound Error!!!");
            }

            return FindWorldInfoFromWorldId(world.world_id);
        }

        /// <summary>
        /// True when any stage in any area of any area group has can_closed set in the stage
        /// master.
        /// </summary>
        private bool HasCanCloseWorld (World world)
        {
            return Array.Find(world.area_groups, a => HasCanCloseArea(a.areas)) != null;     
        }

        private bool HasCanCloseArea (Area[] areas)
        {
            return Array.Find(areas, area => HasCanCloseStage(area.stages)) != null;
        }

        private bool HasCanCloseStage (Stage[] stages)
        {
            return Array.Find(stages, stage => MasterCacher<StageCacher, Master.Stage>.Instance().FindFromID(stage.stage_id).can_closed) != null;
        }

        /// <summary>
        /// Without the contents lock the map tab is always open. With it on, world id 3 must exist
        /// and not be closed.
        /// </summary>
        private bool CanOpenMapTab()
        {
            return !Global.UserService.OwnUser.privacyData.contents_lock || CanGoWorld(3);
        }
        /// <summary>
        /// Same rule as CanOpenMapTab, keyed on world id 7.
        /// </summary>
        private bool CanOpenLabyrinthTab()
        {
            return !Global.UserService.OwnUser.privacyData.contents_lock || CanGoWorld(7);
        }
        /// <summary>
        /// False when the world list is not loaded, the id is absent, or the world's status is
        /// closed. Any other status counts as reachable.
        /// </summary>
        private bool CanGoWorld(int id)
        {
            if (Global.QuestService.worlds == null)
            {
                return false;
            }
            var target = Array.Find(Global.QuestService.worlds, w => w.world_id == id);
            if (target == null || target.status == World.WorldStatusType.closed)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The highlight runs as its own coroutine after the next fixed update, so it may land
        /// after the dialog call below.
        /// </summary>
        private void ShowWorldInfomation(WorldInfoView sender, int stageId = 0)
        {
            CoroutineWrapper.BeginCoroutine (HighLight (sender));

            var req = ControllerRequest.Create(new object[] {
                    "world", sender.World,
                    "questProvider", questProvider,
                    "stageId", stageId,
                    "isSetStage", isSetStage
            });
            // An already open stage select is reloaded in place and re-shown instead of being
            // stacked. Otherwise a new one is loaded asynchronously.
            var stageController = Global.SceneManager.CurrentDialog as StageSelectController;
            if(stageController != null)
            {
                stageController.Reload(req);
                stageController.controllerAnimation.Show(() => {});
            }else{
                CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.StageSelectDialog, req, false));
            }
            EventTickerDepth ();
        }

        /// <summary>
        /// Walks the regular worlds in order and takes the first uncleared stage inside an
        /// uncleared area of a group with the given grade. It writes the world view and stage id
        /// through the refs and returns true. On false both refs are left unchanged.
        /// </summary>
        private bool GetSmokeStage(Master.StageGradeType type, ref WorldInfoView resultworld, ref int stageId)
        {
            foreach (var work in worlds)
            {
                if (work.IsEventWorld || work.IsWeekWorld || work.IsAdventureMap || work.IsLabyrinthWorld)
                {
                    continue;
                }
                foreach (var querst in work.area_groups.Where(group => group.grade == type)
                                                        .SelectMany(group => group.areas.Where(areas => !areas.is_cleared)
                                                        .SelectMany(areas => areas.stages.Where(stg => !stg.is_cleared), (areas, stg) => stg), (group, stg) => stg))
                {
                    resultworld = FindWorldInfoFromWorldId(work.world_id);
                    stageId = querst.stage_id;
                    return true;
                }
            }
            return false;
        }

        private void ShowStageSelectDialog(WorldInfoView worldInfoView, int stageId = 0)
        {
            if (worldInfoView == null) {
                // Falls back first to the world of the requested stage, then to the latest world.
                // If the stage's world has no view the result stays null and nothing opens.
                worldInfoView = stageId > 0 ? FindWorldInfoFromStageId (stageId) : LatestWorldInfo ();
            }

            // When the IsSmokeTest pref is set, the target is replaced by the first uncleared
            // stage. Normal grade is searched first, then hard, then expert, and each later grade
            // is searched only if the earlier one found nothing.
            if ((SyPlayerPrefs.GetBool("IsSmokeTest", false)))
            {
                if (!GetSmokeStage(Master.StageGradeType.normal, ref worldInfoView, ref stageId) &&
                    !GetSmokeStage(Master.StageGradeType.hard, ref worldInfoView, ref stageId))                        
                {
                    GetSmokeStage(Master.StageGradeType.expert, ref worldInfoView, ref stageId);
                }
            }

            ShowWorldInfoDiagAndFocus (worldInfoView, stageId);
            EventTickerDepth ();

            // Lowered again by Update once the stage select dialog has finished loading or is
            // gone.
            Global.SceneManager.DoubleWindowRequest = true;

        }

        //############ UNLOCK ANIMATION ################

        private IEnumerator UnlockGrade(int worldId)
        {
            // Calls the drag-start delegate to hide both panels and the release condition popup
            // for the length of the animation.
            scrollView.onDragStarted();
            SySingleton<TickerManager>.Instance.HideTicker();

            yield return StartCoroutine (UnlockGradeAnim(worldId));

            WorldInfoView unlockedWorld = FindWorldInfoFromWorldId(worldId);
            if (unlockedWorld == null) {
                yield break;
            }

            // Opens stage select on the last stage of the last area of the world's last area
            // group. The matching drag-finish call below restores the panels.
            int unlockedStageId = unlockedWorld.World.area_groups.Last().areas.Last().stages.Last().stage_id;
            ShowStageSelectDialog(unlockedWorld, unlockedStageId);
            scrollView.onDragFinished();
            CoroutineWrapper.BeginCoroutine(SySingleton<TickerManager>.Instance.ShowTicker(this.GetType()));
        }

        public IEnumerator TutorialUnlockGradeAnim(string worldId)
        {
            // int.Parse throws on a non-numeric world id.
            yield return CoroutineWrapper.BeginCoroutine(UnlockGradeAnim(int.Parse(worldId)));
        }

        private IEnumerator UnlockGradeAnim(int worldId)
        {
            // For world 1 the grades are saved before the animation as well as after it.
            if (worldId == 1) {
                WorldGrade.SaveToPlayerPref (worlds);
            }

            WorldInfoView worldInfo = FindWorldInfoFromWorldId(worldId);
            if (worldInfo == null) {
                yield break;
            }
            var diag = Global.SceneManager.CurrentDialog as StageSelectController;
            // Any open stage select is closed so the animation is not covered.
            if (diag != null) {diag.Close();}
            
            // Disabling before FocusAtCenter matters because FocusAt restores the enabled state it
            // saw when it was called, so the map stays locked after the tween. The disabled view
            // also makes OnClick and the button handlers ignore input.
            scrollView.enabled = false;
            FocusAtCenter(worldInfo);
            yield return new WaitForSeconds(0.5f);
            
            scrollView.enabled = false;
            worldInfo.UnlockGradeAnim();
            yield return new WaitForSeconds(1.0f);

            // The grade label key is built from the number of area groups. For example, 3 groups
            // gives "WorldMap_Grade_3".
            int unlockedGrade = worldInfo.World.area_groups.Length;
            string gradeText = Localization.Get("WorldMap_Grade_" + unlockedGrade);
            string msg = string.Format(Localization.Get("WorldMap_GradeUnLock"), gradeText);

            isDialogWait = true;
            yield return CoroutineWrapper.BeginCoroutine(
                SySingleton<ConfirmDialogManager>.Instance.ShowDialog(msg, "OK",  DialogWait), this);
            // Polls each frame until the OK callback DialogWait clears the flag.
            while(isDialogWait) { yield return 0; }

            // Saving the current grades is what stops FindGradeUnlockWorldId from reporting this
            // world again.
            WorldGrade.SaveToPlayerPref (worlds);
            scrollView.enabled = true;
        }

        //############ UNLOCK ANIMATION ################

        private IEnumerator UnlockWorld(int worldId)
        {
            scrollView.onDragStarted();

            SySingleton<TickerManager>.Instance.HideTicker();

            //初期状態のセット
            FindWorldInfoFromWorldId (worldId).Lock();

            // The previous world's grade animation plays first when allowed. For example,
            // unlocking world 4 first plays the grade animation of world 3.
            if (CanPlayUnlockGradeAnim(worldId-1)) {
                yield return CoroutineWrapper.BeginCoroutine(UnlockGradeAnim(worldId -1), this);
            }

            // After the world animation, stage select opens on the new world with no particular
            // stage.
            if (CanPlayUnlockWorldAnim(worldId)) {
                yield return StartCoroutine(UnlockWorldAnim(worldId));
                WorldInfoView unlockedWorld = FindWorldInfoFromWorldId(worldId);
                ShowWorldInfomation(unlockedWorld);
            }
            
            scrollView.onDragFinished();
            CoroutineWrapper.BeginCoroutine(SySingleton<TickerManager>.Instance.ShowTicker(this.GetType()));
        }

        /// <summary>
        /// Outside the tutorial it always plays. Inside the tutorial it plays for every world
        /// except world 2.
        /// </summary>
        private bool CanPlayUnlockWorldAnim(int worldId)
        {
            if (!HttpProgress.IsTutorial()) {
                return true;
            }
            return !(worldId == 2);
        }

        /// <summary>
        /// Outside the tutorial, or for any world but 1, it always plays. For world 1 in the
        /// tutorial it plays only if the view exists and the world does not have exactly 2 area
        /// groups.
        /// </summary>
        private bool CanPlayUnlockGradeAnim(int worldId)
        {
            if (!HttpProgress.IsTutorial()) {
                return true;
            }

            if (worldId != 1) {
                return true;
            }

            WorldInfoView unlockedWorld = FindWorldInfoFromWorldId(worldId);           
            if (unlockedWorld == null) {
                return false;
            }

            int unlockGradeCount = unlockedWorld.World.area_groups.Length;
            return !(unlockGradeCount == 2);
        }

        private IEnumerator UnlockWorldAnim(int worldId)
        {
            // Disabled before FocusAtCenter for the same reason as in UnlockGradeAnim: the tween
            // restores the state it captured.
            scrollView.enabled = false;
            WorldInfoView worldInfo = FindWorldInfoFromWorldId(worldId);

            FocusAtCenter(worldInfo);
            yield return new WaitForSeconds(0.5f);

            scrollView.enabled = false;
            // Recorded before the animation runs, so PlayUnlockAnimations will not start this
            // unlock again.
            PreviewLabs.PlayerPrefs.SetInt("LastUnlockedWorld", worldInfo.WorldId);
            yield return CoroutineWrapper.BeginCoroutine(worldInfo.UnlockWorldAnim(), this);

            isDialogWait = true;
            var msg = string.Format (Localization.Get("WorldMap_StageUnLock"), worldInfo.WorldId, worldInfo.WorldName);
            // Under the contents lock, worlds that release locked content chain a second confirm
            // dialog. ShowReleaseDialog becomes the first dialog's callback, and only the second
            // dialog's DialogWait clears the flag, so the loop below waits through both.
            if (Global.UserService.OwnUser.privacyData.contents_lock && Master.World.IsReleaseContentsLockWorld(worldInfo.WorldId))
            {
                releaseMsg = Localization.Get(Master.World.ReleaseMsg(worldInfo.WorldId));
                yield return CoroutineWrapper.BeginCoroutine(
                    SySingleton<ConfirmDialogManager>.Instance.ShowDialog(msg, "OK", ShowReleaseDialog), this);
            }else{
                yield return CoroutineWrapper.BeginCoroutine(
                    SySingleton<ConfirmDialogManager>.Instance.ShowDialog(msg, "OK",  DialogWait), this);
            }
            while(isDialogWait) { yield return 0; }

            FocusAtLeft (worldInfo);
            // Matches the 0.3 second tween started by FocusAtLeft.
            yield return new WaitForSeconds(0.3f);
			// The new world may satisfy CanGoWorld(3), so the map button's lock overlay is
			// refreshed.
			buttonMap.transform.Find("Lock").gameObject.SetActive(!CanOpenMapTab());
            scrollView.enabled = true;
        }

        public IEnumerator TutorialUnlockWorldAnim(string worldId)
        {
            yield return CoroutineWrapper.BeginCoroutine(UnlockWorldAnim(int.Parse(worldId)));
        }

        /// <summary>
        /// Confirm dialog callback that releases any coroutine polling isDialogWait.
        /// </summary>
        private IEnumerator DialogWait()
        {
            isDialogWait = false;
            yield break;
        }
        /// <summary>
        /// Shows releaseMsg as a second confirm dialog. Its OK callback is DialogWait, so waiting
        /// ends only here.
        /// </summary>
        public IEnumerator ShowReleaseDialog()
        {
            yield return CoroutineWrapper.BeginCoroutine(
                    SySingleton<ConfirmDialogManager>.Instance.ShowDialog(releaseMsg, "OK",  DialogWait), this);
        }

        //############ EVENTS FUNCTION ################
        public void OnClick(WorldInfoView sender)
        {
            // Taps are ignored while loading is not in progress, while a dialog is loading, or
            // while stage select already shows this world. They are also ignored while the map is
            // disabled by an animation or a focus tween.
            if (!InLoadingProgress) { return; }
            if (Global.SceneManager.dialogLoading) { return; }
            var stageController = Global.SceneManager.CurrentDialog as StageSelectController;
            if(stageController != null && stageController.GetCurrentWorld().world_id == sender.WorldId)
            {
                return;
            }
            if (!scrollView.enabled) { return; }

            // A locked world shows its release condition popup. A labyrinth world loads the
            // labyrinth panel, or does nothing when the tab is closed. Any other world opens stage
            // select.
            if (sender.IsLocked){
                ReleaseConditionDialog(sender);
            }else if(sender.World.IsLabyrinthWorld)
            {
                if(CanOpenLabyrinthTab())
                {
                    var req = ControllerRequest.Create(new object[] {
                        "fromWorldMap", true
                    });
                    CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(SceneManager.Panel.LabyrinthTopPanel, req));
                }
            }else {
                ShowWorldInfoDiagAndFocus (sender);
                // Remembered so a later OnLoad can reopen this world without a rebuild.
                beforeWorldInfoView = sender;
                isSetWorld = true;
            }
        }

        /// <summary>
        /// Closes the stage select dialog only if one is found.
        /// </summary>
        private void CloseStageSelectDialog()
        {
            var stageSelectCtrl = Global.SceneManager.FindDialog (SceneManager.Prefabs.StageSelectDialog);
            if (stageSelectCtrl != null) {stageSelectCtrl.Close();}
        }
        
        public void OnClickCloseButton()
        {
            // 出撃時のアニメーション中は処理処理させない
            var stageSelectCtrl = Global.SceneManager.FindDialog (SceneManager.Prefabs.StageSelectDialog);
            var stageSelectController = stageSelectCtrl as StageSelectController;
            // Closing is refused while stage select is starting a quest.
            if(stageSelectController != null && stageSelectController.IsStartQuest) { return; }
            if (!InLoadingProgress) { return; }
            if (Global.SceneManager.dialogLoading) { return; }
            if (!scrollView.enabled) { return; }

            CloseStageSelectDialog ();
            Close(true);

            // The ticker resumes for the parent's first panel: the quest top panel's ticker for
            // QuestTopPanel, and the quest lobby's ticker for any other panel.
            var parent = GetParentController () as SceneController;
            if (parent != null) {
                switch(parent.firstViewPanel)
                {
                case App.Util.SceneManager.Panel.QuestTopPanel:
                    CoroutineWrapper.BeginCoroutine(SySingleton<TickerManager>.Instance.ShowTicker(typeof (QuestTopPanelController)));
                    break;
                default:
                    CoroutineWrapper.BeginCoroutine(SySingleton<TickerManager>.Instance.ShowTicker(typeof (QuestLobbyPanelController)));
                    break;
                }
            }

            // Lets the next OnLoad restore the last opened world.
            isSetStage = true;
            Global.SceneManager.CloseDialog (this);
        }

        public void ShowMissionDialog ()
        {
            // Same guards as OnClick. Stage select is closed so the mission dialog replaces it.
            if (!InLoadingProgress) { return; }
            if (Global.SceneManager.dialogLoading) { return; }
            if (!scrollView.enabled) { return; }

            Global.SceneManager.CloseDialog (SceneManager.Prefabs.StageSelectDialog);
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.MissionLetterDialog));
            EventTickerDepth();
        }

        public void OnClickGuildEventButton()
        {
            if (!InLoadingProgress) { return; }
            if (Global.SceneManager.dialogLoading) { return; }
            if (!scrollView.enabled) { return; }

            // Guild members go to the guild event panel. Everyone else goes to the event panel for
            // the current feature id.
            if (Global.UserService.OwnGuild.IsJoined)
            {
                CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(SceneManager.Panel.GuildEventTopPanel, null));
            }else{
                var featureId = Global.FeatureService.CurrentFeatureId;
                var req = ControllerRequest.Create(new object[] {
                    "featureId", featureId
                });
                CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(SceneManager.Panel.EventPanel, req));
            }
        }

        public void ShowAdventureMapDialog ()
        {
            // These guards also apply when ReloadWorldMap calls this during OnLoad.
            if (!InLoadingProgress) { return; }
            if (Global.SceneManager.dialogLoading) { return; }
            if (!scrollView.enabled) { return; }

            // When the map tab is closed, a message formatted with the value 2 is shown instead.
            if (CanOpenMapTab())
            {
                Global.SceneManager.CloseDialog (SceneManager.Prefabs.StageSelectDialog);
                CoroutineWrapper.BeginCoroutine(
                    Global.SceneManager.ShowDialog(SceneManager.Prefabs.AdventureMapDialog));
                EventTickerDepth();
            }else{
                var msg = string.Format (Localization.Get("Release_Map_Message"), 2);
                CoroutineWrapper.BeginCoroutine (
                    SySingleton<ConfirmDialogManager>.Instance.ShowDialog (msg, "OK"));
            }
        }

        public void PartyFormed ()
        {
            if (!InLoadingProgress) { return; }
            // A visible indicator also blocks the action, on top of the usual loading guards.
            if (Indicator.GetCurrentIndicator () != null) { return; }
            if (Global.SceneManager.dialogLoading) { return; }

            // Users who may not open the invite tab get a message formatted with the value 8, and
            // nothing else happens.
            if (! Global.UserService.OwnUser.CanOpenInviteTab()) {
                string message = string.Format (
                    Localization.Get("LessLevelToMultiPlayButtonMessage"), 8);
                CoroutineWrapper.BeginCoroutine (
                    SySingleton<ConfirmDialogManager>.Instance.ShowDialog (
                        message, "OK"));
                return;
            }

            // クエストロビーで開かれた場合、questProviderの参照を保持しない(リロード対策)
            // クエストロビーは終了時にボタンタイプを直接指定する
            if (questProvider == null) {
                var _questProvider = Global.SceneManager.GetCurrentPanel () as IQuestProvider;
                if (_questProvider != null) {
                    questProvider = _questProvider;
                }
            }
                
            // OnGoToLobby runs on whatever provider is held after the fallback lookup above.
            questProvider.OnGoToLobby ();
        }

        //############ OTHER FUNCTION ################

        private IEnumerator HighLight(WorldInfoView sender)
        {
            // Waits for the next fixed update before applying the highlight.
            yield return new WaitForFixedUpdate ();
            __HighLight (sender);
        }
        
        /// <summary>
        /// Passing null unhighlights every world but leaves mapCursor where it was.
        /// </summary>
        private void UnHighLightAll()
        {
            __HighLight(null);
        }

        /// <summary>
        /// The highlighted sprite is raised by highLightDepth and the others are lowered by it. The
        /// comparisons keep repeated calls from stacking. Example: depth 5 with highLightDepth 100
        /// becomes 105, and unhighlighting turns 105 back into 5. A depth already above 100 is not
        /// raised again.
        /// </summary>
        private void __HighLight(WorldInfoView sender)
        {
            if (worldRoot == null) {
                DebugWrap.LogError ("worldRoot is null");
                return;
            }
            foreach (Transform worldInfoObject in worldRoot.transform)
            {
                var worldInfo = worldInfoObject.GetComponent<WorldInfoView>();
                if (worldInfo == null) {
                    DebugWrap.LogError ("worldInfo is null: " + worldInfoObject);
                    continue;
                }
                UISprite sprite = worldInfo.WorldImage;
                // Only the selected view shows mapCursor, moved to that view's world position.
                if(worldInfo == sender)
                {
                    if (sprite.depth < worldInfo.highLightDepth) {
                        sprite.depth += worldInfo.highLightDepth;
                    }
                    worldInfo.HighLight(true);
                    mapCursor.SetActive(true);
                    mapCursor.transform.position = worldInfo.transform.position;
                }else{
                    if (sprite.depth > worldInfo.highLightDepth)
                    {
                        sprite.depth -= worldInfo.highLightDepth;
                    }
                    worldInfo.HighLight(false);
                }
            }
        }

        /// <summary>
        /// Uses an offset of 0.
        /// </summary>
        private void FocusAtCenter(WorldInfoView sender, System.Action onComplete = null)
        {
            FocusAt(sender, 0, onComplete);
        }

        /// <summary>
        /// Uses an offset of 385 units.
        /// </summary>
        private void FocusAtLeft (WorldInfoView sender, System.Action onComplete = null)
        {
            FocusAt(sender, 385, onComplete);
        }

        //面倒なので下を消しながら合わせてるので、yは放置
        private void FocusAt (WorldInfoView sender, float xOffset, System.Action onComplete)
        {
            // The lock image is shifted by xOffset only long enough to measure the world-space x
            // distance from the scroll view to that shifted point. The image is then moved back,
            // so it ends where it started.
            sender.LockImage.transform.localPosition += new Vector3(xOffset, 0, 0);
            float xDiff = scrollView.transform.position.x - sender.LockImage.transform.position.x;
            sender.LockImage.transform.localPosition -= new Vector3(xOffset, 0, 0);

            // The measured distance is converted into the scroll view's local space and used
            // directly as the tween's target local position.
            Vector3 position = scrollView.transform.InverseTransformVector(xDiff, 0, 0);
            // Clamped to at most 0 and at least -(bounds.min.x + bounds.max.x). For example,
            // bounds min.x 0 and max.x 2000 keep x within -2000 to 0. z keeps its current value.
            position.x = Mathf.Min (position.x, 0);
            position.x = Mathf.Max (position.x, -scrollView.bounds.min.x - scrollView.bounds.max.x);
            position.z = scrollView.transform.localPosition.z;

            // The scroll view is disabled during the tween and set back to the state captured
            // here. If it was already off, it stays off.
            bool scrollEnabled = scrollView.enabled;
            scrollView.enabled = false;
            HOTween.To(scrollView.transform, 0.3f,
                       new TweenParms()
                        .Prop("localPosition", position)
                        .Delay(0)
                        .Ease(EaseType.EaseOutSine)
                        .OnComplete((TweenEvent _) => {
                            scrollView.enabled = scrollEnabled;
                            // When the tween ends, clipOffset is set to the negative of the new
                            // local x, so the NGUI clip region stays in place while the content
                            // moves.
                            scrollView.panel.clipOffset = new Vector2(-scrollView.transform.localPosition.x, 0);
                            if (onComplete != null) {onComplete();}
                        })); 
        }
        
        private void ReleaseConditionDialog (WorldInfoView sender)
        {
            GameObject dialog = mapReleaseConditionDialog;
            // The popup is placed on the lock image, then nudged 100 units away vertically. A
            // local y above 150 moves it down: 200 becomes 100. Anything else moves it up: 50
            // becomes 150.
            dialog.transform.position = sender.LockImage.transform.position;
            if (dialog.transform.localPosition.y > 150) {
                dialog.transform.localPosition += new Vector3 (0, -100, 0);
            }else{
                dialog.transform.localPosition += new Vector3 (0, 100, 0);
            }
            dialog.gameObject.SetActive (true);

            Master.World masterWorld = MasterCacher<WorldCacher, Master.World>.Instance().FindFromID(sender.WorldId);
            string unlockCondition = string.Empty;
            // Under the contents lock the master's UnlockCondition() text is used, and otherwise
            // its unlockCondition field. Either way, a world missing from the master shows
            // "WorldMap_IsNotReady".
            if (Global.UserService.OwnUser.privacyData.contents_lock) {
                unlockCondition = masterWorld != null? masterWorld.UnlockCondition(): Localization.Get("WorldMap_IsNotReady");
            } else {
                unlockCondition = masterWorld != null? masterWorld.unlockCondition: Localization.Get("WorldMap_IsNotReady");
            }
            Transform description = mapReleaseConditionDialog.transform.Find ("Description");
            description.GetComponent<UILabel> ().text = unlockCondition;

            // Opening the popup also closes any stage select dialog.
            CloseStageSelectDialog ();
        }

        /// <summary>
        /// Runs until the feature list is null. Each pass adds the AP message if it is visible,
        /// then each ticker whose time value is still later than DateTime.Now, waiting 5 seconds
        /// after each one.
        /// </summary>
        private IEnumerator EventTicker()
        {
            eventTicker.SetActive (false);

            while (true)
            {
                if(apMessage.isActiveAndEnabled)
                {
                    markyController.AddMarky (apMessage.text);
                    yield return new WaitForSeconds (5);
                }

                // A null feature list ends the coroutine for good. It is not restarted here.
                if (Global.FeatureService.featureList == null)
                {
                    yield break;
                }

                foreach (var feature in Global.FeatureService.featureList)
                {
                    if (feature.tickers == null) {
                        continue;
                    }
                    foreach(var pair in feature.tickers)
                    {
                        // Entries whose time value has already passed are skipped.
                        if (DateTime.Now >= pair.Value) {
                            continue;
                        }

                        markyController.AddMarky(pair.Key);
                        yield return new WaitForSeconds (5);
                    }
                }

                // Yields one frame per pass, so the loop does not spin when there is nothing to
                // show.
                yield return 0;
            }
        }

        private void EventTickerDepth()
        {
            // Places the event ticker panel one depth above the first UIPanel found under the
            // current dialog. This needs CurrentDialog to be set.
            eventTicker.GetComponent<UIPanel>().depth = Global.SceneManager.CurrentDialog.GetComponentInChildren<UIPanel>().depth + 1;
        }
    }
}
