/*
 * Shows the confirmation dialog for equipping a dragged rune, then runs the equip request and
 * plays the result. OnLoad reads the dragged icon, its drop container and an optional close
 * callback from the request. Until the equip starts, closing the dialog sends the icon back to
 * where it was dragged from. EquipruneAsync then swaps in the caller's close callback and sends
 * the request. It reloads the artifacts, rebuilds the parent mount dialog and destroys the dragged
 * icon. It then plays an effect and sound chosen by the server's status and closes the dialog.
 */
namespace App.Controller
{
    using App.Model.Artifact;
    using App.NGUI;
    using App.Service;
    using App.Util;
    using App.View.Common;
    using Sy.Util;
    using System;
    using System.Collections;
    using UnityEngine;

    public class RuneConfirmDialogController : DialogController
    {
        const string successEffect = "ui_rune_equip_success";
        const string failedEffect = "ui_rune_equip_failure";
        const string unexpectedEffect = "ui_rune_equip_failure";
        const string successSE = "sys_runesuccess";
        const string failedSE = "sys_runefailure";
        const string unexpectedSE = "sys_rune_runaway";

        public App.View.Equip.RuneIconView icon;
        public TextView message;
        public TextView rate;
        public TextView lupi;
        public XffectLoaderOnNgui xffectLoader;

        [HideInInspector]
        public Action onCloseEvent;
        [HideInInspector]
        public Action onSuccessEvent;
        [HideInInspector]
        public Action onFailedEvent;

        private App.View.Equip.RuneIconView parentIcon;
        private UIDragDropContainer container;
        private Rune rune;
        private string effect = null;
        private string effect_se;

        // 閉じるボタン押下具合を反映させる
        private OnCloseStart closeEvent_;

        /// <summary>
        /// Both "icon" and "container" are used without a null check, so the caller must supply
        /// them. The rune shown here is the one carried by the dragged icon.
        /// </summary>
        public override IEnumerator OnLoad(ControllerRequest request)
        {
            this.parentIcon = request.Get<App.View.Equip.RuneIconView>("icon");
            this.container = request.Get<UIDragDropContainer>("container");

            var closeEvent = request.Get<OnCloseStart>("closeEvent");
            if (closeEvent != null)
            {
                this.closeEvent_ = closeEvent;
            }

            // Until an equip starts, closing the dialog returns the dragged rune to its starting
            // slot. EquipruneAsync later replaces this handler.
            this.onCloseStart = this.RuneBackToParent;
            this.rune = this.parentIcon.rune;
            this.effect = null;

            this.icon.UpdateWidget(this.rune);
            this.message.text = string.Format(Localization.Get("EquipRuneMessage"), this.rune.Master.name);
            // The escaped percent sign is printed as a literal and does not multiply by 100, so a
            // rate of 45 displays as "45%".
            this.rate.text = this.rune.equipRate.ToString("0\\%");

            // The colour is chosen by the first threshold the rate fits: 1 or less is red, up to
            // 30 is orange, up to 50 is yellow. Above 50 the label keeps its prefab colour.
            if (this.rune.equipRate <= 1)
            {
                this.rate.SetTextColor(TextViewSetting.FontColor.Red);
            }
            else if (this.rune.equipRate <= 30)
            {
                this.rate.SetTextColor(TextViewSetting.FontColor.GaugeOrange2);
            }
            else if (this.rune.equipRate <= 50)
            {
                this.rate.SetTextColor(TextViewSetting.FontColor.Yellow);
            }

            // ルーン装着費用の表示.
            this.lupi.text = rune.Master.lupi_equip.ToString("#,0");

            yield return 0;
        }

