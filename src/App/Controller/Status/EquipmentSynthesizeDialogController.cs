/*
 * Builds the panel for synthesizing skills into a base equipment item. OnLoad creates one slot
 * widget for each entry in the base item's synthesis array. It then fetches the owned items and
 * lists the candidates: items with the same master id other than the base itself, plus whatever
 * GetEvolveAlmighty returns. Dropping a candidate on a slot runs OnDropSuccess, which either sends
 * a non-equippable icon back to the list or opens the synthesize confirm dialog for that slot.
 * After a synthesis, UpdateArtifact refreshes the slots by child index and UpdateListView
 * refetches the candidates. The close callback from the request is held back until a drop's
 * confirm flow restores it.
 */
namespace App.Controller.Status
{
	using Skill = App.Model.Master.Skill;
	using App.Model;
	using App.Model.Artifact;
	using App.Model.Master;
	using App.Model.Users;
	using App.NGUI;
	using App.Util;
	using App.View.Common;
	using App.View.Common.Button;
	using App.View.Status;
	using BattleServer.Shared.Logic;
	using Sy.Util;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using Artifact = App.Model.Artifact.Artifact;
	
	/// <summary>装備錬成パネルコントローラ</summary>
	public class EquipmentSynthesizeDialogController : BaseExpansionController
	{
		/* UnityEditor上から設定 */
		[SerializeField]
		private SynthesizeDetailedConfirmController confirmDialog = null;
		[SerializeField]
		private ScrollView listView = null;
		[SerializeField]
		private UIGrid skillListView = null;
		[SerializeField]
		private EquipmentSynthesizeContainerView equipmentSynthesizeContainer = null;
		[SerializeField]
		private ButtonBase comboBoxButton = null;
		[SerializeField]
		private TextView noEquipmentList = null;
		[SerializeField]
		private TextView title = null;
		[SerializeField]
		private NGUIUIScrollView scrollBar = null;
			
		/// <summary>
		/// Reset to an empty list on every OnLoad.
		/// </summary>
		[HideInInspector]
		public List<Artifact> usedArtifacts;
		
		/// <summary>
		/// Close callback passed in as "closeEvent". It is held here while onCloseStart is cleared,
		/// and the OnRequest callback built in OnDropSuccess gives it back to onCloseStart.
		/// </summary>
		DialogController.OnCloseStart closeEvent_;
		/// <summary>ベース装備</summary>
		private Artifact baseArtifact;
		
		/// <summary>ダイアログロード前処理</summary>
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			usedArtifacts = new List<Artifact>();

			// Clearing onCloseStart means closing this panel runs no callback until a drop's
			// confirm flow restores closeEvent_.
			this.onCloseStart = null;
			this.closeEvent_ = request.Get<DialogController.OnCloseStart>("closeEvent");

			baseArtifact = request.Get<Artifact>("artifact");
			// Anima items get their own title key; every other type uses the artifact title.
			bool isAnima = baseArtifact.Master.type == App.Model.Master.Artifact.Type.anima;
			this.title.text = Localization.Get(isAnima ? "AnimaSynthesizeTitle" : "ArtifactSynthesizeTitle");

			// リストアイテムの初期化
			foreach (Transform t in skillListView.transform) {
				UnityEngine.Object.Destroy(t.gameObject);
			}
			// Destroy only takes effect at the end of the frame, so the old slots are detached
			// here to make childCount and GetChild indices start from zero for the new slots.
			this.skillListView.transform.DetachChildren();

			// Slot i mirrors synthesis[i]. An id of 0 means an empty slot, so the skill stays
			// null, and only a positive id passes the base item to the slot model.
			for (int i = 0; i < baseArtifact.synthesis.Length; i++) {
				int skillId = baseArtifact.synthesis[i];
				Skill skill = null;
				if (skillId != 0) {
					skill = MasterCacher<SkillCacher, Skill>.Instance().FindMasterFromID(skillId);
				}
				SynthesizeSkill syntheModel = new SynthesizeSkill(i, skill, skillId > 0 ? baseArtifact : null);
				EquipmentSynthesizeContainerView containerView = 
					Instantiate(this.equipmentSynthesizeContainer) as EquipmentSynthesizeContainerView;

				containerView.transform.parent = skillListView.transform;
				containerView.transform.localScale = Vector3.one;
				// The child is counted after reparenting, so the names are 1-based: the first slot
				// is "1", the second "2".
				containerView.name = skillListView.transform.childCount.ToString();
				containerView.UpdateWidget(syntheModel);

				// UIGrid に登録
				skillListView.AddChild(containerView.transform);
			}

