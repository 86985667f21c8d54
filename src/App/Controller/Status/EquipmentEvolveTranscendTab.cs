/*
 * Drives the transcendence tab of the equipment evolve screen. The player drags one owned artifact
 * from a candidate list onto a drop container, and it becomes the material for raising the
 * selected artifact's transcend level. SetData fills the list, pushes current and preview values
 * through the Dispatcher, then builds one skill row per transcendence skill found. The drop
 * callbacks keep the shared icon and container fields in step with the evolve button and the skill
 * colors. Confirming runs ArtifactEvolution, which may ask first; ArtifactEvolutionRun then sends
 * the request before the base flow continues.
 */
using App.Model.Artifact;
using App.Model.Master;
using App.Model.Users;
using App.NGUI;
using App.Util;
using App.View.Common;
using App.View.Common.Button;
using App.View.ItemList;
using App.View.Status;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Holoville.HOTween;

using BattleServer.Shared.Logic;

using Artifact = App.Model.Artifact.Artifact;
using MasterArtifact = App.Model.Master.Artifact;
using App.View;

namespace App.Controller.Status
{
    public class EquipmentEvolveTranscendTab : EquipmentEvolveTab
    {
        [SerializeField]
        ScrollView listView;

        [SerializeField]
        TextView noEquipmentList;

        [SerializeField]
        ButtonBase comboBoxButton;

        [SerializeField]
        GameObject skillView;

        /// <summary>
        /// Material icon currently held in the drop container, or null when none is held; set by
        /// OnDropSuccess and cleared on rejection, drag-out or unload.
        /// </summary>
        EquipmentIconView icon = null;

        /// <summary>
        /// Container that last accepted a material; null until the first successful drop, which is
        /// why OnLoad checks it before restoring the prompt.
        /// </summary>
        SynthesizeDragDropContainer container = null;

        /// <summary>
        /// Runs the base load first, then returns the tab to its empty state: evolve button off,
        /// container prompt restored if one was used, combo box disabled.
        /// </summary>
        public override IEnumerator OnLoad(ControllerRequest request)
        {
            yield return CoroutineWrapper.BeginCoroutine(base.OnLoad(request));
            btnEvolution.buttonEnabled = false;

            if (container != null)
            {
                container.SetContent(Localization.Get("EquipmentSelectMessage"));
            }

            comboBoxButton.buttonEnabled = false;

            // A material still held at unload is sent back to its original parent and forgotten,
            // so the tab does not reopen with a stale icon in the container.
            onUnload = () =>
            {
                if (icon == null) { return; }
                var item = icon.GetComponent<NGUIUIDragDropItem>();
                item.BackToParent(item.parent);
                icon = null;
            };
        }

