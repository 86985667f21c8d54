/*
 * Runs a stage-selection dialog for one world. A grade combo box picks an area group, and the area
 * list shows that group's areas after filtering them by date or by event membership. Selecting an
 * area fills the stage list, and tapping a stage passes its master record to a quest provider and
 * closes the dialog. OnLoad reads the world and provider from the request and calls Init, which
 * fills the grade box, loads the title and background, and starts coroutines that build the area
 * list and select a first area. beforeGrade and beforeAreaId outlive a single load and let Init
 * reopen the last chosen area.
 */
namespace App.Controller.WorldMap
{
    using App.Controller.Quest;
    using App.Model;
    using App.Model.Master;
    using App.Model.Quest;
    using App.Service;
    using App.Util;
    using App.View;
    using App.View.Common;
    using App.View.WorldMap;
    using BattleServer.Shared.Logic;
    using BattleServer.Shared.Model;
    using BattleServer.Shared.UnityWrap;
    using BattleServer.Shared.Util;
    using Sy;
    using Sy.Util;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public class StageSelectController : DialogController
    {
        [SerializeField]
        private TextView worldTitleText;
        [SerializeField]
        private TextureView worldImg;
        /// <summary>
        /// Written by SelectArea and read by Init through OnLoad; OnLoad does not reset these two
        /// fields, so a later load of the same instance still sees them.
        /// </summary>
        private string beforeGrade;
        private int beforeAreaId;
        /// <summary>
        /// Reset to false in OnLoad and set to true by StartQuest, except when the quest provider
        /// is a QuestLobbyPanelController.
        /// </summary>
        public bool IsStartQuest;
        [SerializeField]
        private ScrollView areaScrollView;
        [SerializeField]
        private UIPanel stageBindListViewPanel;
        [SerializeField]
        private ScrollView stageScrollView;
        private App.Model.Quest.World currentWorld;
        [SerializeField]
        private UIGrid grid;
        [SerializeField]
        private ComboBox gradeComboBox;
        /// <summary>
        /// Seconds accumulated by Update while the IsSmokeTest preference is on; cleared on load
        /// and after each automatic quest start.
        /// </summary>
        private float timeToNext;
        /// <summary>
        /// Stage that Update starts automatically; 0 turns automatic starts off. It is set by
        /// SetupFirstViewArea and SetupFirstViewAreaByAreaId.
        /// </summary>
        private int _lastSmokeStageId;

        /// <summary>
        /// Remembers the chosen grade per world id so that Init restores it next time, then
        /// rebuilds with stageId 0, which selects the default area of the new grade.
        /// </summary>
        private IEnumerator OnChangeComboBox()
        {
            Global.UserService.SelectedGrade[this.currentWorld.world_id] = this.GetCurrentGrade();
            yield return CoroutineWrapper.BeginCoroutine(this.SetupFirstViewArea(0), this);
        }

        public void OnClickAreaButton(StageSelectAreaListItemView item)
        {
            // Taps on the area that is already selected are ignored, so its stage list is not
            // rebuilt.
            if (!item.Selected)
            {
                SyAudio.PlaySystemSE("sys_shortfit");
                CoroutineWrapper.BeginCoroutine(this.SelectArea(item), null);
            }
        }

        public void OnClickBulletinBoard(StageSelectStageListItemView item)
        {
            if (!Global.SceneManager.GetDialogLoadingStatusNoDoubleRequest())
            {
                // The request arguments are alternating key and value entries.
                ControllerRequest arg = ControllerRequest.Create(new object[] { "type", BulletinBoard.Type.stage, "target_id", item.stage.stage_id });
                CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(App.Util.SceneManager.Prefabs.BulletinBoardDialog, arg, true), null);
            }
        }

        public void OnClickNewStage()
        {
            // The first child of the stage scroll view's transform is treated as the stage to
            // open; nothing happens if it has no StageSelectStageListItemView.
            Transform child = this.stageScrollView.transform.GetChild(0);
            if (!(child == null))
            {
                StageSelectStageListItemView component = child.GetComponent<StageSelectStageListItemView>();
                if (!(component == null))
                {
                    this.OnClickStageButton(component);
                }
            }
        }

