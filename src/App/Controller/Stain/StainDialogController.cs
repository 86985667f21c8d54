/*
 * Runs the dyeing screen. The player picks a colorant for each artifact color slot, previews it on
 * the avatar, then opens the confirmation dialog. OnLoad takes a deep copy of the user's dress
 * into currentArtifact. OnClickItemView writes previews into that copy and records real changes in
 * selectedDictionary, dropping any entry that matches the current color. OnClickDoneButton passes
 * both onward with a close callback. Once the change succeeds, that callback deducts quantities
 * from the local item list, copies the preview colors onto the user's artifacts and runs
 * ResetRoutine. ResetRoutine clears the selections, rebuilds the avatar from the real dress and
 * reloads the dialog and current tab.
 */
namespace App.Controller.Stain
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using App.Controller.Quest;
    using App.Controller.Common;
    using App.Model.Artifact;
    using App.Service;
    using App.Util;
    using App.View.Actor;
    using App.View.Common;
    using App.View.Common.Animation;
    using App.View.Common.Button;
    using App.View.Stain;
    using BattleServer.Shared.Logic;
    using UnityEngine;
    using App.View.Quest;
    using App.Model;

    public class StainDialogController : AvatarDialogController
    {
        [SerializeField]
        private StainTabButton[] tabButton;
        [SerializeField]
        private AvatarRenderTexture avatarView;
        [SerializeField]
        private GameObject renderTexture;
        [SerializeField]
        private ButtonBase confirmButton;
        [SerializeField]
        private Transform backGround;
        /// <summary>
        /// Outer key is the artifact id and inner key is the slot index. An artifact appears here
        /// only while at least one of its slots differs from its current color.
        /// </summary>
        public Dictionary<int, Dictionary<int, StainService.ColorParam>> selectedDictionary;

        private ControllerRequest req;
        public int currentTabIndex = 0;
        public StainTabController currentSelectedTabController;
        private ArtifactColorantsCacher colorantsMaster;
        public ItemService itemService;
        /// <summary>
        /// The preview copy of the dress, keyed by position name. Edits here do not touch the
        /// user's data until the done callback copies them back.
        /// </summary>
        private Dictionary<string, Artifact> currentArtifact;
        private HeaderSideMenuView headerSideMenu;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            // The quest panel's side menu is hidden while this dialog is open and shown again in
            // OnUnload.
            if (this.headerSideMenu == null) {
                this.headerSideMenu = (Global.SceneManager.GetCurrentPanel() as QuestTopPanelController).headerSideMenu;
            }
            
            if (this.headerSideMenu != null) {
                this.headerSideMenu.gameObject.SetActive(false);
            }
            
            yield return CoroutineWrapper.BeginCoroutine((Global.SceneManager.GetCurrentPanel() as QuestTopPanelController).LoadCustomBG("omm000056", Localization.Get("StainBGText"), this));

            selectedDictionary = new Dictionary<int, Dictionary<int, StainService.ColorParam>>();
            colorantsMaster = MasterCacher<ArtifactColorantsCacher, App.Model.Master.ArtifactColorants>.Instance();
            yield return CoroutineWrapper.BeginCoroutine(base.OnLoad(request));

            // The JSON round trip makes an independent copy of the dress, so preview edits do not
            // change status.dress.
            currentArtifact = BattleServer.Shared.Util.JsonSerializer.Deserialize<Dictionary<string,Artifact>>(JsonFx.JsonWriter.Serialize(Global.UserService.OwnUser.status.dress));

            onCloseStart = request.Get<OnCloseStart>("OnCloseStart");
            // The avatar is built only after loading finishes. BuildAvatarRoutine then shows the
            // render texture.
            onLoadComplete = () =>
            {
                CoroutineWrapper.BeginCoroutine(BuildAvatarRoutine());
            };

            req = request;
            // Stays disabled until OnClickItemView records a change.
            confirmButton.buttonEnabled = false;
            if (itemService == null)
            {
                itemService = new ItemService();
            }
            // The item list must be loaded before the first tab is shown, because StainItemView
            // reads itemService.items for its counts.
            yield return CoroutineWrapper.BeginCoroutine(itemService.RequestItemList());
            currentSelectedTabController = tabButton[currentTabIndex].stainTabController;
            tabButton[currentTabIndex].OnClickWithoutSE();

            renderTexture.SetActive(false);
        }

        public override IEnumerator OnUnload() {
            if (this.headerSideMenu != null) {
                this.headerSideMenu.gameObject.SetActive(true);
            }

            (Global.SceneManager.GetCurrentPanel() as QuestTopPanelController).HideCustomBG(this);

            yield return CoroutineWrapper.BeginCoroutine(base.OnUnload());
        }

        private IEnumerator BuildAvatarRoutine()
        {
            yield return new WaitForSeconds(0.3f);
            yield return CoroutineWrapper.BeginCoroutine(AvatarCache.Instance.WaitForBuilding(Global.UserService.OwnUser.status.uid));
            avatarView.SetAvatarToStain(Global.UserService.OwnUser.status);
            renderTexture.SetActive(true);
        }

        public IEnumerator UpdateAvatar()
        {
            renderTexture.SetActive(false);
            Indicator.Show(Indicator.Type.Transition, Localization.Get("MissionLoading"), false);
            // Builds from the preview copy, so unsaved colors appear on the avatar.
            yield return avatarView.avatar.Build(currentArtifact, Global.UserService.OwnUser.avatar, Global.UserService.OwnUser.job_id, null, true, false);
            Indicator.Hide(Indicator.Type.Transition, true);
            renderTexture.SetActive(true);
        }

        public void OnClickDoneButton()
        {
            ControllerRequest req = new ControllerRequest();
            req.Set("Service", itemService);
            req.Set("selectedDictionary", selectedDictionary);

            // The confirmation dialog or the shortage dialog runs this only after the server
            // accepts the dye request.
            OnCloseStart start = ()=>
            {
                // アイテム個数の変更をアイテムに反映させる
                foreach (var idPair in selectedDictionary.Values)
                {
                    foreach (var param in idPair.Values)
                    {
                        Item item = Array.Find(itemService.items, i => i.id == param.id);
                        if (item != null)
                        {
                            // Clamped at zero. For example, owning 2 and spending 3 leaves 0, not
                            // -1.
                            item.quantity = Mathf.Max(item.quantity - param.qty, 0);
                        }
                    }
                }

                // 装備の色の変更を装備に反映させる
                foreach (var artifactID in currentArtifact.Keys)
                {
                    // Equipped artifacts are updated in the current job's dress. All others are
                    // updated in the owned-artifact map, slot by slot up to the user artifact's
                    // color count.
                    if (Global.UserService.OwnUser.status.CurrentJob.dress.artifacts.ContainsKey(artifactID))
                    {
                        for (int i = 0; i < Global.UserService.OwnUser.CurrentJob.dress.artifacts[artifactID].color.Count; i++)
                        {
                            Global.UserService.OwnUser.CurrentJob.dress.artifacts[artifactID].color[i] = currentArtifact[artifactID].color[i];
                        }
                    }
                    else
                    {
                        for (int i = 0; i < Global.UserService.OwnUser.artifacts[artifactID].color.Count; i++)
                        {
                            Global.UserService.OwnUser.artifacts[artifactID].color[i] = currentArtifact[artifactID].color[i];
                        }
                    }
                }

                // Resetting afterwards empties the selections and rebuilds the avatar from the
                // now-updated dress.
                CoroutineWrapper.BeginCoroutine(ResetRoutine());
            };
            req.Set("OnCloseStart", start);

            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.ConfirmColorChangeDialog, req, true));
        }

        public void OnClickRevertButton()
        {
                // Delegates to the current tab, leaving other tabs' selections alone.
                currentSelectedTabController.ResetSelectColor();
        }

        public void OnClickTotalyRevertButton()
        {
            CoroutineWrapper.BeginCoroutine(ResetRoutine());
        }

        private IEnumerator ResetRoutine()
        {
            // The close button stays disabled until the render texture is active again, so the
            // dialog cannot be closed mid-rebuild.
            closeDialogButton.buttonEnabled = false;
            if(selectedDictionary != null)
                selectedDictionary.Clear();
            currentArtifact = null;
            confirmButton.buttonEnabled = false;
            renderTexture.SetActive(false);
            
            Indicator.Show(Indicator.Type.Transition, Localization.Get("MissionLoading"), false);
            // Builds from the real dress rather than the preview copy, which was dropped just
            // above.
            yield return avatarView.avatar.Build(Global.UserService.OwnUser.status.dress, Global.UserService.OwnUser.avatar, Global.UserService.OwnUser.job_id, null, true, false);
            Indicator.Hide(Indicator.Type.Transition, true);
            
            Reload(req, true);
            currentSelectedTabController.Reload(null, true);
            currentSelectedTabController.UpdateSlotSelector();
            currentSelectedTabController.UpdateItemStatus();
            while (!renderTexture.activeSelf)
                yield return 0;
            closeDialogButton.buttonEnabled = true;
        }

        private Artifact GetArtifactByType(App.Model.Master.Artifact.Position position)
        {
            // Owned artifacts are keyed by position name, the same key used for currentArtifact.
            return Global.UserService.OwnUser.artifacts[position.ToString()];
        }

        /// <summary>
        /// Returns whether picking this item would leave the slot unchanged. The default entry
        /// (empty color code) is compared with the master's default color for the slot; any other
        /// item is compared with its own color code.
        /// </summary>
        private bool IsCurrentColor(Artifact artifact, StainItemView itemView, int slotIndex)
        {
            if (string.IsNullOrEmpty(itemView.Item.color_code))
            {
                return artifact.color[slotIndex] == artifact.Master.color[slotIndex];
            }
            else
            {
                return artifact.color[slotIndex] == itemView.Item.color_code;
            }
        }

        public void OnClickItemView(Artifact artifact, StainItemView itemView, int slotIndex)
        {
            // 選択された色を選択された装備に反映
            {
                if (!string.IsNullOrEmpty(itemView.Item.color_code))
                {
                    currentArtifact[artifact.Master.position.ToString()].color[slotIndex] = itemView.Item.color_code;
                }
                else
                {
                    currentArtifact[artifact.Master.position.ToString()].color[slotIndex] = artifact.Master.color[slotIndex];
                }
            }

            StainService.ColorParam param = new StainService.ColorParam();
            param.id = itemView.Item.id;
            param.idx = slotIndex;
            // Id -1 is the default-color entry and costs nothing. Other colorants cost the amount
            // from the colorants master for the artifact's position and rarity.
            if (itemView.Item.id != -1)
            {
                param.qty = colorantsMaster.FirstOrDefault(val => val.position == artifact.Master.position.ToString() && val.rarity == artifact.Master.rarity).num;
            }
            else
            {
                param.qty = 0;
            }

            // Picking a color that differs from the current one adds or replaces the slot entry.
            // Picking the current color again removes the entry. For example, dyeing slot 1 red
            // adds {1: red}, and choosing its original color later removes it.
            if (selectedDictionary.ContainsKey(artifact.artifactId))
            {
                if (!selectedDictionary[artifact.artifactId].ContainsKey(slotIndex))
                {
                    if (!IsCurrentColor(artifact, itemView, slotIndex))
                    {
                        selectedDictionary[artifact.artifactId].Add(slotIndex, param);
                    }
                }
                else
                {
                    if (!IsCurrentColor(artifact, itemView, slotIndex))
                    {
                        // 同じ系統内のアイテム追加
                        selectedDictionary[artifact.artifactId][slotIndex] = param;
                    }
                    else
                    {
                        selectedDictionary[artifact.artifactId].Remove(slotIndex);
                        // An artifact with no remaining slot changes is dropped, so the key count
                        // equals the number of artifacts with real changes.
                        if (selectedDictionary[artifact.artifactId].Keys.Count == 0)
                        {
                            selectedDictionary.Remove(artifact.artifactId);
                        }
                    }
                }
            }
            else
            {
                if (!IsCurrentColor(artifact, itemView, slotIndex))
                {
                    selectedDictionary.Add(artifact.artifactId, new Dictionary<int, StainService.ColorParam>() { { slotIndex, param } });
                }
            }

            // Confirm is enabled only while at least one change is recorded.
            confirmButton.buttonEnabled = selectedDictionary.Keys.Count == 0 ? false : true;
        }

        public void StartUpdateAvatar()
        {
            CoroutineWrapper.BeginCoroutine(this.UpdateAvatar());
        }
    }
}
