/*
 * Shows the result of synthesizing a skill into an artifact: a title message, the artifact name
 * with a count suffix, and a list of its filled skill slots with the slot just filled highlighted.
 * Values go to the view through Dispatcher keys, and the close action comes from the request.
 */
using System;
using System.Collections;
using App.Model.Artifact;
using App.Util;
using App.View.Common;
using App.View.Status;
using BattleServer.Shared.Logic;
using System.Collections.Generic;
using UnityEngine;

namespace App.Controller.Status
{
	/// <summary>
	/// アーティファクト合成完了画面
	/// </summary>
	public class EquipmentSynthesizeCompleteController : DialogController
	{
		// タイトルメッセージに表示するメッセージ
		[SerializeField]
		TextView message;
		// スキル獲得情報リスト
		[SerializeField]
		ScrollView listView;


		public override IEnumerator OnLoad(ControllerRequest request)
		{
			Artifact baseArtifact = request.Get<Artifact>("baseArtifact");
			int slotIndex = request.Get<int>("slotIndex");
			bool isPreexist = request.Get<bool>("isPreexist"); // 既に獲得済み(10個目のスロットの場合)

			// スキルスロットモデル 名前、レアリティ
			Dispatcher.Set("baseArtifact", baseArtifact);

			// 合成名 + (スロット数)を作成
			int synthesisCount = Array.FindAll(baseArtifact.synthesis, (a) => { return a > 1; }).Length;
			string artifactName = baseArtifact.Master.GetNameForGender( baseArtifact.GetGender() );
			message.text = isPreexist ? Localization.Get("ArtifactSynthesizeCompletePreexist") : string.Format(Localization.Get("ArtifactSynthesizeCompleteMessage"), artifactName);
			Dispatcher.Set("baseArtifactName", synthesisCount > 0 ? string.Format("{0} [FFF600]+{1}[-]", artifactName, synthesisCount) : artifactName);

			// 閉じる処理を取得
			onCloseStart = request.Get<DialogController.OnCloseStart>("closeEvent");

			// 合成名リストを作成
			var synthesizeSkills = new List<SynthesizeSkill>();
			// Empty slots (id 0) are skipped, but the original index i is kept so it can be
			// matched against slotIndex.
			for (int i = 0; i < baseArtifact.synthesis.Length; i++) {
				int skillId = baseArtifact.synthesis[i];
				if (skillId == 0) {
					continue;
				}

				App.Model.Master.Skill skill = MasterCacher<SkillCacher, App.Model.Master.Skill>.Instance().FindMasterFromID(skillId);
				SynthesizeSkill model = new SynthesizeSkill(i, skill);
				synthesizeSkills.Add(model);
			}

			listView.UpdateView(synthesizeSkills);
			foreach (var child in listView.GetViews()) {
				var view = child as App.View.Status.SynthesizeCompleteChildView;
				// The slot just filled is shown in yellow and every other slot in white.
				if (view.index == slotIndex) {
					view.SetTextColor(TextViewSetting.FontColor.Yellow);
				} else {
					view.SetTextColor(TextViewSetting.FontColor.White);
				}
			}
			Dispatcher.Notify();
			yield return 0;
		}
    }
}
