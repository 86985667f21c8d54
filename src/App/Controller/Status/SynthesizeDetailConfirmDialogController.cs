/*
 * Shows every synthesize skill available for one artifact in a scrolling list. OnLoad asks the
 * artifact service for the synthesize data, maps the resulting skill ids to master entries and
 * fills the list. A separate coroutine then resets the scroll bar one frame later.
 */
using System.Collections;
using System.Collections.Generic;
using App.Model.Master;
using App.Model.Users;
using App.Util;
using App.View.Common;
using UnityEngine;
using Skill = App.Model.Master.Skill;

namespace App.Controller.Status
{
    /// <summary>
    /// 祝福一覧ダイアログのコントローラー
    /// </summary>
    public class SynthesizeDetailConfirmDialogController : DialogController
    {
        /// <summary>
        /// リストView
        /// </summary>
        [UnityEngine.SerializeField]
        private App.View.Common.ScrollView listView;

        /// <summary>
        /// スクロールバー
        /// </summary>
        [UnityEngine.SerializeField]
        private App.NGUI.NGUIUIScrollView scrollBar;

        /// <summary>
        /// アーティファクト
        /// </summary>
        private App.Model.Artifact.Artifact artifact;

        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <param name="request">リクエスト内容</param>
        /// <returns>null</returns>
        public override IEnumerator OnLoad(ControllerRequest request)
        {
            this.artifact = request.Get<App.Model.Artifact.Artifact>("artifact");
            // The service stores the returned ids in synthesizeSkillIds, which the next line
            // reads, so this call has to finish first.
            yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestAllSynthesizes(this.artifact.artifactMasterId, 0, 0));

            var masterList = ArtifactManager.GetSynthesizeSkills(Global.ArtifactService.synthesizeSkillIds);

            this.listView.UpdateView(masterList, false, 0);
            // Started without waiting, so OnLoad returns while the scroll bar reset is still
            // pending.
            CoroutineWrapper.BeginCoroutine(this.ResetScrollBar());
        }

        /// <summary>
        /// スクロールバーを再初期化する
        /// </summary>
        /// <returns>Null</returns>
        private IEnumerator ResetScrollBar()
        {
            // The reset waits until the end of the frame so it measures the list after UpdateView
            // has laid it out.
            yield return new WaitForEndOfFrame();

            // The bar is forced to the top, and then the scroll view position is reset to match.
            this.scrollBar.ForceUpdateVerticalScrollBar(0.0f);
            this.scrollBar.ResetPosition();
        }
    }
}
