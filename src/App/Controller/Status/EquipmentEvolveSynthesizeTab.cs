/*
 * Evolves an artifact by sacrificing another one that the user drags from a list into a drop
 * container. SetData wires the list's drag callbacks and fills the list with candidates.
 * OnDropSuccess stores the dropped icon and enables the evolve button, while OnDropFailure and the
 * onUnload handler set in OnLoad clear it again. The icon field is the shared state:
 * ArtifactEvolution, ArtifactEvolutionRun and ShowResultDialog all read it, so they depend on a
 * successful drop having happened.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.Util;
using BattleServer.Shared.Logic;
using App.Model.Artifact;
using UnityEngine;
using AppModelMaster = App.Model.Master;
using App.NGUI;
using App.View.Common;
using App.View.Status;
using App.View.ItemList;
using App.View.Common.Button;
using Holoville.HOTween;
using Sy.Util;

namespace App.Controller.Status
{
	public class EquipmentEvolveSynthesizeTab : EquipmentEvolveTab
	{
		[SerializeField]
		private ScrollView listView;
		[SerializeField]
		private TextView noEquipmentList;
		[SerializeField]
		private ButtonBase comboBoxButton;
		EquipmentIconView icon;
		SynthesizeDragDropContainer container;
		
		public override IEnumerator OnLoad (ControllerRequest request)
		{
			yield return CoroutineWrapper.BeginCoroutine(base.OnLoad (request));
			btnEvolution.buttonEnabled = false;
			// container is only known after a drop, so on the first load there is nothing to
			// reset.
			if(container != null) {
				container.SetContent(Localization.Get("EquipmentSelectMessage"));
			}
			comboBoxButton.buttonEnabled = false;
			
			// When the tab unloads, a placed icon is sent back to its parent so it is not left in
			// the container.
			onUnload = delegate {
				if(icon == null)
					return;
				NGUIUIDragDropItem iconDrag = icon.GetComponent <NGUIUIDragDropItem>();
				iconDrag.BackToParent(iconDrag.parent, null);
				icon = null;
			};
		}
		
		protected override IEnumerator SetData ()
		{
			listView.UpdateView();
			listView.onDropSetAnimation = OnDropSetAnimation;
			listView.onDropSuccess = OnDropSuccess;
			listView.onDropFailure = OnDropFailure;
			listView.validateSurface = ValidateSurface;
			listView.onContainerOver = OnContainerOver;
			listView.onContainerOut = OnContainerOut;
			
			List<Artifact> artifacts = new List<Artifact>();
			
			// Candidates are the other artifacts with the same master, followed by whatever
			// GetEvolveAlmighty returns for this artifact.
			artifacts.AddRange(Array.FindAll(Global.ArtifactService.artifacts, (Artifact a) => { return a.artifactMasterId == artifact.artifactMasterId && a.artifactId != artifact.artifactId; }));
			artifacts.AddRange(artifact.GetEvolveAlmighty(Global.ArtifactService.artifacts));
			
			listView.UpdateView(artifacts);
			noEquipmentList.gameObject.SetActive(artifacts.Count == 0);
			
			dispatcher.Set("ArtifactNum", string.Format("{0}/{1}", Global.ArtifactService.artifacts.Length, Global.UserService.OwnUser.privacyData.max_af_num));
			yield return CoroutineWrapper.BeginCoroutine(base.SetData());
		}
		
		protected override int GetEvolveLupi()
		{
			return AppModelMaster.Artifact.GetEvolveSynthesizeLupi(artifact.Master.rarity + 1, toArtifact.Master.rarity);
		}

		protected void ArtifactEvolution ()
		{
			string title = "EquipEvolveConfirmTitle";
			string message = string.Empty;
			
			Artifact destroyArtifact = icon.GetArtifact();
			// The first check passes the current job id and the second passes 0. Each one picks
			// its own warning, and when neither applies, evolution starts without a dialog.
			if(destroyArtifact.isUsed(Global.UserService.OwnUser.status.jobs, Global.UserService.OwnUser.job_id))
				message = "EquipSynthesizeUsingConfirmText";
			else if(destroyArtifact.isUsed(Global.UserService.OwnUser.status.jobs, 0))
				message = "EquipSynthesizeOtherConfirmText";
			
			// The dialog's callback must return an IEnumerator, so an empty one is returned after
			// evolution is started.
			if(string.IsNullOrEmpty(message))
				base.ArtifactEvolution();
			else
				CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(title, message, "ok", "Cancel", () => { base.ArtifactEvolution(); return new ArrayList().GetEnumerator(); }, true));
		}
		
		protected override IEnumerator ArtifactEvolutionRun ()
		{
			btnEvolution.buttonEnabled = false;
			// Dragging is disabled so the sacrificed icon cannot be moved out while the request
			// runs.
			icon.GetComponent <UIDragDropItem>().enabled = false;
			TabsEnabled(false);
			
			parentController.usedArtifacts.Add(icon.GetArtifact ());
			
			yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestEvolveBySynthesize(artifact.artifactId, new int[]{icon.GetArtifact().artifactId}), this);
			
			yield return CoroutineWrapper.BeginCoroutine(base.ArtifactEvolutionRun(), this);
		}
		
		protected override void ShowResultDialog ()
		{
			UIWidget iconWidget = icon.GetComponent <UIWidget>();
			
			// Fades the sacrificed icon out over 0.8 seconds. The null check covers the case where
			// icon is cleared before the fade ends.
			HOTween.To(iconWidget, 0.8f, new TweenParms().Prop("alpha", 0).OnComplete(delegate() {
				if(icon != null)
					Destroy(icon.gameObject);
			}));
			base.ShowResultDialog();
		}
		
		private void OnDropSetAnimation (GameObject obj, UIDragDropContainer container)
		{
			// After a 0.1 second delay, the dropped icon snaps to the container's centre at normal
			// scale over 0.05 seconds.
			HOTween.To(obj.transform, 0.05f, new TweenParms()
				.Delay(0.1f)
				.Prop("localScale", Vector3.one)
				.Prop("localPosition", Vector3.zero)
				.Ease(EaseType.Linear)
			);
		}
		
		private void OnContainerOver (GameObject obj, UIDragDropContainer container)
		{
			EquipmentIconView equipmentView = container.GetComponentInChildren<EquipmentIconView>();
			// No highlight is shown when the container already holds an icon.
			if(equipmentView != null) return;
			
			SpriteView effect = container.transform.FindChild ("Effect").GetComponent<SpriteView>();
			effect.alpha = 1f;
			effect.gameObject.SetActive(true);
		}

		private void OnContainerOut (GameObject obj, UIDragDropContainer container)
		{
			SpriteView effect = container.transform.FindChild ("Effect").GetComponent<SpriteView>();
			effect.alpha = 0f;
			effect.gameObject.SetActive(false);
		}
		
		private bool ValidateSurface (UIDragDropContainer container, UIDragDropItem artifact)
		{
			if(container == null || artifact == null) return false;
			
			EquipmentIconView equipmentView = container.GetComponentInChildren<EquipmentIconView>();
			// Only an empty container accepts a drop, so at most one artifact is sacrificed.
			if(equipmentView != null) return false;
			
			return true;
		}
		
		private void OnDropSuccess (GameObject obj, UIDragDropContainer container)
		{
			OnContainerOut(obj, container);
			
			icon = obj.GetComponent <EquipmentIconView>();
			Artifact iconArtifact = icon.GetArtifact();
			
			// An icon that cannot be equipped, or a base artifact that cannot evolve, is returned
			// to the list and not kept.
			if(icon.CanEquip == false || artifact.Master.IsEvolve == false) {
				// 進化できないアイテム
				icon.GetComponent <NGUIUIDragDropItem>().BackToParent (listView.transform, container);
				icon = null;
				return;
			}
			
			icon.ShowLevel = false;
			string name = iconArtifact.Master.GetNameForGender(Global.UserService.OwnUser.avatar.gender) + "\n" + iconArtifact.levelLabel;
			// Kept so that OnLoad and OnDropFailure can reset the container's text later.
			this.container = (object)container as SynthesizeDragDropContainer;
			this.container.SetContent(name);
			
			// 進化ボタンを押せるようにする
			btnEvolution.buttonEnabled = true;
		}
		
		private void OnDropFailure (GameObject obj)
		{
			// 元の位置に戻っていった
			EquipmentIconView iconView = obj.GetComponent <EquipmentIconView>();
			iconView.ShowLevel = true;
			
			// Only the icon currently in the container resets the selection. Other icons returning
			// to the list change nothing.
			if(icon != null && iconView.GetArtifact().artifactId == icon.GetArtifact().artifactId) {
				// 錬金 → 外す操作をしたら戻す処理を行う
				icon = null;
				btnEvolution.buttonEnabled = false;
				container.SetContent(Localization.Get("EquipmentSelectMessage"));
			}
		}
		
		private void InitIcon(object obj)
		{
			EquipmentIconView icon = obj as EquipmentIconView;
			Artifact iconArtifact = icon.GetArtifact();
			icon.CanEquip = true;
			
			// Every icon starts out equippable. A real artifact other than the one being evolved
			// shows its level and is equippable only when it is unlocked.
			if(iconArtifact.artifactId != 0 && iconArtifact.artifactId != artifact.artifactId) {
				icon.ShowLevel = true;
				icon.CanEquip = !iconArtifact.isLock;
			}
		}
	}
}
