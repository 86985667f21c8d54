/*
 * Confirms synthesizing one artifact, dragged in as an icon, into a slot of a base artifact.
 * OnLoad reads the base artifact, icon, original parent, slot container and a callback from the
 * request, publishes names and cost, then fetches the skills that slot can gain.
 * OnClickSynthesizeButton pays the cost through ArtifactSynthesize, which sends the request,
 * refreshes data, plays a skippable effect and opens the result dialog. Until a synthesis
 * finishes, closing puts the icon back via IconBackToParent; the result dialog's closeEvent then
 * swaps in onRequest. closeDialogButton's enabled state also guards against starting a synthesis
 * twice.
 */
using System;
using System.Collections;
using App.Model;
using App.Model.Artifact;
using App.NGUI;
using App.Util;
using App.View;
using App.View.Common;
using App.View.Common.Button;
using App.View.Status;
using BattleServer.Shared.Logic;
using UnityEngine;
using System.Collections.Generic;

namespace App.Controller.Status
{
    /// <summary>
    /// 鍛錬院(アーティファクト合成)のコントローラ
    /// </summary>
    public class EquipmentSynthesizeConfirmController : DialogController
    {
        // エフェクトとSEにつけられた名前
        const string successEffect = "ui_accessary_enhancement"; // 成功(合成ボタンを押した)エフェクト
        const string successSE = "sys_runesuccess"; // 成功(合成ボタンを押した)SE

        // エフェクトローダー
        [SerializeField]
        XffectLoaderOnNgui xffectLoader;
        // タイトルメッセージに表示するメッセージ
        [SerializeField]
        TextView message;
        // 獲得可能スキルリスト
        [SerializeField]
        ScrollView listView;

        /// <summary>
        /// baseArtifact receives the skill; useArtifact is the one consumed, taken from the dragged
        /// icon.
        /// </summary>
        Artifact baseArtifact;
        Artifact useArtifact;

        EquipmentIconView icon; // 合成に使用するアイコン
        Transform itemParent; // 元の親
        EquipmentSynthesizeContainerView container; // スロット表示

        /// <summary>
        /// Becomes the close action only after a synthesis, through the closeEvent passed to the
        /// result dialog.
        /// </summary>
        DialogController.OnCloseStart onRequest; // エフェクトが終わったあとコールバック

        /// <summary>
        /// The target slot, taken from the container the icon was dropped on.
        /// </summary>
        int slotIndex;

        /// <summary>
        /// Set by OnCLickSkip to end the effect wait early.
        /// </summary>
        bool effectSkip;


        public override IEnumerator OnLoad(ControllerRequest request)
        {
            baseArtifact = request.Get<Artifact>("baseArtifact");
            icon = request.Get<EquipmentIconView>("icon");
            onRequest = request.Get<DialogController.OnCloseStart>("onRequest");
            itemParent = request.Get<Transform>("itemParent");

            useArtifact = icon.GetArtifact();

            container = request.Get<EquipmentSynthesizeContainerView>("container");
            slotIndex = container.index;

            message.text = string.Format(Localization.Get("ArtifactSynthesizeConfirmMessage"), baseArtifact.Master.GetNameForGender(baseArtifact.GetGender()));
            Dispatcher.Set("baseArtifact", baseArtifact);
            Dispatcher.Set("useArtifact", useArtifact);

            Dispatcher.Set("lupi", Global.UserService.OwnUser.lupi);
            // The cost depends on the base artifact's level and its master rarity.
            Dispatcher.Set("need_lupi", App.Model.Master.Artifact.GetSynthesizeLupi(baseArtifact.level, baseArtifact.Master.rarity));

            // 合成名 + (スロット数)を作成
            int synthesisCount = Array.FindAll(baseArtifact.synthesis, (a) => { return a > 1; }).Length;
            string artifactName = baseArtifact.Master.GetNameForGender(baseArtifact.GetGender());
            Dispatcher.Set("baseArtifactName", synthesisCount > 0 ? string.Format("{0} +{1}", artifactName, synthesisCount) : artifactName);
            synthesisCount = Array.FindAll(useArtifact.synthesis, (a) => { return a > 1; }).Length;
            artifactName = useArtifact.Master.GetNameForGender(useArtifact.GetGender());
            Dispatcher.Set("useArtifactName", synthesisCount > 0 ? string.Format("{0} +{1}", artifactName, synthesisCount) : artifactName);

            // By default closing returns the dragged icon to its container.
            onCloseStart = new DialogController.OnCloseStart(IconBackToParent);

            Dispatcher.Notify();

            yield return CoroutineWrapper.BeginCoroutine(ShowSynthesizes());
        }

        // 獲得可能スキルを取得して表示
        IEnumerator ShowSynthesizes()
        {
            // The service fills synthesizeSkillIds, which is read right after the request
            // finishes.
            yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestAllSynthesizes(baseArtifact.artifactMasterId, baseArtifact.artifactId, slotIndex));

            var skills = ArtifactManager.GetSynthesizeSkills(Global.ArtifactService.synthesizeSkillIds);
            listView.UpdateView(skills);
        }