        /// <summary>
        /// The list is cleared first, so an artifact with no transcendence ids ends with an empty
        /// list and the no-equipment message.
        /// </summary>
        protected override IEnumerator SetData()
        {
            listView.UpdateView(null, false);
            listView.onDropSetAnimation = OnDropSetAnimation;
            listView.onDropSuccess = OnDropSuccess;
            listView.onDropFailure = OnDropFailure;
            listView.validateSurface = ValidateSurface;
            listView.onContainerOver = OnContainerOver;
            listView.onContainerOut = OnContainerOut;

            needRupiLabel.SetTextColor(TextViewSetting.FontColor.White);

            var artifacts = new List<Artifact>();
            bool canEvolve = false;

            // Level 3 with level_max 10 gives Lv.3/10, and level 10 gives Lv.Max; anima artifacts
            // show no level text.
            string level = (artifact.level == artifact.Master.level_max) ? "Lv.Max" :
                string.Format("Lv.{0}/{1}", artifact.level, artifact.Master.level_max);

            if (artifact.Master.type == MasterArtifact.Type.anima)
            {
                level = string.Empty;
            }

            if (artifact.Master.transcendenceIds.Length > 0)
            {
                // Candidates are every other owned copy of the same master artifact, with the
                // target excluded by id, plus whatever GetEvolveAlmighty returns from the owned
                // list.
                artifacts.AddRange(
                    Array.FindAll(Global.ArtifactService.artifacts, a => a.artifactMasterId == artifact.artifactMasterId && a.artifactId != artifact.artifactId)
                );

                artifacts.AddRange(artifact.GetEvolveAlmighty(Global.ArtifactService.artifacts));

                listView.UpdateView(artifacts, false);
                canEvolve = true;

                toArtifact = Artifact.CopyArtifact(artifact.Master);
                toArtifact.level = artifact.level;

                if (artifact.Master.transcendenceIds.Length > 0)
                {
                    // The preview level is capped at the number of transcendence ids, so with 3
                    // ids a target at 2 previews 3, and one already at 3 still previews 3.
                    toArtifact.transcendLevel = Mathf.Min(
                            artifact.transcendLevel + 1, artifact.Master.transcendenceIds.Length);
                }

                Dispatcher.Set("artifactTo", toArtifact);
                Dispatcher.Set("artifactTo_Name", toArtifact.Master.GetNameForGender(Global.UserService.OwnUser.avatar.gender));
                Dispatcher.Set("lvTo", level);

                int needRupi = GetEvolveLupi();
                Dispatcher.Set("needRupi", needRupi);
                // The cost label was reset to white above, so a refresh after the user gains lupi
                // clears the red warning.
                if (Global.UserService.OwnUser.lupi < needRupi)
                {
                    needRupiLabel.SetTextColor(TextViewSetting.FontColor.Red);
                }
            }

            noEquipmentList.gameObject.SetActive(listView.GetModels().Count == 0);

            Dispatcher.Set("artifact", artifact);
            Dispatcher.Set("artifact_Name", artifact.Master.GetNameForGender(Global.UserService.OwnUser.avatar.gender));
            Dispatcher.Set("lvFrom", level);
            Dispatcher.Set("lupi", Global.UserService.OwnUser.lupi);
            Dispatcher.Set("ArtifactNum", string.Format("{0}/{1}",
                Global.ArtifactService.artifacts.Length, Global.UserService.OwnUser.privacyData.max_af_num));
            Dispatcher.Set("canEvolve", canEvolve);

            yield return CoroutineWrapper.BeginCoroutine(Dispatcher.NotifyAsync());

            // Runs after the Dispatcher notification has been awaited; the parent is shifted left
            // by half the label's right edge, e.g. local x 10 and width 90 move it to -50.
            needRupiLabel.transform.parent.localPosition = new Vector3(
                (needRupiLabel.transform.localPosition.x + needRupiLabel.width) * -0.5f, 0.0f, 0.0f);

            SetSkillView();
        }

        /// <summary>
        /// Rebuilds the inherited scrollView with one row per transcendence id whose skill master
        /// is found; unknown ids are skipped without using up a number.
        /// </summary>
        protected void SetSkillView()
        {
            scrollView.UpdateView(null, false);
            int count = 0;

            foreach (int id in artifact.Master.transcendenceIds)
            {
                var model = BattleServer.Shared.Logic.MasterCacher<SkillCacher, Skill>.Instance().FindMasterFromID(id);
                if (model == null)
                {
                    continue;
                }

                var child = UnityEngine.Object.Instantiate(skillView) as GameObject;
                child.GetComponent<EquipmentSkillItemView>().UpdateWidget(new ArtifactSkill(model));
                child.transform.parent = scrollView.transform;
                child.transform.localScale = Vector3.one;
                // The name is the 0-based index padded to 11 digits and the Level label shows the
                // 1-based number, so the first row is named 00000000000 and labelled 1.
                child.name = (count).ToString("00000000000");
                child.gameObject.SetActive(true);
                child.transform.Find("Level").GetComponent<UISprite>().enabled = true;
                child.transform.Find("Level/Label").GetComponent<TextView>().text = (++count).ToString();
                scrollView.GetComponent<UIGrid>().AddChild(child.transform);
            }

            SetSkillViewColor(null);

            // Rows are stacked downward by hand with a 22-unit gap: heights 80 and 60 put the
            // first row at y 0 and the second at y -102.
            float height = 0.0f;
            foreach (ListViewBase item in scrollView.GetViews())
            {
                var view = item as EquipmentSkillItemView;
                item.transform.localPosition = new Vector3(0.0f, -height, 0.0f);
                height += view.height + 22.0f;
            }
        }

