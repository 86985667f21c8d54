namespace App.Controller.Stain
{
    using System.Collections;
    using System.Collections.Generic;
    using App.Model.Artifact;
    using App.Service;
    using App.Util;
    using App.View.Stain;
    using BattleServer.Shared.Logic;
    using UnityEngine;

    /// <summary>
    /// One tab of the dye screen: the palette of dyes for one artifact position, and the slot
    /// selectors that pick which colour slot of that artifact a dye goes to.
    /// </summary>
    public class StainTabController : TabController
    {
        [SerializeField]
        private App.Model.Master.Artifact.Position position;
        [SerializeField]
        private StainColorSelectorController[] slotSelectors;

        private int selectedSlotIndex = 0;

        private Artifact artifact
        {
            get { return Global.UserService.OwnUser.artifacts[position.ToString()]; }
        }

        private StainDialogController dialog
        {
            get { return this.GetParentController<StainDialogController>(); }
        }

        /// <summary>
        /// The palette ("colorants", bound to the tab's list): the default colour (an item without a
        /// colour code) first, then the colorant items of the master; then the slots and marks.
        /// </summary>
        public override IEnumerator OnLoad(ControllerRequest request)
        {
            yield return this.BeginCoroutine(base.OnLoad(request));
            var colorants = new List<App.Model.Master.Item> { new App.Model.Master.Item() };
            colorants.AddRange(MasterCacher<ItemCacher, App.Model.Master.Item>.Instance().FindFromType(App.Model.Master.Item.Type.colorant));
            Dispatcher.Set("hasArtifact", Global.UserService.OwnUser.artifacts.ContainsKey(position.ToString()));
            Dispatcher.Set("colorants", colorants);
            Dispatcher.Notify();
            UpdateSlotSelector();
            UpdateItemStatus();
        }

        public void OnClickSlotSelector(int slotIndex)
        {
            selectedSlotIndex = slotIndex;
            UpdateSlotSelector();
            UpdateItemStatus();
        }

        /// <summary>
        /// Applies the clicked dye to the selected slot and refreshes the preview avatar; a piece with
        /// no colour slot (no selector shows) takes none.
        /// </summary>
        public void OnClickButton(StainItemView itemView)
        {
            if (selectedSlotIndex < artifact.color.Count)
                dialog.OnClickItemView(artifact, itemView, selectedSlotIndex);
            UpdateSlotSelector();
            UpdateItemStatus();
            dialog.StartUpdateAvatar();
        }

        /// <summary>
        /// Puts the selected slot back to the colour the artifact has now.
        /// </summary>
        public void ResetSelectColor()
        {
            foreach (var itemView in this.GetComponentsInChildren<StainItemView>(true))
            {
                if (IsCurrentColor(itemView))
                {
                    OnClickButton(itemView);
                    return;
                }
            }
        }

        public void UpdateSlotSelector()
        {
            Dictionary<int, StainService.ColorParam> selected = null;
            if (dialog.selectedDictionary != null)
                dialog.selectedDictionary.TryGetValue(artifact.artifactId, out selected);
            for (int i = 0; i < slotSelectors.Length; i++)
            {
                bool isActive = i < artifact.color.Count;
                if (!isActive)
                {
                    slotSelectors[i].Clear();
                    continue;
                }
                bool changed = selected != null && selected.ContainsKey(i);
                slotSelectors[i].Initialize(true, i == selectedSlotIndex, UnityUtil.ConvertToColor(artifact.color[i]), changed ? "*" : string.Empty);
            }
        }

        public void UpdateItemStatus()
        {
            foreach (var itemView in this.GetComponentsInChildren<StainItemView>(true))
            {
                if (itemView.Item == null)
                    continue;
                bool isCurrent = IsCurrentColor(itemView);
                itemView.UpdateStatus(isCurrent, isCurrent, string.IsNullOrEmpty(itemView.Item.color_code) && isCurrent);
            }
        }

        private bool IsCurrentColor(StainItemView itemView)
        {
            if (itemView.Item == null || selectedSlotIndex >= artifact.color.Count)
                return false;
            if (string.IsNullOrEmpty(itemView.Item.color_code))
                return artifact.color[selectedSlotIndex] == artifact.Master.color[selectedSlotIndex];
            return artifact.color[selectedSlotIndex] == itemView.Item.color_code;
        }
    }
}
