/*
 * Drives the battle command editing dialog, where the user drags skills and usable items between a
 * scrollable candidate list and a row of command slot containers. OnLoad clears the slots, locks
 * those beyond the user's slot_num, builds the category combo box and refreshes the user.
 * InitSkills then puts the current command skills into the slots, and SetCanSetSkill fills the
 * shared skills list with the remaining candidates. The drag callbacks keep skills matching what
 * the list holds, and OnChangeComboBox redraws the list from skills filtered by category.
 * CloseDialog saves the slot contents through SaveSkillCommand only when they differ from
 * commandSkillIds.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;
using BattleServer.Shared.Logic;
using BattleServer.Shared.UnityWrap;

using App.Model;
using App.Service;
using App.Util;
using App.View;
using App.View.Common;
using App.View.BattleCommand;
using App.Controller.Quest;
using App.NGUI;
using Sy.Util;
using Skill = App.Model.Master.Skill;

namespace App.Controller.BattleCommand
{
    public class BattleCommandController : DialogController
    {
        [SerializeField]
        private BattleCommandConfirmController battleCommandConfirmDialog;
        [SerializeField]
        private ComboBox cmbCommandSort;
        [SerializeField]
        private ScrollView list;
        [SerializeField]
        private UIGrid mGrid;
        [SerializeField]
        private GameObject[] containers;
        [SerializeField]
        private TextView[] slotDiffs;
        [SerializeField]
        private TextView noCommandList;
        [SerializeField]
        private SmoothRotator smoothRotator;
        [SerializeField]
        protected NGUIUIScrollView nguiScrollView;

        // order by id
        private List<Skill> allSkills;
        /// <summary>
        /// Skills from allSkills that the server lists as active, sorted with Skill.CompareSkill;
        /// SetCanSetSkill draws the job-restricted candidates from these.
        /// </summary>
        private List<Skill> activeSkills;
        // editing object
        private List<Skill> commandSkills;
        /// <summary>
        /// Skill id per slot as loaded, kept at the same index as commandSkills; SaveSkillCommand
        /// compares the slots against it to decide whether to send anything.
        /// </summary>
        private List<int> commandSkillIds;
        /// <summary>
        /// Candidate skills that sit in no slot; the list view shows this list, filtered by
        /// category when one is selected.
        /// </summary>
        private List<Skill> skills;
        // drag start container
        private UIDragDropContainer startContainer;

        private Action onChangeCommand;

        /// <summary>
        /// Set by CloseDialog so that ShowDetailed stops opening the detail popup while the save
        /// runs.
        /// </summary>
        private bool isClose;

        /// <summary>
        /// Combo box key meaning no category filter; it is also the localization key for that
        /// entry's label.
        /// </summary>
        private string command_All = "Command_all";

        /// <summary>
        /// Fills the slot difference labels in world cacher order, one for each world whose
        /// slotDiff is 1, and stops once every TextView has text.
        /// </summary>
        private void Awake()
        {
            var index = 0;
            foreach (var world in WorldCacher.Instance())
            {
                if (world.slotDiff == 1 && index < slotDiffs.Length)
                {
                    slotDiffs[index++].text = string.Format(Localization.Get("BattleCommandSlotDiff"), world.id);
                }
            }
        }
        public override IEnumerator OnLoad(ControllerRequest request)
        {
            onChangeCommand = request.Get<Action>("OnChangeCommand");
            isClose = false;
            list.UpdateView(null, false);
            list.onDropSetAnimation = OnDropSetAnimation;
            list.onDragStart = OnDragStart;
            list.onDropSuccess = OnDropSuccess;
            list.onDropFailure = OnDropFailure;
            list.onContainerOver = OnContainerOver;
            list.onContainerOut = OnContainerOut;
            // The grid orders its children by name, descending; SkillIconBack names icons so that
            // this order places them.
            mGrid.onCustomSort = (x, y) => y.name.CompareTo(x.name);

            int slotNum = Global.UserService.OwnUser.privacyData.slot_num;

            noCommandList.text = string.Format(Localization.Get("NotExistMessage"), Localization.Get("CommandLabel"));
            // Removes icons left from an earlier opening, then enables the first slot_num
            // containers and shows the Lock child on the rest. E.g. slot_num 3 with five
            // containers leaves containers 3 and 4 disabled and locked.
            for(int i = 0; i < containers.Length; i++)
            {
                var skillViews = containers[i].GetComponentsInChildren<BattleCommandIconChildView>();
                foreach (var skillView in skillViews)
                {
                    Destroy(skillView.gameObject);
                }

                var container = containers[i].GetComponent<UIDragDropContainer>();
                var lockIcon = container.transform.FindChild("Lock").gameObject;

                if (i < slotNum)
                {
                    container.enabled = true;
                    lockIcon.SetActive(false);
                }
                else
                {
                    container.enabled = false;
                    lockIcon.SetActive(true);
                }
            }

            cmbCommandSort.Clear();
            cmbCommandSort.AddItem(command_All, Localization.Get("Type"), Localization.Get(command_All));
            foreach (Skill.Category categoryType in Enum.GetValues(typeof(Skill.Category)))
            {
                // Rune skills get no filter entry. The other keys are the enum names, which
                // OnDropFailure compares with skill.category.ToString().
                if (categoryType == Skill.Category.rune) continue;

                cmbCommandSort.AddItem(categoryType.ToString(), Localization.Get("Type"),
                                       Localization.Get(string.Format("Command_{0}", categoryType.ToString())));
            }
            cmbCommandSort.changeEvent = OnChangeComboBox;
            cmbCommandSort.openEvent = OnOpenComboBox;
            cmbCommandSort.Init();

            // The user is refreshed before InitSkills, which reads the user's skills, items,
            // equipment and job id.
            yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true), null);
            dispatcher.Set("user", Global.UserService.OwnUser);

            yield return CoroutineWrapper.BeginCoroutine(InitSkills(), null);

            // Selecting All and running OnChangeComboBox redraws the list sorted in command order,
            // one frame later.
            cmbCommandSort.value = command_All;
            CoroutineWrapper.BeginCoroutine(OnChangeComboBox(), this);

            Dispatcher.Notify();

            // In the quest lobby, other players get a message that this user opened the command
            // window.
            if (Global.SceneManager.CurrentPanelIs<QuestLobbyPanelController>())
            {
                var lobbyPanel = Global.SceneManager.GetCurrentPanel() as QuestLobbyPanelController;
                lobbyPanel.PublishInstantMessage(string.Format(Localization.Get("OpenCommandWindowMarkyMessage"), Global.UserService.OwnUser.nickname));
            }

            var panel = nguiScrollView.GetComponent<UIPanel>();
            // Moves the scroll view left by half its panel's view width.
            nguiScrollView.transform.localPosition = new Vector3(-panel.GetViewSize().x * 0.5f,0,0);
        }

        /// <summary>
        /// Shows the slot's Effect highlight while an icon is dragged over it; OnContainerOut hides
        /// it again.
        /// </summary>
        private void OnContainerOver(GameObject obj, UIDragDropContainer container)
        {
            var effect = container.transform.FindChild("Effect").GetComponent<SpriteView>();
            effect.alpha = 1;
            effect.gameObject.SetActive(true);
        }
        
        private void OnContainerOut(GameObject obj, UIDragDropContainer container)
        {
            var effect = container.transform.FindChild("Effect").GetComponent<SpriteView>();
            effect.alpha = 0;
            effect.gameObject.SetActive(false);
        }

        /// <summary>
        /// Tweens a dropped icon to the container origin at unit scale, over 0.05 seconds after a
        /// 0.1 second delay. It then plays the Lighting effect on the slot's Effect sprite.
        /// </summary>
        private void OnDropSetAnimation(GameObject obj, UIDragDropContainer container)
        {
            var effect = container.transform.FindChild("Effect").GetComponent<SpriteView>();
            HOTween.To(obj.transform, 0.05f, new TweenParms()
                .Delay(0.1f)
                .Prop("localScale", Vector3.one, false)
                .Prop("localPosition", Vector3.zero, false)
                .Ease(EaseType.Linear)
                .OnComplete(() => App.View.Common.Animation.Lighting.Play(effect, 0.15f, false, true)));
        }

        /// <summary>
        /// Closes the detail popup, which could otherwise react to the drag, and pauses
        /// smoothRotator until the drop ends. It records the container the icon left, which is null
        /// when the drag starts from the list.
        /// </summary>
        private void OnDragStart(GameObject obj)
        {
            SyAudio.PlaySystemSE("sys_up");

            if (battleCommandConfirmDialog.gameObject.activeSelf)
            {
                battleCommandConfirmDialog.Close(true);
            }

            var selfContainer = obj.GetComponentInParent<UIDragDropContainer>();
            startContainer = selfContainer;
            smoothRotator.enabled = false;
        }
        
        private void NoListMessageShow() {
            if (list.GetViews().Length == 0 && !noCommandList.gameObject.activeSelf) {
                IconSliderMessageManager.NoListMessageShow(noCommandList, true);
            }
        }

        /// <summary>
        /// Called when an icon lands in a slot. items lists the drag items now under that slot: one
        /// when the slot was empty, two when it already held an icon.
        /// </summary>
        private void OnDropSuccess(GameObject obj, UIDragDropContainer container)
        {
            // スマスロログイン演出での暗転時におかしくなるので
            smoothRotator.enabled = true;
            
            SyAudio.PlaySystemSE("sys_shortfit");

            var items = container.GetComponentsInChildren<NGUIUIDragDropItem>();

            var dragedObj = obj.GetComponent<BattleCommandIconChildView>();
            list.Remove(dragedObj.model);
            // Empty slot: the dragged icon is the only item and its skill leaves the candidates. A
            // skill dragged from another slot is not in skills, so Remove leaves the list as it
            // was.
            if (items.Length < 2)
            {
                var old = items[0].GetComponent<BattleCommandIconChildView>();

                skills.Remove(old.skill);

                NoListMessageShow();

                return;
            }
            
            // Occupied slot reached from the list: the old icon returns to the list grid and its
            // skill becomes a candidate again, while the incoming skill leaves the candidates.
            if (startContainer == null)
            {
                var old = items[0].GetComponent<BattleCommandIconChildView>();
                SkillIconBack(old);

                skills.Add(old.skill);

                var dragIn = items[1].GetComponent<BattleCommandIconChildView>();
                skills.Remove(dragIn.skill);

                items[0].BackToParent(mGrid.transform, container, false);
            }
            else
            {
                // Occupied slot reached from another slot: the displaced icon moves into the slot
                // the dragged icon left, so the two swap places.
                items[0].SetToContainer(startContainer);
                startContainer = null;

                NoListMessageShow();
            }
        }

        /// <summary>
        /// Returns an icon to the list. It names the icon for the grid's descending name order and
        /// inserts its skill when the skill is not among the list models. Non-item skills go after
        /// the current models: e.g. with 7 models the name is "List00000000007" and the index is 7.
        /// Item skills get the all-zero name and index 0.
        /// </summary>
        private void SkillIconBack(BattleCommandIconChildView view)
        {
            int index;
            
            // If the skill is already in the list, the method looks for a view of the other kind
            // with a fitting name order. An item looks for a non-item whose name is not greater
            // than its own, and a non-item looks for an item whose name is greater. With no such
            // view it returns without renaming.
            bool isAlready = 0 <= list.GetModels().IndexOf(view.skill);
            if (isAlready)
            {
                if (view.skill.isItem)
                {
                    index = Array.FindIndex(
                        list.GetViews(),
                        a => {
                            var c = a.GetComponent<BattleCommandIconChildView>();
                            if (c.skill.isItem) return false;
                            if (c.gameObject.name.CompareTo(view.gameObject.name) > 0) return false;
                            return true;
                        });
                }
                else
                {
                    index = Array.FindIndex(
                        list.GetViews(),
                        a => {
                            var c = a.GetComponent<BattleCommandIconChildView>();
                            if (!c.skill.isItem) return false;
                            if (c.gameObject.name.CompareTo(view.gameObject.name) <= 0) return false;
                            return true;
                        });
                }

                if (index < 0)
                {
                    return;
                }
            }

            if (view.skill.isItem == false)
            {
                view.gameObject.name = "List" + list.GetModels().Count.ToString("00000000000");
                index = list.GetModels().Count>0?list.GetModels().Count:0;
            }
            else
            {
                view.gameObject.name = "List00000000000";
                index = 0;
            }

            if (!isAlready)
            {
                list.Insert(view.skill, index);
            }
        }

        /// <summary>
        /// Called when an icon is dropped outside every slot. Its skill goes back to the
        /// candidates, with no duplicate, and the icon returns to the list.
        /// </summary>
        private void OnDropFailure(GameObject obj)
        {
            // スマスロログイン演出での暗転時におかしくなるので
            smoothRotator.enabled = true;

            SyAudio.PlaySystemSE("sys_down");

            var old = obj.GetComponent<BattleCommandIconChildView>();
            if (!skills.Contains(old.skill))
            {
                skills.Add(old.skill);
            }

            SkillIconBack(old);

            // combobox使用時はchildのindexによるremoveが出来ないのでここで除去
            if (cmbCommandSort.value != command_All && old.skill.category.ToString() != cmbCommandSort.value)
            {
                UnityEngine.Object.Destroy(obj);
                return;
            } 

            // A visible empty message means the list was empty before this return, so the message
            // is hidden and the list is redrawn through the filter.
            if (noCommandList.gameObject.activeSelf)
            {
                IconSliderMessageManager.NoListMessageHide(noCommandList);
                CoroutineWrapper.BeginCoroutine(OnChangeComboBox(), null);
            }
        }

        /// <summary>
        /// Ignored once closing has begun. An open popup is reused through Init, which closes it
        /// when the same skill is tapped again; otherwise the popup is loaded with the icon in its
        /// request.
        /// </summary>
        public void ShowDetailed(GameObject commandIcon)
        {
            if (isClose)
            {
                return;
            }
            if (battleCommandConfirmDialog.gameObject.activeSelf)
            {
                battleCommandConfirmDialog.Init(commandIcon);
            }
            else
            {
                var request = ControllerRequest.Create("commandIcon", commandIcon);
                Global.SceneManager.LoadDialog(battleCommandConfirmDialog, request, false);
            }
        }

        private IEnumerator OnChangeComboBox()
        {
            // Waits one frame before reading cmbCommandSort.value.
            yield return 0;

            // Filters skills by the selected category name, sorts them in command order and
            // redraws the list. The empty message follows from whether any skill is left.
            var skillList = (cmbCommandSort.value == command_All) ? skills : Skills.Filter(skills, cmbCommandSort.value);
            skillList = Skills.SortBy(skillList, Skills.SortType.Command);
            // Listの位置更新
            list.UpdateView(skillList, false);
            nguiScrollView.ForceUpdateHorizontalScrollBar();

            if (skillList.Count == 0)
            {
                IconSliderMessageManager.NoListMessageShow(noCommandList, false);
            }
            else
            {
                IconSliderMessageManager.NoListMessageHide(noCommandList);
            }
        }

        private IEnumerator OnOpenComboBox()
        {
            // イベントを起こしそうなDialogは閉じる
            if (battleCommandConfirmDialog.gameObject.activeSelf)
            {
                battleCommandConfirmDialog.Close(true);
            }
            yield break;
        }

        public void CloseComboBox()
        {
            cmbCommandSort.Close();
        }

        /// <summary>
        /// Closes the detail popup, saves, then runs onChangeCommand and closes. When a change was
        /// sent, onChangeCommand also runs inside SaveSkillCommand, so it runs twice.
        /// </summary>
        public IEnumerator CloseDialog()
        {
            isClose = true;
            yield return CoroutineWrapper.BeginCoroutine(OnOpenComboBox(), null);
            yield return CoroutineWrapper.BeginCoroutine(SaveSkillCommand(), null);
            if (onChangeCommand != null)
            {
                onChangeCommand();
            }
            Close(true);
        }

        /// <summary>
        /// Reads one skill id per unlocked slot, 0 for an empty slot, and pads commandSkillIds with
        /// 0 for slots it lacks. E.g. [5, 0] loaded with slot_num 3 becomes [5, 0, 0], and a third
        /// slot holding 8 marks a change. Only when something changed does it send the ids as one
        /// array and then refresh the user.
        /// </summary>
        private IEnumerator SaveSkillCommand()
        {
            var commands = new List<int>();
            int slotNum = Global.UserService.OwnUser.privacyData.slot_num;
            bool isChanged = false;
            for (int i = 0; i < slotNum; i++)
            {
                var container = containers[i].GetComponent<UIDragDropContainer>();
                var item = container.GetComponentInChildren<BattleCommandIconChildView>();
                commands.Add(item == null ? 0 : item.skill.id);
                if (commandSkillIds.Count < commands.Count)
                {
                    commandSkillIds.Add(0);
                }
                if (commandSkillIds[i] != commands[i])
                {
                    isChanged = true;
                }
            }

            if (!isChanged)
            {
                yield break;
            }

            var skillIds = new List<int[]> {commands.ToArray()};

            var service = new JobService();
            yield return CoroutineWrapper.BeginCoroutine(service.RequestSetcommand(skillIds), null);

            yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true), null);
            if (onChangeCommand != null)
            {
                onChangeCommand();
            }
        }

        /// <summary>
        /// Loads the skill list, then walks the user's command skills slot by slot so that
        /// commandSkills and commandSkillIds share the slot index. An id missing from the cacher
        /// becomes a new Skill. An item skill gets its owned quantity, or 0 when the user has none.
        /// Only positive ids put an icon in containers[i].
        /// </summary>
        private IEnumerator InitSkills()
        {
            var skillService = new SkillService();
            yield return CoroutineWrapper.BeginCoroutine(skillService.RequestSkillList(true), null);

            allSkills = SkillCacher.Instance().ToList();
            commandSkills = new List<Skill>();
            commandSkillIds = new List<int>();
            for (int i = 0; i < Global.UserService.OwnUser.skills.Length; i++)
            {
                var index = Global.UserService.OwnUser.skills[i];
                Skill skill = allSkills.Find(a => a.id == index.id);
                if (skill == null)
                {
                    skill = new Skill();
                }
                if (index.id != 0 && skill.isItem)
                {
                    var item = ItemCacher.Instance().FindFromSkillID(index.id);
                    var ownedItem = Array.Find(Global.UserService.OwnUser.status.items, a => a.id == item.id);
                    skill.quantity = ownedItem != null ? ownedItem.quantity : 0;
                }
                commandSkills.Add(skill);
                commandSkillIds.Add(skill.id);
                if (skill.id > 0)
                {
                    SetCommandSkill(containers[i].GetComponent<UIDragDropContainer>(), skill);
                }
            }
            // Keeps the cached skills whose id appears in the service's activeSkills.
            activeSkills = allSkills.FindAll(
                skill => Array.Find(skillService.activeSkills, a => a.id == skill.id) != null);
            activeSkills.Sort(Skill.CompareSkill);

            SetCanSetSkill();
        }

        /// <summary>
        /// Puts a list prefab copy in the slot and shows the skill on it. It wires the same drag
        /// callbacks as the list, so slot icons can go back to the list or to another slot. The
        /// drag parent is mGrid, so a released icon returns to the list grid.
        /// </summary>
        private void SetCommandSkill(UIDragDropContainer container, Skill checkSkill)
        {
            var cloneObj = Instantiate(list.listPrefab) as GameObject;
            cloneObj.transform.parent = container.transform;
            cloneObj.transform.localScale = Vector3.one;
            cloneObj.transform.localPosition = Vector3.zero;
            var skillChild = cloneObj.GetComponent<BattleCommandIconChildView>();
            skillChild.UpdateWidget(checkSkill);
            var drag = cloneObj.GetComponent<NGUIUIDragDropItem>();
            if (drag == null)
            {
                drag = cloneObj.AddComponent<NGUIUIDragDropItem>();
            }
            drag.parent = mGrid.transform;
            drag.restriction = UIDragDropItem.Restriction.None;
            drag.onDragStart = OnDragStart;
            drag.onDropSuccess = OnDropSuccess;
            drag.onDropFailure = OnDropFailure;
            drag.setAnimation = OnDropSetAnimation;
            drag.onContainerOver = OnContainerOver;
            drag.onContainerOut = OnContainerOut;

            var dragscrollview = drag.GetComponent<UIDragScrollView>();
            // Links the icon's UIDragScrollView to the list's scroll view when none is set.
            if (dragscrollview != null && dragscrollview.scrollView == null)
            {
                dragscrollview.scrollView = list.GetComponentInParent<UIScrollView>();
            }
        }

        /// <summary>
        /// Rebuilds the candidates in three groups. First come active skills whose
        /// restriction_job_id equals the user's job id. Next come the equipment's anima skills,
        /// then the skills of items with quantity above 0 that CanUseQuest allows. Each group skips
        /// skills that are already in a slot.
        /// </summary>
        private void SetCanSetSkill()
        {
            skills = new List<Skill>();
            foreach (var skill in activeSkills)
            {
                string restrictionJobId = skill.restriction_job_id;
                int jobId = Global.UserService.OwnUser.job_id;
                if (!(restrictionJobId == jobId.ToString() && 
                      commandSkills.Find(a => a.id == skill.id) == null))
                {
                    continue;
                }
                skills.Add(skill);
            }
            skills.AddRange(Global.UserService.OwnUser.equipment.GetAllAnimaSkills().FindAll(a => !commandSkills.Contains(a)));
            // Sorts the user's item array in place by id, so item skills are added in id order.
            Array.Sort(Global.UserService.OwnUser.status.items, (a,b) => a.id - b.id);
            foreach (var item in Global.UserService.OwnUser.status.items)
            {
                var itemMaster = ItemCacher.Instance().FindFromID(item.id);
                if (itemMaster == null) continue;
                if (item.quantity > 0 && itemMaster.CanUseQuest &&
                    commandSkills.Find(a => a.id == itemMaster.skill_id) == null)
                {
                    var skill = SkillCacher.Instance().FindMasterFromID(itemMaster.skill_id);
                    if (skill == null) continue;
                    skill.quantity = item.quantity;
                    skills.Add(skill);
                }
            }
            list.UpdateView(skills, false);
        }

        /// <summary>
        /// Drops the list's first child into the first slot as if the user released it there. It
        /// logs and returns when the list has no children.
        /// </summary>
        public void SetTutorialCommand()
        {
            if (list.transform.childCount == 0)
            {
                DebugWrap.LogError("BattleCommandController::SetTutorialCommand(); error. list.transform.childCount equal 0.");
                return;
            }
            var itemTransform = list.transform.GetChild(0);
            if (itemTransform == null)
                return;

            var container = containers[0].GetComponent<NGUIUIDragDropContainer>();
            itemTransform.GetComponent<NGUIUIDragDropItem>().DragDropRelease(container.gameObject);
        }

        public void SetComboboxValue(string value)
        {
            cmbCommandSort.value = value;
        }
    }
}