        #region Button Event
        /// <summary>
        /// 合成ボタンが押されたイベントハンドラ
        /// </summary>
        public void OnClickSynthesizeButton()
        {
            // The button is disabled while a synthesis runs, so further clicks are ignored.
            if (!closeDialogButton.buttonEnabled) {
                return;
            }

            // An extra confirmation is shown when the consumed artifact has synthesized skills or
            // isUsed reports it for the user's jobs.
            bool isEquip = Array.FindAll(useArtifact.synthesis, (a) => { return a > 1; }).Length > 0;
            if (!isEquip) {
                isEquip = useArtifact.isUsed(Global.UserService.OwnUser.status.jobs, 0);
            }

            if (isEquip) {
                CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog("", "SynthesizeConfirmMessage", "ok", "Cancel", () => {
                    // The callback returns an empty enumerator, so the confirm dialog has nothing
                    // to wait on.
                    Lupi.Execute(App.Model.Master.Artifact.GetSynthesizeLupi(baseArtifact.level, baseArtifact.Master.rarity), ArtifactSynthesize);
                    return new ArrayList().GetEnumerator();
                }), this);
            }
            else {
                Lupi.Execute(App.Model.Master.Artifact.GetSynthesizeLupi(baseArtifact.level, baseArtifact.Master.rarity), ArtifactSynthesize);
            }
        }

        IEnumerator ArtifactSynthesize()
        {
            if (!closeDialogButton.buttonEnabled) {
                yield break;
            }

            // Disabled before the first yield so a second call hits the guard above.
            closeDialogButton.buttonEnabled = false;

            // Read before the request, while the slot still holds its old value; nonzero means the
            // slot was already filled.
            bool isUpdate = baseArtifact.synthesis[slotIndex] != 0; // 10番目のスロットか(10番目の場合は特殊な表示処理が必要)

            // サーバーに合成リクエストを送信
            yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestSynthesize(baseArtifact.artifactId, slotIndex, useArtifact.artifactId));

            // 鍛錬院(アーティファクト合成)の親を探す
            EquipmentSynthesizeDialogController parent = Global.SceneManager.FindDialog(SceneManager.Prefabs.EquipmentSynthesizeDialog) as EquipmentSynthesizeDialogController;

            // Only when an empty slot was filled is the artifact list reloaded and the base
            // artifact re-read from the cache, then passed to the parent dialog.
            if (!isUpdate) {
                // 再取得を行う
                yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestList(true), this);
                UserArtifactCacher.Instance().UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);
                baseArtifact = UserArtifactCacher.Instance().FindFromID(baseArtifact.artifactId);

                parent.UpdateArtifact(baseArtifact);
            }

            yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true));

            // ルビ更新
            HeaderManager.DispatcherNotify();

            // 使用したアーティファクトを対象から外す
            EquipmentSynthesizeDialogController synthesizeDialog = Global.SceneManager.FindDialog(SceneManager.Prefabs.EquipmentSynthesizeDialog) as EquipmentSynthesizeDialogController;
            // Adds the consumed artifact to the parent dialog's usedArtifacts.
            synthesizeDialog.usedArtifacts.Add(useArtifact);

            // SEを再生
            Sy.Util.SyAudio.PlaySystemSE(successSE);
            // エフェクトを再生
            xffectLoader.LoadEffect(successEffect, new Vector3(29, -2, 0), new Vector3(0.1f, 0.1f));

            // エフェクト読み込み待ち
            while (xffectLoader.GetXffectComponent() == null) {
                yield return 0;
            }
            // A full-screen collider with a ControllerEventButton turns any tap into a call to the
            // method named below, which must match OnCLickSkip exactly.
            BoxCollider collider = gameObject.AddComponent<BoxCollider>();
            collider.size = new Vector3(Screen.width, Screen.height, 0.0f);
            collider.center = new Vector3(0.0f, 0.0f, 0.0f);
            ControllerEventButton btn = gameObject.AddComponent<ControllerEventButton>();

            btn.MethodName = "OnCLickSkip";

            effectSkip = false;

            // エフェクト再生
            // 0.1秒おきにエフェクトの終了を監視する
            DateTime startDt = DateTime.Now;
            // Polls every 0.1 s until the user skips or 3000 ms pass; with no tap the effect runs
            // about 3 s.
            while (true) {
                DateTime endDt = DateTime.Now;
                TimeSpan ts = endDt - startDt;
                if (effectSkip || ts.TotalMilliseconds > 3000) {
                    break;
                }
                yield return new WaitForSeconds(0.1f);
            }

            Destroy(xffectLoader.GetXffectComponent());

            Destroy(collider);
            Destroy(btn);

            // 選んだアーティファクトを削除
            Destroy(icon.gameObject);

            // Passed to the result dialog: it swaps in onRequest so closing no longer tries to
            // return the destroyed icon.
            DialogController.OnCloseStart closeEvent = () => {
                onCloseStart = onRequest;
                Close(true);
            };

            ControllerRequest request = ControllerRequest.Create(
                "baseArtifact", baseArtifact,
                "slotIndex", slotIndex,
                "closeEvent", closeEvent,
                "isUpdate", isUpdate // 10番目のスロットかどうか(10番目の場合は特殊な表示処理が必要)
                );

            // ダイアログを呼び出す
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.EquipmentSynthesizeSelectDialog,
                request), this);

            // 合成スキルリストを更新
            CoroutineWrapper.BeginCoroutine(parent.UpdateListView(), this);
        }

        // アーティファクトのコンテナにアーティファクトのアイコンを戻す
        public void IconBackToParent()
        {
            // Runs the drop-failure callback, if set, on the icon, then moves the drag item back
            // under its original parent.
            NGUIUIDragDropItem component = container.GetComponentInChildren<NGUIUIDragDropItem>();
            if (component.onDropFailure != null) {
                component.onDropFailure(icon.gameObject);
            }
            component.BackToParent(itemParent, null, false);
        }
        #endregion

        #region Xffect Event 
        /// <summary>
        /// エフェクトのスキップを受け取るところ
        /// </summary>
        public void OnCLickSkip()
        {
            // Read by the polling loop in ArtifactSynthesize.
            effectSkip = true;
        }
        #endregion

    }
}