        public void OnClickEquipButton()
        {
            // EquipruneAsync disables this button, so a second tap during the request does
            // nothing.
            if (!this.closeDialogButton.buttonEnabled)
            {
                return;
            }

            Lupi.Execute(rune.Master.lupi_equip, Equiprune);
            // The lobby message is posted as soon as Lupi.Execute returns. It does not wait for
            // the equip result.
            if (Global.SceneManager.CurrentPanelIs<Controller.Quest.QuestLobbyPanelController>())
            {
                // クエストロビーの場合は専用メッセージを表示させる
                Controller.Quest.QuestLobbyPanelController panel = (Global.SceneManager.GetCurrentPanel()) as Controller.Quest.QuestLobbyPanelController;
                panel.PublishInstantMessage(string.Format(Localization.Get("UpdateEquipMarkyMessage"), Global.UserService.OwnUser.nickname));
            }
        }

        private IEnumerator Equiprune()
        {
            // The real work runs as its own coroutine that is not tied to this object, and this
            // wrapper ends at once.
            CoroutineWrapper.BeginCoroutine(this.EquipruneAsync());
            yield break;
        }

        private IEnumerator EquipruneAsync()
        {
            // Locks out the close button and, through the check in OnClickEquipButton, any repeat
            // of the equip.
            this.closeDialogButton.buttonEnabled = false;

            // 閉じるボタンを押せる段階まできた場合は閉じるボタンの挙動を反映させる
            this.onCloseStart = this.closeEvent_;

            // The equip request and the artifact reload run in sequence, so equipStatus and
            // equipRuneId below come from this request.
            yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestEquiprune(this.rune.artifact.artifactId, this.rune.slotId, this.rune.id));

            yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestList(true), this);
            var cacher = BattleServer.Shared.Logic.UserArtifactCacher.Instance();
            cacher.UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);

            Action<string> playSe;
            // The server status picks the effect and sound. An unexpected result goes through
            // PlaySE and every other case through PlaySystemSE. Any status other than unexpected
            // or success is treated as a failure.
            switch (Global.ArtifactService.equipStatus)
            {
                case ArtifactService.EquipRuneStatus.unexpected:
                    this.effect = unexpectedEffect;
                    this.effect_se= unexpectedSE;
                    playSe = SyAudio.PlaySE;
                    break;
                case ArtifactService.EquipRuneStatus.success:
                    this.effect = successEffect;
                    this.effect_se =successSE;
                    playSe = SyAudio.PlaySystemSE;
                    break;
                default:
                    this.effect = failedEffect;
                    this.effect_se = failedSE;
                    playSe = SyAudio.PlaySystemSE;
                    break;
            }

            // The local artifact's slot is updated to the rune id the server reported, which may
            // differ from the rune that was dropped.
            this.rune.artifact.rune[this.rune.slotId] = Global.ArtifactService.equipRuneId;
            var controller = this.GetParentController() as RuneMountDialogController;
            // Assumes the parent controller is a RuneMountDialogController, and waits for it to
            // rebuild before the dragged icon is destroyed.
            yield return CoroutineWrapper.BeginCoroutine(controller.Init(true, true), this);

            //削除してない状態で再読み込み
            NGUITools.Destroy(this.parentIcon.gameObject);
            this.xffectLoader.xffectParent = this.container.gameObject;

            playSe(this.effect_se);
            // The effect is offset from the container's local position. For example, a container
            // at (81, 80) gives a position of (77 − 10, −40 − 10) = (67, −50).
            this.xffectLoader.LoadEffect(this.effect, new Vector3(77 - this.container.transform.localPosition.x / 8.1f, -40 - this.container.transform.localPosition.y / 8.0f), new Vector3(0.12f, 0.13f));

            //末尾でクローズ
            this.Close(true);
        }

        public void RuneBackToParent()
        {
            // Runs the drag item's drop-failure callback, if one is set, before moving the item
            // back under its recorded parent.
            var runeDragDrop = this.parentIcon.GetComponent<NGUIUIDragDropItem>();
            if (runeDragDrop.onDropFailure != null)
            {
                runeDragDrop.onDropFailure(this.parentIcon.gameObject);
            }
            runeDragDrop.BackToParent(runeDragDrop.parent);
        }
    }
}