			// 装備一覧を作成する
			yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestList());

			// 装備をキャッシングしておく
			UserArtifactCacher.Instance().UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);
			List<Artifact> artifacts = new List<Artifact>();
			// Keeps items sharing the base's master id but not the base itself; with three owned
			// copies of one master, the other two become candidates.
			artifacts.AddRange(Array.FindAll(Global.ArtifactService.artifacts, (a) => { return a.artifactMasterId == baseArtifact.artifactMasterId && a.artifactId != baseArtifact.artifactId; }));
			artifacts.AddRange(baseArtifact.GetEvolveAlmighty(Global.ArtifactService.artifacts));

			// リストビュー
			this.listView.onDropSuccess = this.OnDropSuccess;
			this.listView.onContainerOver = this.OnContainerOver;
			this.listView.onContainerOut = this.OnContainerOut;
			this.listView.UpdateView(artifacts);
			// The empty-list label shows only when there are no candidates at all.
			noEquipmentList.gameObject.SetActive(artifacts.Count == 0);

			scrollBar.ForceUpdateHorizontalScrollBar();

			// リストアイテムのレベルを表示する
			EquipmentIconView[] icon = listView.GetComponentsInChildren<EquipmentIconView>();
			// Turns on the level display for each icon that UpdateView created.
			foreach (EquipmentIconView v in icon)
			{
				v.ShowLevel = true;
				baseArtifact = UserArtifactCacher.Instance().FindFromID(baseArtifact.artifactId);
			}

			// Header shows owned count over the user's limit, e.g. "45/100".
			dispatcher.Set("ArtifactNum", string.Format("{0}/{1}", Global.ArtifactService.artifacts.Length, Global.UserService.OwnUser.privacyData.max_af_num));
			dispatcher.Notify();

			comboBoxButton.buttonEnabled = false;
		}

		/// <summary>詳細ダイアログを表示します</summary>
		public void ShowDetailed(EquipmentIconView icon)
		{
			// If the detail dialog is already open it is re-initialized with the new icon instead
			// of being loaded a second time.
			if (this.confirmDialog.gameObject.activeSelf) {
				this.confirmDialog.Init(icon);
			} else {
				ControllerRequest request = ControllerRequest.Create("icon", icon);
				Global.SceneManager.LoadDialog(this.confirmDialog, request, false);
			}
		}

		/// <summary>BaseIconのクリックイベントで入ってくる</summary>
		public void OnClickIcon(object obj)
		{
			EquipmentIconView icon = obj as EquipmentIconView;
			// Clicks are ignored while the panel's close button is disabled.
			if (!this.closeDialogButton.buttonEnabled) {
				return;
			}
			
			// Only icons carrying a drag-drop component open the detail dialog.
			NGUIUIDragDropItem drag_drop_item = icon.GetComponent<NGUIUIDragDropItem>();
			if(drag_drop_item != null) {
				ShowDetailed(icon);
			}
		}

		/// <summary>
		/// 装備の更新
		/// </summary>
		/// <param name='artifact'>装備データ</param>
		public void UpdateArtifact(Artifact artifact)
		{
			// Slot i is child i of skillListView, so this needs the slots built by OnLoad and a
			// synthesis array of the same length. Unlike OnLoad, it looks up id 0 too and always
			// passes the base item.
			this.baseArtifact = artifact;
			for (int i = 0; i < baseArtifact.synthesis.Length; i++) {
				Skill skill = MasterCacher<SkillCacher, Skill>.Instance().FindMasterFromID(baseArtifact.synthesis[i]);
				EquipmentSynthesizeContainerView containerView = skillListView.GetChild(i).GetComponent<EquipmentSynthesizeContainerView>();
				containerView.UpdateWidget(new SynthesizeSkill(i, skill, this.baseArtifact));
			}
		}

		/// <summary>
		/// 装備一覧のアイコンにレベルを表示する
		/// </summary>
		private void ArtifactsLevelShow()
		{
			EquipmentIconView[] icon = listView.GetComponentsInChildren<EquipmentIconView>();
			foreach (EquipmentIconView v in icon)
			{
				v.ShowLevel = true;
			}
		}

		/// <summary>
		/// リストビューを更新する
		/// </summary>
		public IEnumerator UpdateListView()
		{
			// 装備一覧を作成する
			yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestList());

			// 装備をキャッシュしておく
			UserArtifactCacher.Instance().UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);
			// Same candidate filter as OnLoad; the drag callbacks and the empty label are not
			// touched here.
			List<Artifact> artifacts = new List<Artifact>();
			artifacts.AddRange(Array.FindAll(Global.ArtifactService.artifacts, (a) => { return a.artifactMasterId == baseArtifact.artifactMasterId && a.artifactId != baseArtifact.artifactId; }));
			artifacts.AddRange(baseArtifact.GetEvolveAlmighty(Global.ArtifactService.artifacts));

			// リストビュー
			this.listView.UpdateView(artifacts);

			// 装備一覧のアイコンにレベルを表示する
			ArtifactsLevelShow();
		}
		
		private void OnContainerOver(GameObject obj, UIDragDropContainer container)
		{
			// The highlight is the sprite on the container's child named "Effect"; hovering makes
			// it fully visible.
			SpriteView effectView = container.transform.FindChild("Effect")
				.GetComponent<SpriteView>();

			effectView.alpha = 1.0f;
			effectView.gameObject.SetActive(true);
		}
		
		private void OnContainerOut(GameObject obj, UIDragDropContainer container)
		{
			SpriteView effectView = container.transform.FindChild("Effect")
				.GetComponent<SpriteView>();

			effectView.alpha = 0f;
			effectView.gameObject.SetActive(false);
		}

		/// <summary>
		/// ドロップ成功のイベント
		/// </summary>
		/// <param name="obj">ドラッグしたオブジェクト</param>
		/// <param name="container">ドロップしたコンテナ</param>
		private void OnDropSuccess(GameObject obj, UIDragDropContainer container)
		{
			SyAudio.PlaySystemSE("sys_shortfit");
			
			// Closes the detail dialog so it does not stay open under the confirm flow.
			this.confirmDialog.Close();
			
			// A drop ends the hover, so the slot highlight is cleared first.
			this.OnContainerOut(obj, container);

			EquipmentIconView icon = obj.GetComponent<EquipmentIconView>();

			// 装備不可能装備の場合
			if (!icon.CanEquip) {
				// A non-equippable icon is returned to the list. The list is then rebuilt,
				// scrolled to the model of its first view, and the levels are shown again.
				icon.GetComponent<NGUIUIDragDropItem>().BackToParent(listView.transform, container);

				ModelBase model = listView.GetViews()[0].model;
				int index = listView.GetModels().IndexOf(model);
				listView.UpdateView(listView.GetModels(), false, index);

				// リストアイテムのレベルを表示する
				ArtifactsLevelShow();
				return;
			}

			EquipmentSynthesizeContainerView containerView = container.GetComponentInParent<EquipmentSynthesizeContainerView>();
			// The drag item's original parent is passed on so the confirm dialog can put the icon
			// back.
			Transform parent = icon.GetComponent<NGUIUIDragDropItem>().parent;
			
			// Run by the confirm flow: restores the close callback, re-enables clicks on the icon
			// and updates the empty label from the views left in the list.
			DialogController.OnCloseStart OnRequest = () => {
				this.onCloseStart = closeEvent_;
				icon.clickEnabled = true;
				noEquipmentList.gameObject.SetActive(listView.GetViews().Length == 0);
			};
			
			ControllerRequest request = ControllerRequest.Create(
				"baseArtifact", this.baseArtifact,
				"icon", icon,
				"itemParent", parent,
				"container", containerView,
				"onRequest", OnRequest);
			
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.EquipmentSynthesizeConfirmDialog, request), this);
		}
		
		/// <summary>
		/// リストアイテムの初期化
		/// </summary>
		private void InitIcon(object obj)
		{
			// Locked items are marked not equippable, which OnDropSuccess then rejects.
			EquipmentIconView v = obj as EquipmentIconView;
			v.CanEquip = !v.GetArtifact().isLock;
		}
	}
}
