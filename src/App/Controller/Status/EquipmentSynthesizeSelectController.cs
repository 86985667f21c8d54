/*
 * Handles the step after a synthesis where the user keeps the slot's existing skill or takes the
 * new one named by Global.ArtifactService.synthesizeSkillId. OnLoad reads the base item and slot
 * index from the request, and goes straight to the complete dialog when "isUpdate" is false. An
 * icon named "PreexistIcon" flags isPreexist and forwards. Any other icon runs SelectNewlyIcon,
 * which sends the choice to the server, refetches and recaches the item list, and refreshes the
 * slots of the parent synthesize panel. It then opens the complete dialog. In every path the same
 * request object gets any new keys and is passed on to the complete dialog.
 */
namespace App.Controller.Status
{
	using Skill = App.Model.Master.Skill;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using App.Controller.Status;
	using App.Model;
	using App.Model.Artifact;
	using App.Model.Master;
	using App.Model.Users;
	using App.Util;
	using App.View.Common;
	using App.View.Status;
	using BattleServer.Shared.Logic;
	using Holoville.HOTween;
	using Sy.Util;
	using Artifact = App.Model.Artifact.Artifact;
	
	/// <summary>装備錬成スキル選択ダイアログコントローラ</summary>
	public class EquipmentSynthesizeSelectController : DialogController
	{
		/* UnityEditor上から設定 */
		[SerializeField]
		private TextView message = null;
		[SerializeField]
		private TextView nameFrom = null;
		[SerializeField]
		private TextView nameTo = null;
		
		/// <summary>
		/// Kept so the request can be forwarded, with added keys, to the complete dialog.
		/// </summary>
		private ControllerRequest request;
		private Artifact baseArtifact;
		private int slotIndex;
		private Skill skill;
		
		/// <summary>ダイアログロード前処理</summary>
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			this.request = request;
			this.baseArtifact = request.Get<Artifact>("baseArtifact");
			this.slotIndex = request.Get<int>("slotIndex");
			bool isUpdate = request.Get<bool>("isUpdate");
			
			// 更新でない場合は完了ダイアログを表示
			if (!isUpdate) {
				// Called with no target, this stops every running tween before switching dialogs.
				HOTween.Kill();
				CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.EquipmentSynthesizeCompleteDialog, request), this);
				this.Close();
				yield break;
			}
			
			Dispatcher.Set("artifact", this.baseArtifact);
			Dispatcher.Notify();
			
			// baseSkill is the skill now in the slot and skill is the newly offered one; they fill
			// the from and to names.
			Skill baseSkill = MasterCacher<SkillCacher, Skill>.Instance().FindMasterFromID(this.baseArtifact.synthesis[this.slotIndex]);
			this.skill = MasterCacher<SkillCacher, Skill>.Instance().FindMasterFromID(Global.ArtifactService.synthesizeSkillId);
			this.message.text = string.Format(Localization.Get("ArtifactSynthesizeSelectMessage"), skill.name);
			this.nameFrom.text = baseSkill.name;
			this.nameTo.text = skill.name;
		}

		/// <summary>装備アイコンクリック</summary>
		/// <param name="obj">装備アイコンのオブジェクト</param>
		private void OnClickIcon(object obj)
		{
			EquipmentIconView icon = obj as EquipmentIconView;
			
			// The icon's object name decides which choice was made.
			if (icon.name == "PreexistIcon") {
				request.Set("isPreexist", true);
				CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.EquipmentSynthesizeCompleteDialog, request), this);
				this.Close();
			} else {
				CoroutineWrapper.BeginCoroutine(this.SelectNewlyIcon());
			}
		}

		/// <summary>新しいスキルを選択した時の処理</summary>
		private IEnumerator SelectNewlyIcon()
		{
			// スキル獲得処理
			yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestSelectSynthesize(this.baseArtifact.artifactId, this.slotIndex, this.skill.id));
			
			// DBの装備情報を更新
			yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestList(), this);
			
			// Cacheの装備情報を更新
			UserArtifactCacher.Instance().UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);

			// 装備情報の更新
			this.baseArtifact = UserArtifactCacher.Instance().FindFromID(this.baseArtifact.artifactId);
			// The open synthesize panel is found through the scene manager, and its slots are
			// redrawn from the refreshed item.
			EquipmentSynthesizeDialogController parent = (EquipmentSynthesizeDialogController)Global.SceneManager.FindDialog(SceneManager.Prefabs.EquipmentSynthesizeDialog);
			parent.UpdateArtifact(this.baseArtifact);
			
			// The complete dialog gets the refreshed item instead of the one read in OnLoad.
			request.Set("baseArtifact", this.baseArtifact);
			
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.EquipmentSynthesizeCompleteDialog, request), this);
			
			// ダイアログクローズ
			this.Close();
		}
	}
}