        /// <summary>スキルビューを色を変更する</summary>
        void SetSkillViewColor(Artifact setArtifact)
        {
            // count is the 1-based row number, matching a transcend level; color is not reset per
            // row, but rows only get later, so once past the current level it never goes back to
            // white.
            int count = 0;
            var color = TextViewSetting.FontColor.White;
            foreach (ListViewBase item in scrollView.GetViews())
            {
                if (artifact.transcendLevel < ++count)
                {
                    // A target at level 1 with a level 1 material gives row 1 white, rows 2 and 3
                    // yellow and row 4 on gray; without a material every row past the current
                    // level is gray.
                    if (setArtifact != null && count <= artifact.transcendLevel + setArtifact.transcendLevel + 1)
                    {
                        color = TextViewSetting.FontColor.Yellow;
                    }
                    else
                    {
                        color = TextViewSetting.FontColor.DarkGray;
                    }
                }

                foreach (var text in item.transform.Find("content").GetComponentsInChildren<TextView>())
                {
                    text.SetTextColor(color);
                }
            }
        }

        /// <summary>
        /// The cost depends only on the target's level and rarity, not on the material.
        /// </summary>
        protected override int GetEvolveLupi()
        {
            return MasterArtifact.GetTranscendenceLupi(artifact.level, artifact.Master.rarity);
        }

        /// <summary>
        /// Builds a warning about what the material loses: one rune line however many runes are
        /// set, a level line when above level 1, and a transcend line when already transcended.
        /// </summary>
        protected void ArtifactEvolution()
        {
            string caution = string.Empty;

            var dress = icon.GetArtifact();
            foreach (int runeId in dress.rune)
            {
                if (runeId != 0)
                {
                    caution += Localization.Get("EquipmentTranscendCautionRune");
                    break;
                }
            }

            if (dress.level > 1)
            {
                caution += Localization.Get("EquipmentTranscendCautionLevel");
            }

            if (dress.transcendLevel > 0)
            {
                caution += Localization.Get("EquipmentTranscendCautionArrange");
            }

            // A material with nothing to warn about goes straight to the base evolution; otherwise
            // the base evolution runs only when the dialog is confirmed.
            if (string.IsNullOrEmpty(caution))
            {
                base.ArtifactEvolution();
            }
            else
            {
                caution += Localization.Get("EquipmentTranscendCautionMessage");
                CoroutineWrapper.BeginCoroutine(
                    ConfirmDialogManager.Instance.ShowDialog(
                    string.Empty,
                    caution,
                    "ok",
                    "Cancel",
                    () =>
                    {
                        base.ArtifactEvolution();
                        // The confirm callback must return an enumerator, so an empty one is
                        // returned once the base evolution has been started.
                        return (new ArrayList()).GetEnumerator();
                    }, true));
            }
        }


        /// <summary>
        /// The button, the material's dragging and the tabs are locked before the request, so the
        /// material cannot be swapped while it is in flight.
        /// </summary>
        protected override IEnumerator ArtifactEvolutionRun()
        {
            btnEvolution.buttonEnabled = false;
            icon.GetComponent<UIDragDropItem>().enabled = false;

            // 操作無効化
            TabsEnabled(false);

            parentController.usedArtifacts.Add(icon.GetArtifact());

            // The target id goes first and the material id second; the base run continues only
            // after the request finishes.
            yield return CoroutineWrapper.BeginCoroutine(
                        Global.ArtifactService.RequestTranscend(artifact.artifactId, icon.GetArtifact().artifactId), this
                    );

            yield return CoroutineWrapper.BeginCoroutine(base.ArtifactEvolutionRun(), this);
        }

