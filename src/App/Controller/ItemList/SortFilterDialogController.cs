/*
 * Drives a sort-and-filter dialog with three panels, for artifacts, runes and items, and the
 * target field picks which one is live. The dialog keeps its state in the scene. The chosen sort
 * button is marked by being disabled. Each filter option is a button whose CheckMark child is
 * active when selected, and the option's value is the name of the button's parent object. Click
 * handlers only flip these marks and the stored sort type. The SortFilter methods later read the
 * marks back, filter a source list from a cache or service, then sort the result in place by the
 * stored sort type.
 */
namespace App.Controller.ItemList
{
    using App.Controller;
    using App.Service;
    using App.Model;
    using App.Model.Artifact;
    using App.View.Common;
    using App.View.Common.Button;
    using BattleServer.Shared.Logic;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public class SortFilterDialogController : DialogController
    {
        public SortFilterDialogController()
        {
        }

        /// <summary>
        /// Shows only the panel named by target and marks its current sort button by disabling it.
        /// Target and the sort-type fields must be set before this runs. The OnClose callback and
        /// the IsEquipmentDialog flag come from the request, so that flag overrides any value set
        /// earlier on the field.
        /// </summary>
        public override IEnumerator OnLoad(ControllerRequest request)
        {
            this.onCloseStart = request.Get<OnCloseStart>("OnClose");
            this.isEquipmentDialog = request.Get<bool>("IsEquipmentDialog");
            base.transform.Find("Panel/Equipment").gameObject.SetActive(false);
            base.transform.Find("Panel/Rune").gameObject.SetActive(false);
            base.transform.Find("Panel/Item").gameObject.SetActive(false);
            // Target is used as a child name under Panel, so it must be exactly Equipment, Rune or
            // Item, or Find returns null here.
            base.transform.Find("Panel/" + this.target).gameObject.SetActive(true);
            string currentSort = string.Empty;
            switch (this.target)
            {
                case "Equipment":
                    currentSort = this.currentEquipmentSortType.ToString();
                    // In package-synthesize mode the Level and Other labels turn dark pink.
                    // OnClickCheckMark ignores clicks on those buttons in that mode, and
                    // FilterArtifact returns before reading them.
                    TextViewSetting.FontColor color = this.isPackageSynthesize ? TextViewSetting.FontColor.DarkPink : TextViewSetting.FontColor.Gray;
                    TextView[] selectedLevelCount = base.transform.Find("Panel/" + this.target + "/Filter/Level").GetComponentsInChildren<TextView>();
                    foreach (TextView item in selectedLevelCount)
                    {
                        item.SetTextColor(color);
                    }
                    TextView[] selectedOtherCount = base.transform.Find("Panel/" + this.target + "/Filter/Other").GetComponentsInChildren<TextView>();
                    foreach (TextView item2 in selectedOtherCount)
                    {
                        item2.SetTextColor(color);
                    }
                    // In the equipment dialog the equipped and unequipped labels are dimmed.
                    // OnClickCheckMark refuses to toggle them and FilterArtifact skips them.
                    if (this.isEquipmentDialog)
                    {
                        this.checkEquipment.SetTextColor(TextViewSetting.FontColor.DarkGray);
                        this.checkNoEquipment.SetTextColor(TextViewSetting.FontColor.DarkGray);
                    }
                    break;
                case "Rune":
                    currentSort = this.currentRuneSortType.ToString();
                    break;
                case "Item":
                    currentSort = this.currentItemSortType.ToString();
                    break;
            }
            // The sort button's object name must equal the enum member name, because ToString is
            // used to find it. A disabled button is how the dialog shows the current choice.
            Transform current = base.transform.Find("Panel/" + this.target + "/Sort/" + currentSort);
            current.GetComponent<ButtonBase>().buttonEnabled = false;
            yield break;
        }

        /// <summary>
        /// Makes the clicked button the current sort. It re-enables the button for the previous
        /// sort type, stores the new type parsed from the clicked object's name, and disables the
        /// clicked button. Enum.Parse throws if the object name is not a member of the enum.
        /// </summary>
        public void OnClickSortButton(GameObject obj)
        {
            Transform current = null;
            switch (this.target)
            {
                case "Equipment":
                    current = base.transform.Find("Panel/" + this.target + "/Sort/" + this.currentEquipmentSortType.ToString());
                    this.currentEquipmentSortType = (EquipmentSortType)((int)Enum.Parse(typeof(EquipmentSortType), obj.name));
                    break;
                case "Rune":
                    current = base.transform.Find("Panel/" + this.target + "/Sort/" + this.currentRuneSortType.ToString());
                    this.currentRuneSortType = (RuneSortType)((int)Enum.Parse(typeof(RuneSortType), obj.name));
                    break;
                case "Item":
                    current = base.transform.Find("Panel/" + this.target + "/Sort/" + this.currentItemSortType.ToString());
                    this.currentItemSortType = (ItemSortType)((int)Enum.Parse(typeof(ItemSortType), obj.name));
                    break;
            }
            current.GetComponent<ButtonBase>().buttonEnabled = true;
            obj.GetComponent<ButtonBase>().buttonEnabled = false;
        }

        /// <summary>
        /// Sets every filter check mark on the current panel to the opposite of the clicked
        /// button's own mark. For example, if the clicked button is checked, all marks are cleared;
        /// otherwise all are set.
        /// </summary>
        public void OnClickAllCheck(GameObject obj)
        {
            Transform checkMark = obj.transform.Find("CheckMark");
            bool isActive = checkMark.gameObject.activeSelf;
            ButtonBase[] checkMarks = base.transform.Find("Panel/" + this.target + "/Filter").GetComponentsInChildren<ButtonBase>();
            foreach (ButtonBase item in checkMarks)
            {
                item.transform.Find("CheckMark").gameObject.SetActive(!isActive);
            }
        }

        /// <summary>
        /// Acts as a radio group. The grandparent of the clicked button is taken as the group, all
        /// check marks inside it are cleared, and only the clicked one is set. This matches the
        /// layout FilterArtifact relies on, where each button sits under a holder object whose name
        /// is the option value.
        /// </summary>
        public void OnClickRadio(GameObject obj)
        {
            Transform parent = obj.transform.parent.parent;
            foreach (ButtonBase item in parent.GetComponentsInChildren<ButtonBase>())
            {
                Transform checkMark = item.transform.Find("CheckMark");
                checkMark.gameObject.SetActive(false);
            }
            obj.transform.Find("CheckMark").gameObject.SetActive(true);
        }

        /// <summary>
        /// Toggles one check mark, unless the button is locked by the dialog mode. In the equipment
        /// dialog the equipment and noequipment options are locked. In package-synthesize mode
        /// every Level and Other button is locked.
        /// </summary>
        public void OnClickCheckMark(GameObject obj)
        {
            if (this.isEquipmentDialog)
            {
                if (obj.transform.parent.name == "equipment" || obj.transform.parent.name == "noequipment")
                {
                    return;
                }
            }
            if (this.isPackageSynthesize)
            {
                // Locked buttons are found by comparing the clicked object against each button
                // under the Level and Other groups.
                ButtonBase[] level = base.transform.Find("Panel/" + this.target + "/Filter/Level").GetComponentsInChildren<ButtonBase>();
                foreach (ButtonBase item in level)
                {
                    if (obj.gameObject == item.gameObject)
                    {
                        return;
                    }
                }
                ButtonBase[] other = base.transform.Find("Panel/" + this.target + "/Filter/Other").GetComponentsInChildren<ButtonBase>();
                foreach (ButtonBase item2 in other)
                {
                    if (obj.gameObject == item2.gameObject)
                    {
                        return;
                    }
                }
            }
            Transform checkMark = obj.transform.Find("CheckMark");
            checkMark.gameObject.SetActive(!checkMark.gameObject.activeSelf);
        }

        /// <summary>
        /// Filters the user's cached artifacts with the current panel's check marks, then sorts the
        /// result by the stored equipment sort type.
        /// </summary>
        public List<Artifact> SortFilterArtifact()
        {
            List<Artifact> artifacts = this.FilterArtifact(UserArtifactCacher.Instance().GetAll());
            this.SortArtifacts(artifacts);
            return artifacts;
        }

        /// <summary>
        /// Sorts in place. Each Reverse variant sorts with the same comparer as its forward variant
        /// and then reverses the whole list. CanEquip and Series have no reverse variant here.
        /// </summary>
        public void SortArtifacts(List<Artifact> artifacts)
        {
            switch(this.currentEquipmentSortType)
            {
                case EquipmentSortType.NewTime:
                    artifacts.Sort(new App.Util.NewTimeComparer());break;
                case EquipmentSortType.NewTimeReverse:
                    artifacts.Sort(new App.Util.NewTimeComparer());
                    artifacts.Reverse();
                    break;
                case EquipmentSortType.CanEquip:

                    artifacts.Sort(new App.Util.CanEquipComparer());

                    break;
                    
                case EquipmentSortType.Rarity:
                    artifacts.Sort(new App.Util.RarityComparer());break;
                case EquipmentSortType.RarityReverse:
                    artifacts.Sort(new App.Util.RarityComparer());
                    artifacts.Reverse();
                    break;
                case EquipmentSortType.Series:
                    artifacts.Sort(new App.Util.SeriesComparer());break;
                case EquipmentSortType.Level:
                    artifacts.Sort(new App.Util.LevelComparer());break;
                case EquipmentSortType.LevelReverse:
                    artifacts.Sort(new App.Util.LevelComparer());
                    artifacts.Reverse();
                    break;
            }
        }

        /// <summary>
        /// Applies the artifact filter groups one after another on a shrinking list. Position and
        /// Type act as radio groups where the first checked button wins. Rarity, Level and Other
        /// act as exclusion lists, where each unchecked option removes its matches. In
        /// package-synthesize mode only Position, Type and Rarity apply.
        /// </summary>
        private List<Artifact> FilterArtifact(List<Artifact> artifacts)
        {
            // Passing true includes buttons on inactive objects, so hidden options still count
            // toward the filter.
            ButtonBase[] positionButtons = base.transform.Find("Panel/" + this.target + "/Filter/Position").GetComponentsInChildren<ButtonBase>(true);
            List<Artifact> filterArtifacts = new List<Artifact>();
            foreach (ButtonBase button in positionButtons)
            {
                if (button.transform.Find("CheckMark").gameObject.activeSelf)
                {
                    string name = button.transform.parent.name;
                    // A checked all copies the whole input. Any other name must parse as a
                    // position. If no position button is checked, the list stays empty and every
                    // later step works on nothing.
                    if (name == "all")
                    {
                        filterArtifacts.AddRange(artifacts.ToArray());
                    }
                    else
                    {
                        global::App.Model.Master.Artifact.Position position = (global::App.Model.Master.Artifact.Position)((int)Enum.Parse(typeof(global::App.Model.Master.Artifact.Position), name));
                        filterArtifacts = artifacts.FindAll((global::App.Model.Artifact.Artifact a) => a.Master.position == position);
                        // The anima option also takes in jobanima artifacts, which are appended
                        // after the plain anima ones.
                        if (position == global::App.Model.Master.Artifact.Position.anima)
                        {
                            filterArtifacts.AddRange(artifacts.FindAll((global::App.Model.Artifact.Artifact a) => a.Master.position == global::App.Model.Master.Artifact.Position.jobanima));
                        }
                    }
                    break;
                }
            }
            ButtonBase[] typeButtons = base.transform.Find("Panel/" + this.target + "/Filter/Type").GetComponentsInChildren<ButtonBase>(true);
            foreach (ButtonBase button in typeButtons)
            {
                if (button.transform.Find("CheckMark").gameObject.activeSelf)
                {
                    string name = button.transform.parent.name;
                    // A checked all leaves the list as it is. The loop stops at the first checked
                    // type, so at most one type is applied.
                    if (name != "all")
                    {
                        global::App.Model.Master.Artifact.Type type = (global::App.Model.Master.Artifact.Type)((int)Enum.Parse(typeof(global::App.Model.Master.Artifact.Type), name));
                        filterArtifacts = filterArtifacts.FindAll((global::App.Model.Artifact.Artifact a) => a.Master.type == type);
                    }
                    break;
                }
            }
            ButtonBase[] rarityButtons = base.transform.Find("Panel/" + this.target + "/Filter/Rarity").GetComponentsInChildren<ButtonBase>(true);
            foreach (ButtonBase button in rarityButtons)
            {
                if (!button.transform.Find("CheckMark").gameObject.activeSelf)
                {
                    string name = button.transform.parent.name;
                    // Rarity buttons are named by number. For example, an unchecked holder named 3
                    // removes every artifact whose master rarity is 3. A name that is not an
                    // integer makes int.Parse throw inside RemoveAll.
                    filterArtifacts.RemoveAll((global::App.Model.Artifact.Artifact a) => a.Master.rarity == int.Parse(name));
                }
            }
            if (this.isPackageSynthesize)
            {
                return filterArtifacts;
            }
            ButtonBase[] levelButtons = base.transform.Find("Panel/" + this.target + "/Filter/Level").GetComponentsInChildren<ButtonBase>(true);
            foreach (ButtonBase button in levelButtons)
            {
                if (!button.transform.Find("CheckMark").gameObject.activeSelf)
                {
                    string name = button.transform.parent.name;
                    // Level bands are split as min for level 1, max for level equal to level_max,
                    // and between for everything else. With a level_max of 50, level 1 is min, 50
                    // is max and 20 is between. An artifact whose level_max is 1 falls under both
                    // min and max.
                    switch(name)
                    {
                        case "max":
                            filterArtifacts.RemoveAll((global::App.Model.Artifact.Artifact a) => a.level == a.Master.level_max);
                            break;
                        case "between":
                            filterArtifacts.RemoveAll((global::App.Model.Artifact.Artifact a) => a.level != a.Master.level_max && a.level != 1);
                            break;
                        case "min":
                            filterArtifacts.RemoveAll((global::App.Model.Artifact.Artifact a) => a.level == 1);
                            break;
                    }
                }
            }
            ButtonBase[] otherButtons = base.transform.Find("Panel/" + this.target + "/Filter/Other").GetComponentsInChildren<ButtonBase>(true);
            foreach (ButtonBase button in otherButtons)
            {
                if (!button.transform.Find("CheckMark").gameObject.activeSelf)
                {
                    string name = button.transform.parent.name;
                    // The equipped set is the current job's equipment plus dress artifacts.
                    // Equipped artifacts are matched by artifactId, not by object reference.
                    List<Artifact> equipments = new List<Artifact>();
                    equipments.AddRange(Global.UserService.OwnUser.CurrentJob.equipment.artifacts.Values);
                    equipments.AddRange(Global.UserService.OwnUser.CurrentJob.dress.artifacts.Values);
                    int jobId = Global.UserService.OwnUser.job_id;
                    int gender = Global.UserService.OwnUser.avatar.gender;
                    switch (name)
                    {
                        case "equipment":
                            if (this.isEquipmentDialog)
                            {
                                // In the equipment dialog the equipped and unequipped options
                                // never filter, whatever their mark shows.
                                continue;
                            }
                            filterArtifacts.RemoveAll((global::App.Model.Artifact.Artifact _) => equipments.Exists((Artifact equip)=> _.artifactId == equip.artifactId));
                            break;
                        case "noequipment":
                            if (this.isEquipmentDialog)
                            {
                                continue;
                            }
                            filterArtifacts.RemoveAll((global::App.Model.Artifact.Artifact _) => !equipments.Exists((Artifact equip) => _.artifactId == equip.artifactId));
                            break;
                        case "canevolve":
                            // Each can/cant pair splits artifacts into complementary halves.
                            // Unchecking both options of a pair empties the list.
                            filterArtifacts.RemoveAll((global::App.Model.Artifact.Artifact a) => a.Master.IsEvolve && a.canEvolve);
                            break;
                        case "cantevolve":
                            filterArtifacts.RemoveAll((global::App.Model.Artifact.Artifact a) => !a.Master.IsEvolve || !a.canEvolve);
                            break;
                        case "canequip":
                            filterArtifacts.RemoveAll((global::App.Model.Artifact.Artifact a) => a.Master.CanEquipByJobId(jobId) && a.Master.CanEquipByGender(gender));
                            break;
                        case "cantequip":
                            filterArtifacts.RemoveAll((global::App.Model.Artifact.Artifact a) => !a.Master.CanEquipByJobId(jobId) || !a.Master.CanEquipByGender(gender));
                            break;
                        case "notrune":
                            // Keeps only artifacts that have at least one nonzero rune id, so an
                            // artifact whose rune ids are all zero is removed when notrune is
                            // unchecked.
                            filterArtifacts.RemoveAll((global::App.Model.Artifact.Artifact a) => !a.rune.Any((int id) => id != 0));
                            break;
                    }
                }
            }
            return filterArtifacts;
        }

        /// <summary>
        /// Filters the rune service's list using the rune panel's marks, then sorts it by the
        /// stored rune sort type.
        /// </summary>
        public List<global::App.Model.Artifact.Rune> SortFilterRune()
        {
            List<global::App.Model.Artifact.Rune> runes = this.FilterRune(Global.RuneService.list);
            this.SortRunes(runes);
            return runes;
        }

        /// <summary>
        /// Rank sorts by master rank from high to low, and RankReverse sorts from low to high. Type
        /// follows the order in which types appear in the Rune.Filter groups.
        /// </summary>
        private void SortRunes(List<global::App.Model.Artifact.Rune> runes)
        {
            switch (this.currentRuneSortType)
            {
                case RuneSortType.Rank:
                    runes.Sort((global::App.Model.Artifact.Rune x, global::App.Model.Artifact.Rune y) => y.Master.rank - x.Master.rank);
                    break;
                case RuneSortType.RankReverse:
                    runes.Sort((global::App.Model.Artifact.Rune x, global::App.Model.Artifact.Rune y) => x.Master.rank - y.Master.rank);
                    break;
                case RuneSortType.Type:
                    List<string> types = new List<string>();
                    foreach (var filter in global::App.Model.Master.Rune.Filter)
                    {
                        foreach (string type in filter.Value)
                        {
                            types.Add(type);
                        }
                    }
                    // A type missing from the flattened list has index -1, so such runes sort
                    // before all listed types.
                    runes.Sort((global::App.Model.Artifact.Rune x, global::App.Model.Artifact.Rune y) => types.IndexOf(x.Master.type) - types.IndexOf(y.Master.type));
                    break;
            }
        }

        /// <summary>
        /// Builds the allowed type names from the first checked Type button, keeps the runes of
        /// those types, and then applies the Rank and Other exclusions. If no type is checked, the
        /// list is empty.
        /// </summary>
        private List<global::App.Model.Artifact.Rune> FilterRune(global::App.Model.Artifact.Rune[] runes)
        {
            ButtonBase[] typeButtons = base.transform.Find("Panel/" + this.target + "/Filter/Type").GetComponentsInChildren<ButtonBase>(true);
            List<global::App.Model.Artifact.Rune> filterRunes = new List<global::App.Model.Artifact.Rune>();
            List<string> types = new List<string>();
            foreach (ButtonBase button in typeButtons)
            {
                if (button.transform.Find("CheckMark").gameObject.activeSelf)
                {
                    string name = button.transform.parent.name;
                    if (name == "all")
                    {
                        foreach(string[] ts in App.Model.Master.Rune.Filter.Values)
                        {
                            types.AddRange(ts);
                        }
                    }
                    else
                    {
                        // A named option adds itself and, if Rune.Filter has a group under that
                        // name, every type in that group. An option can therefore stand for a
                        // single type or a whole family.
                        types.Add(name);
                        if(App.Model.Master.Rune.Filter.ContainsKey(name))
                        {
                            types.AddRange(App.Model.Master.Rune.Filter[name]);
                        }
                    }
                    break;
                }
            }
            foreach(global::App.Model.Artifact.Rune r in runes)
            {
                if (types.Contains(r.Master.type)) filterRunes.Add(r);
            }

            ButtonBase[] rankButtons = base.transform.Find("Panel/" + this.target + "/Filter/Rank").GetComponentsInChildren<ButtonBase>(true);
            foreach (ButtonBase button in rankButtons)
            {
                if (!button.transform.Find("CheckMark").gameObject.activeSelf)
                {
                    string name = button.transform.parent.name;
                    // Rank buttons are named by number. An unchecked rank removes runes of that
                    // master rank.
                    filterRunes.RemoveAll((global::App.Model.Artifact.Rune a) => a.Master.rank == int.Parse(name));
                }
            }
            ButtonBase[] otherButtons = base.transform.Find("Panel/" + this.target + "/Filter/Other").GetComponentsInChildren<ButtonBase>(true);
            foreach (ButtonBase button in otherButtons)
            {
                if (!button.transform.Find("CheckMark").gameObject.activeSelf)
                {
                    string name = button.transform.parent.name;
                    // Mountability is checked against the artifact set on this dialog if there is
                    // one. Otherwise it uses all artifacts in the current job's equipment. Dress
                    // is not included here.
                    global::App.Model.Artifact.Artifact[] equipments = this.artifact != null ? new global::App.Model.Artifact.Artifact[] { this.artifact } : Global.UserService.OwnUser.CurrentJob.equipment.artifacts.Values.ToArray();
                    List<int> runeEquipments = new List<int>();
                    foreach(global::App.Model.Artifact.Artifact eq in equipments)
                    {
                        // Artifacts without rune slots add nothing. For the rest, the allowed rune
                        // ids come from the master rune-equipment table, keyed by the group id as
                        // a string.
                        if (eq.Master.runeSlotNum == 0) continue;
                        runeEquipments.AddRange(Global.MasterService.runeEquipment[eq.Master.runeEquipmentGroupId.ToString()]);
                    }
                    switch (name)
                    {
                        case "mountable":
                            // The options compare the rune's id against the collected ids.
                            // Unchecking mountable drops runes that can be mounted, and unchecking
                            // mountunable drops the rest.
                            filterRunes.RemoveAll((global::App.Model.Artifact.Rune a) => runeEquipments.Contains(a.id));
                            break;
                        case "mountunable":
                            filterRunes.RemoveAll((global::App.Model.Artifact.Rune a) => !runeEquipments.Contains(a.id));
                            break;
                    }
                }
            }
            return filterRunes;
        }

        /// <summary>
        /// Resets the rune filter to its defaults. The all type is the only type checked, and every
        /// rank and the mountable option are checked. Mountunable starts checked only when no
        /// artifact is set, so a dialog opened for one artifact shows only runes that artifact can
        /// take.
        /// </summary>
        public void InitRuneFilter()
        {
            ButtonBase[] typeButtons = base.transform.Find("Panel/" + this.target + "/Filter/Type").GetComponentsInChildren<ButtonBase>(true);
            foreach (ButtonBase button in typeButtons)
            {
                button.transform.Find("CheckMark").gameObject.SetActive(button.transform.parent.name == "all");
            }
            ButtonBase[] rankButtons = base.transform.Find("Panel/" + this.target + "/Filter/Rank").GetComponentsInChildren<ButtonBase>(true);
            foreach (ButtonBase button in rankButtons)
            {
                button.transform.Find("CheckMark").gameObject.SetActive(true);
            }
            ButtonBase[] otherButtons = base.transform.Find("Panel/" + this.target + "/Filter/Other").GetComponentsInChildren<ButtonBase>(true);
            foreach (ButtonBase button in otherButtons)
            {
                switch (button.transform.parent.name)
                {
                    case "mountable":
                        button.transform.Find("CheckMark").gameObject.SetActive(true);
                        break;
                    case "mountunable":
                        button.transform.Find("CheckMark").gameObject.SetActive(this.artifact == null);
                        break;
                }
            }
        }

        /// <summary>
        /// Filters the service's items using the item panel's marks, then sorts them in place by
        /// the stored item sort type.
        /// </summary>
        public List<Item> SortFilterItem(ItemService itemService)
        {
            List<Item> artifacts = this.FilterItem(itemService.items);
            this.SortItems(artifacts);
            return artifacts;
        }

        /// <summary>
        /// Both sorts run from high to low. Type orders by master id, and Quantity by stack size.
        /// For example, quantities 3, 10 and 1 end up as 10, 3, 1.
        /// </summary>
        private void SortItems(List<Item> items)
        {
            switch (this.currentItemSortType)
            {
                case ItemSortType.Type:
                    items.Sort((Item x, Item y) => {
                        return y.Master.id - x.Master.id;
                    });
                    break;
                case ItemSortType.Quantity:
                    items.Sort((global::App.Model.Item x, global::App.Model.Item y) => y.quantity - x.quantity);
                    break;
            }
        }

        /// <summary>
        /// Keeps only items whose master itemboxFlag is 1, then applies the first checked type
        /// option. All adds no further filter. If no type is checked, every itembox item is kept.
        /// </summary>
        private List<Item> FilterItem(Item[] items)
        {
            ButtonBase[] typeButtons = base.transform.Find("Panel/" + this.target + "/Filter/Type").GetComponentsInChildren<ButtonBase>(true);
            List<Item> filterItems = new List<Item>(items);
            filterItems = filterItems.FindAll((Item a) => a.Master.itemboxFlag == 1);
            foreach (ButtonBase button in typeButtons)
            {
                if (button.transform.Find("CheckMark").gameObject.activeSelf)
                {
                    string name = button.transform.parent.name;
                    if (name == "other")
                    {
                        // Other keeps every item whose type is neither the enum's default value
                        // nor evolve.
                        filterItems = filterItems.FindAll((Item a) => a.Master.type != default(global::App.Model.Master.Item.Type) && a.Master.type != global::App.Model.Master.Item.Type.evolve);
                    }
                    else if(name != "all")
                    {
                        global::App.Model.Master.Item.Type type = (global::App.Model.Master.Item.Type)((int)Enum.Parse(typeof(global::App.Model.Master.Item.Type), name));
                        filterItems = filterItems.FindAll((Item a) => a.Master.type == type);
                    }
                    break;
                }
            }
            return filterItems;
        }

        /// <summary>
        /// Member names must match the object names of the buttons under Sort. Both OnLoad and
        /// OnClickSortButton convert between names and values.
        /// </summary>
        public enum EquipmentSortType
        {
            NewTime,
            NewTimeReverse,
            CanEquip,
            Rarity,
            RarityReverse,
            Series,
            Level,
            LevelReverse
        }

        public enum RuneSortType
        {
            Rank,
            RankReverse,
            Type
        }

        public enum ItemSortType
        {
            Type,
            Quantity
        }

        /// <summary>
        /// Labels for the equipped and unequipped options. OnLoad dims them in the equipment
        /// dialog.
        /// </summary>
        [SerializeField]
        private TextView checkEquipment;

        [SerializeField]
        private TextView checkNoEquipment;

        /// <summary>
        /// Name of the panel in use, and a path segment in every Find call. It defaults to
        /// Equipment.
        /// </summary>
        [HideInInspector]
        public string target = "Equipment";

        /// <summary>
        /// The current sort types start at each enum's first member, so NewTime, Rank and Type are
        /// the defaults.
        /// </summary>
        private EquipmentSortType currentEquipmentSortType;

        private RuneSortType currentRuneSortType;
        
        private ItemSortType currentItemSortType;
        
        /// <summary>
        /// When set, rune mountability is judged against this artifact alone instead of the current
        /// job's equipment.
        /// </summary>
        [HideInInspector]
        public Artifact artifact;

        [HideInInspector]
        public bool isEquipmentDialog;

        /// <summary>
        /// Restricts the artifact filter to Position, Type and Rarity, and locks the Level and
        /// Other options.
        /// </summary>
        [HideInInspector]
        public bool isPackageSynthesize;
    }
}