        public void OnClickStageButton(StageSelectStageListItemView item)
        {
            // While this returns true, the tap does nothing and no dialog or quest is opened.
            if (!Global.SceneManager.GetDialogLoadingStatusNoDoubleRequest())
            {
                App.Model.Master.Stage master = item.Master;
                // Only stages not flagged isNew call SetBeforeStageEnabled on the open world map
                // dialog before the quest starts.
                if (!item.stage.isNew)
                {
                    WorldMapDialogController controller = Global.SceneManager.FindDialog(App.Util.SceneManager.Prefabs.WorldMapDialog) as WorldMapDialogController;
                    controller.SetBeforeStageEnabled();
                }
                this.StartQuest(master);
            }
        }

        public void OnClickStageInfoButton(StageSelectStageListItemView item)
        {
            if (!Global.SceneManager.GetDialogLoadingStatusNoDoubleRequest())
            {
                ControllerRequest arg = ControllerRequest.Create(new object[] { "StageInfoDialog", true, "stageId", item.stage.stage_id });
                CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(App.Util.SceneManager.Prefabs.StageInfoDialog, arg, true), null);
            }
        }

        private void StartQuest(App.Model.Master.Stage stageMaster)
        {
            // When no provider was passed in the request, the current panel is used if it
            // implements IQuestProvider.
            if (this.questProvider == null)
            {
                IQuestProvider provider = Global.SceneManager.GetCurrentPanel() as IQuestProvider;
                if (provider != null)
                {
                    this.questProvider = provider;
                }
            }
            // With a lobby provider, IsStartQuest keeps the false value set in OnLoad.
            if (!(this.questProvider is QuestLobbyPanelController))
            {
                this.IsStartQuest = true;
            }
            this.questProvider.OnSelectStage(stageMaster);
            base.Close(true);
        }

        public override void Awake()
        {
            base.Awake();
        }

        public IQuestProvider questProvider { get; protected set; }

        public App.Model.Quest.World GetCurrentWorld()
        {
            return this.currentWorld;
        }

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            this.IsStartQuest = false;
            base.gameObject.SetActive(true);
            // The first child UIPanel is made fully transparent here, and this method does not
            // restore it.
            base.GetComponentInChildren<UIPanel>().alpha = 0f;
            this.questProvider = request.Get<IQuestProvider>("questProvider");
            this.currentWorld = request.Get<App.Model.Quest.World>("world");
            int stageId = request.Get<int>("stageId");
            bool isSetStage = request.Get<bool>("isSetStage");
            // The remembered fields are passed back in as the grade and area id, so Init can
            // reopen the area chosen in the previous session.
            this.Init(isSetStage, stageId, this.beforeGrade, this.beforeAreaId);
            this.timeToNext = 0f;
            yield return base.OnLoad(request);
        }

        /// <summary>
        /// Finds the first area group whose areas contain the stage and maps that group's grade to
        /// a combo box value: normal "1", hard "2", expert "3". A stage in a hard group gives "2";
        /// a stage found in no group falls back to "1".
        /// </summary>
        private string GetGrade(int stageId)
        {
            Dictionary<StageGradeType, string> dictionary = new Dictionary<StageGradeType, string>
            {
                { StageGradeType.normal, "1" },
                { StageGradeType.hard, "2" },
                { StageGradeType.expert, "3" }
            };
            foreach (App.Model.Quest.AreaGroup areaGroup in this.currentWorld.area_groups.Where<App.Model.Quest.AreaGroup>(delegate (App.Model.Quest.AreaGroup group) {
                return (from areas in @group.areas from stg in areas.stages where stg.stage_id == stageId select areas).Any<App.Model.Quest.Area>();
            }))
            {
                return dictionary[areaGroup.grade];
            }
            return dictionary[StageGradeType.normal];
        }

        public void Init(bool isSetStage, int stageId, string grade, int areaId)
        {
            // The remembered area is used only for event worlds or when isSetStage is true, and
            // only if a grade was stored and the area id is nonzero.
            bool useRememberedArea = (this.currentWorld.IsEventWorld || isSetStage) && ((this.beforeGrade != null) && (this.beforeAreaId != 0));
            this.InitWorld();
            int gradeMin;
            int gradeMax;
            this.InitGradeCandidate(out gradeMin, out gradeMax);
            int selectedGrade = 1;
            // TryGetValue sets selectedGrade to 0 on a miss, which overrides the initial 1. Math.Max
            // then raises it to the lowest offered grade.
            Global.UserService.SelectedGrade.TryGetValue(this.currentWorld.world_id, out selectedGrade);
            selectedGrade = Math.Max(gradeMin, selectedGrade);
            this.gradeComboBox.value = selectedGrade.ToString();
            // With the IsSmokeTest preference on, the stored grade is replaced by the remembered
            // grade or by the grade of the requested stage.
            if (SyPlayerPrefs.GetBool("IsSmokeTest", false))
            {
                this.gradeComboBox.value = useRememberedArea ? grade : this.GetGrade(stageId);
            }
            // The first-view coroutine is started before the change handler is attached and before
            // the combo box is initialized.
            IEnumerator coroutine = useRememberedArea ? this.SetupFirstViewAreaByAreaId(areaId) : this.SetupFirstViewArea(stageId);
            CoroutineWrapper.BeginCoroutine(coroutine, this);
            this.gradeComboBox.changeEvent = new Func<IEnumerator>(this.OnChangeComboBox);
            this.gradeComboBox.Init();
        }

        /// <summary>
        /// Offers grades gradeMin through gradeMax, where gradeMax is the number of area groups. A
        /// lobby provider starts at 2. For example, 3 groups with a lobby provider give items "2"
        /// and "3"; 1 group gives gradeMin 2, which is clamped to 1, so only "1" is offered.
        /// </summary>
        private void InitGradeCandidate(out int gradeMin, out int gradeMax)
        {
            this.gradeComboBox.animationEnabled = false;
            this.gradeComboBox.Clear();
            gradeMax = this.currentWorld.area_groups.Length;
            gradeMin = this.questProvider is QuestLobbyPanelController ? 2 : 1;
            if (gradeMin > gradeMax)
            {
                gradeMin = gradeMax;
            }
            this.gradeComboBox.SetClickable(true);
            // For a lobby provider on a world that is not a week, event or labyrinth world, the
            // box stays clickable even with a single item; in every other case it is clickable
            // only when more than one grade is offered.
            if (!(this.questProvider is QuestLobbyPanelController) || (this.currentWorld.IsWeekWorld || this.currentWorld.IsEventWorld) || this.currentWorld.IsLabyrinthWorld)
            {
                this.gradeComboBox.SetClickable(gradeMax > gradeMin);
            }
            for (int i = gradeMin; i <= gradeMax; i++)
            {
                this.gradeComboBox.AddItem(i.ToString(), Localization.Get("WorldMap_Grade"), Localization.Get("WorldMap_Grade_" + i));
            }
        }

        /// <summary>
        /// Logs and returns if the master worlds or the current world are null. Otherwise it sets
        /// the title from the matching master world's chapter and asynchronously loads
        /// background/&lt;lowercased bgImg&gt; from the WorldMap resources, assigning a copy of the
        /// texture.
        /// </summary>
        private void InitWorld()
        {
            if (Global.MasterService.worlds == null)
            {
                DebugWrap.LogError("worlds is null");
            }
            else if (this.currentWorld == null)
            {
                DebugWrap.LogError("currentWorlds is null");
            }
            else
            {
                App.Model.Master.World world = Array.Find<App.Model.Master.World>(Global.MasterService.worlds, a => (a.id == this.currentWorld.world_id));
                this.worldTitleText.text = world.chapter;
                string fileName = world.bgImg.ToLower();
                CoroutineWrapper.BeginCoroutine(SyResources.Load("WorldMap", false, delegate (SyResources.Handle handle) {
                    Texture2D texture = UnityEngine.Object.Instantiate<Texture2D>(handle.GetObject<Texture2D>(BattleServer.Shared.Util.Util.PathCombine("background", fileName), true));
                    this.worldImg.mainTexture = texture;
                }), null);
            }
        }

        /// <summary>
        /// With the IsSmokeTest preference on and a nonzero stage, starts that stage once more than
        /// autoPlaySpeed.result × 4 seconds have passed; for example, 0.5 gives 2 seconds.
        /// IsSmokeTestLast swaps in the user's last accessed stage.
        /// </summary>
        private void Update()
        {
            if (SyPlayerPrefs.GetBool("IsSmokeTest", false) && (this._lastSmokeStageId != 0))
            {
                this.timeToNext += Time.deltaTime;
                if (this.timeToNext > (SingleMasterCacher<ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.autoPlaySpeed.result * 4f))
                {
                    if (SyPlayerPrefs.GetBool("IsSmokeTestLast", false))
                    {
                        this._lastSmokeStageId = Global.UserService.OwnUser.privacyData.last_access_stage_id;
                    }
                    this.StartQuest(MasterCacher<StageCacher, App.Model.Master.Stage>.Instance().FindFromID(this._lastSmokeStageId));
                    this.timeToNext = 0f;
                }
            }
        }

        /// <summary>
        /// Gets the current grade's areas. Week worlds fetch the weekly data and keep only today's
        /// areas, and event worlds fetch the current event area ids. Areas and their stages are
        /// then sorted, filtered and handed to the area scroll view.
        /// </summary>
        private IEnumerator RefleshAreas()
        {
            App.Model.Quest.Area[] areas = this.GetCurrentGradeAreas();
            yield return 0;
            if (this.currentWorld.IsWeekWorld)
            {
                yield return CoroutineWrapper.BeginCoroutine(Global.QuestService.RequestWeeklyArea(), this);
                areas = App.Model.Master.WeeklyQuest.FindTodaysArea(areas, HttpClient.ServerTimeNow);
            }
            List<int> eventAreaIds = new List<int>();
            if (this.currentWorld.IsEventWorld)
            {
                yield return CoroutineWrapper.BeginCoroutine(Global.QuestService.RequestEventArea(), this);
                foreach (App.Model.Master.Area area2 in Global.QuestService.event_areas)
                {
                    eventAreaIds.Add(area2.id);
                }
            }
            // b - a sorts in descending order: area ids 101 and 103 come out as 103 then 101. The
            // arrays belong to the world model and are sorted in place.
            Array.Sort<App.Model.Quest.Area>(areas, (a, b) => (b.area_id - a.area_id));
            foreach (App.Model.Quest.Area area3 in areas)
            {
                Array.Sort<App.Model.Quest.Stage>(area3.stages, (a, b) => (b.stage_id - a.stage_id));
            }
            yield return 0;
            // An area is kept only if its master record exists. Event-world areas must also be in
            // the fetched event list; all other areas must satisfy start_date < server time <
            // end_date, both bounds exclusive.
            List<App.Model.Quest.Area> shownAreas = new List<App.Model.Quest.Area>(areas).Where<App.Model.Quest.Area>(delegate (App.Model.Quest.Area a) {
                App.Model.Master.Area area = MasterCacher<AreaCacher, App.Model.Master.Area>.Instance().FindFromID(a.area_id);
                if (area == null)
                {
                    return false;
                }
                if (area.world.IsEventWorld)
                {
                    return eventAreaIds.IndexOf(area.id) != -1;
                }
                return (DateTime.Parse(area.start_date) < HttpClient.ServerTimeNow) && (DateTime.Parse(area.end_date) > HttpClient.ServerTimeNow);
            }).ToList<App.Model.Quest.Area>();
            this.areaScrollView.UpdateView(shownAreas, false, 0);
            yield return 0;
        }

        /// <summary>
        /// Hides the stage panel while the list is rebuilt and shows it again one frame after
        /// UpdateView.
        /// </summary>
        private IEnumerator RefleshStages(StageSelectAreaListItemView currentArea)
        {
            this.stageBindListViewPanel.alpha = 0f;
            yield return 0;
            List<App.Model.Quest.Stage> models = new List<App.Model.Quest.Stage>(currentArea.Area.stages);
            this.stageScrollView.UpdateView(models, false, 0);
            yield return 0;
            this.stageBindListViewPanel.alpha = 1f;
        }

        /// <summary>
        /// Marks only the item with the matching area id as selected, records that area and the
        /// current grade for the next load, then rebuilds the stage list.
        /// </summary>
        private IEnumerator SelectArea(StageSelectAreaListItemView selectedArea)
        {
            StageSelectAreaListItemView[] areaLists = this.grid.GetComponentsInChildren<StageSelectAreaListItemView>();
            foreach (StageSelectAreaListItemView areaList in areaLists)
            {
                areaList.Selected = areaList.Area.area_id == selectedArea.Area.area_id;
            }
            this.beforeAreaId = selectedArea.Area.area_id;
            this.beforeGrade = this.GetCurrentGrade().ToString();
            yield return CoroutineWrapper.BeginCoroutine(this.RefleshStages(selectedArea), this);
        }

        private StageSelectAreaListItemView GetAreaItem(int areaId)
        {
            // Only direct children are checked. If none matches, the first
            // StageSelectAreaListItemView anywhere under the scroll view is returned, or null if
            // there is none.
            foreach (Transform target in this.areaScrollView.transform)
            {
                StageSelectAreaListItemView component = target.gameObject.GetComponent<StageSelectAreaListItemView>();
                if ((component != null) && (component.Area.area_id == areaId))
                {
                    return component;
                }
            }
            return this.areaScrollView.transform.GetComponentInChildren<StageSelectAreaListItemView>();
        }

        /// <summary>
        /// The grade is a 1-based index: grade 2 reads area_groups[1].
        /// </summary>
        private App.Model.Quest.Area[] GetCurrentGradeAreas()
        {
            int grade = this.GetCurrentGrade();
            return this.currentWorld.area_groups[grade - 1].areas;
        }

        private int GetCurrentGrade()
        {
            return int.Parse(this.gradeComboBox.value);
        }

        /// <summary>
        /// The default area is the first area flagged is_new, or otherwise the first area after the
        /// descending sort, which is the highest id. The areas are taken from the grade that was
        /// current before any grade switch below.
        /// </summary>
        private IEnumerator SetupFirstViewArea(int stageId = 0)
        {
            App.Model.Quest.Area[] orgarea = this.GetCurrentGradeAreas();
            Array.Sort<App.Model.Quest.Area>(orgarea, (a, b) => (b.area_id - a.area_id));
            foreach (App.Model.Quest.Area area3 in orgarea)
            {
                Array.Sort<App.Model.Quest.Stage>(area3.stages, (a, b) => (b.stage_id - a.stage_id));
            }
            List<App.Model.Quest.Area> areas = new List<App.Model.Quest.Area>(orgarea);
            App.Model.Quest.Area area = areas.Find(a => a.is_new) ?? areas[0];
            int firstViewAreaId = area.area_id;
            App.Model.Master.Stage stageMaster = (stageId == 0) ? null : MasterCacher<StageCacher, App.Model.Master.Stage>.Instance().FindFromID(stageId);
            // For a stage whose mode is neither story nor scenario, the combo box moves to that
            // stage's grade and the stage's own area is shown first; story and scenario stages
            // keep the default area.
            if (((stageMaster != null) && (stageMaster.mode != QuestMode.story)) && (stageMaster.mode != QuestMode.scenario))
            {
                int id = stageMaster.area.id;
                this.gradeComboBox.value = this.GetGrade(stageId);
                firstViewAreaId = id;
            }
            // With no stage given, the automatic-start stage becomes the default area's first
            // stage, which is the highest stage id after sorting.
            if (stageId == 0)
            {
                stageId = area.stages[0].stage_id;
            }
            this._lastSmokeStageId = stageId;
            yield return CoroutineWrapper.BeginCoroutine(this.UpdateFirstViewArea(firstViewAreaId), this);
        }

        /// <summary>
        /// The automatic-start stage becomes the remembered area's first stage if that area is in
        /// the current grade; otherwise it is 0, which turns automatic starts off.
        /// </summary>
        private IEnumerator SetupFirstViewAreaByAreaId(int firstViewAreaId)
        {
            App.Model.Quest.Area[] orgarea = this.GetCurrentGradeAreas();
            if (orgarea == null)
            {
                this._lastSmokeStageId = 0;
            }
            else
            {
                List<App.Model.Quest.Area> areas = new List<App.Model.Quest.Area>(orgarea);
                App.Model.Quest.Area area = areas.SingleOrDefault(e => e.area_id == firstViewAreaId);
                this._lastSmokeStageId = (area != null) ? area.stages[0].stage_id : 0;
            }
            yield return CoroutineWrapper.BeginCoroutine(this.UpdateFirstViewArea(firstViewAreaId), this);
        }

        /// <summary>
        /// Rebuilds the area list, selects the requested area or the fallback item from
        /// GetAreaItem, waits a frame, then scrolls to it.
        /// </summary>
        private IEnumerator UpdateFirstViewArea(int firstViewAreaId)
        {
            yield return CoroutineWrapper.BeginCoroutine(this.RefleshAreas(), this);
            StageSelectAreaListItemView firstViewAreaItem = this.GetAreaItem(firstViewAreaId);
            if (firstViewAreaItem == null)
            {
                yield break;
            }
            yield return CoroutineWrapper.BeginCoroutine(this.SelectArea(firstViewAreaItem), this);
            yield return 0;
            // i counts every direct child, so the focus index is the item's position among all
            // children of the scroll view.
            int i = 0;
            foreach (Transform item in this.areaScrollView.transform)
            {
                if (item.transform == firstViewAreaItem.transform)
                {
                    this.areaScrollView.FocusItemVertical(i);
                }
                i++;
            }
        }
    }
}