        protected override void ShowResultDialog()
        {
            var item = icon.GetComponent<UIWidget>();
            // Fades the material icon over 0.8 seconds and destroys it on completion; the base
            // result dialog opens right away without waiting for the fade.
            HOTween.To(item, 0.8f, new TweenParms().Prop(
                    "alpha", 0, false).OnComplete(() =>
                    {
                        UnityEngine.Object.Destroy(icon.gameObject);
                    }));

            base.ShowResultDialog();
        }

        void OnDropSetAnimation(GameObject obj, UIDragDropContainer container)
        {
            // After 0.1 seconds the dropped icon tweens linearly over 0.05 seconds to unit scale
            // and the container's origin.
            HOTween.To(obj.transform, 0.05f, new TweenParms().Delay(0.1f).
                Prop("localScale", Vector3.one).
                Prop("localPosition", Vector3.zero).
                Ease(EaseType.Linear)
            );
        }

        /// <summary>
        /// The Effect highlight shows only over an empty container, matching ValidateSurface, which
        /// refuses occupied ones.
        /// </summary>
        void OnContainerOver(GameObject obj, UIDragDropContainer container)
        {
            var icon = container.GetComponentInChildren<EquipmentIconView>();
            if (icon != null)
            {
                return;
            }

            var item = container.transform.FindChild("Effect").GetComponent<SpriteView>();
            item.alpha = 1.0f;
            item.gameObject.SetActive(true);
        }

        void OnContainerOut(GameObject obj, UIDragDropContainer container)
        {
            var item = container.transform.FindChild("Effect").GetComponent<SpriteView>();
            item.alpha = 0.0f;
            item.gameObject.SetActive(false);
        }

        bool ValidateSurface(UIDragDropContainer container, UIDragDropItem artifact)
        {
            if (container == null || artifact == null)
            {
                return false;
            }

            // Accepting only containers without an equipment icon keeps one material at a time.
            var item = container.GetComponentInChildren<EquipmentIconView>();
            return (item == null);
        }

        void OnDropSuccess(GameObject obj, UIDragDropContainer container)
        {
            OnContainerOut(obj, container);

            icon = obj.GetComponent<EquipmentIconView>();
            var art = icon.GetArtifact();

            // The icon goes back to the list when it is not equippable or the target's transcend
            // level already equals its number of transcendence ids.
            if (!icon.CanEquip || artifact.transcendLevel == artifact.Master.transcendenceIds.Length)
            {
                icon.GetComponent<NGUIUIDragDropItem>().BackToParent(listView.transform, container);
                icon = null;
                return;
            }

            icon.ShowLevel = false;
            icon.ShowTranscendLevel = true;

            var label = string.Format("{0}\n{1}",
                            art.Master.GetNameForGender(Global.UserService.OwnUser.avatar.gender), art.levelLabel);

            // Kept so OnDropFailure and the next OnLoad can restore the prompt; the label shows
            // the material's name and level on two lines.
            this.container = container as SynthesizeDragDropContainer;
            this.container.SetContent(label);
            SetSkillViewColor(art);

            btnEvolution.buttonEnabled = true;
        }

        void OnDropFailure(GameObject obj)
        {
            var item = obj.GetComponent<EquipmentIconView>();
            item.ShowLevel = true;

            // Matched by artifact id: only a failed drop of the held material clears the selection
            // and resets prompt, button and skill colors.
            if (icon != null && item.GetArtifact().artifactId == icon.GetArtifact().artifactId)
            {
                icon = null;
                btnEvolution.buttonEnabled = false;
                container.SetContent(Localization.Get("EquipmentSelectMessage"));
                SetSkillViewColor(null);
            }
        }

        void InitIcon(object obj)
        {
            var target = obj as EquipmentIconView;
            var art = target.GetArtifact();
            target.CanEquip = true;
            // Every icon starts equippable; a real artifact (non-zero id) other than the target
            // shows its level and is equippable only when unlocked.
            if (art.artifactId != 0 && art.artifactId != artifact.artifactId)
            {
                target.ShowLevel = true;
                target.CanEquip = !art.isLock;
            }
        }
    }
}
