/*
 * Opens the evolve dialog for one artifact and chooses its starting tab. Anima artifacts open on
 * tab index 2 with the tab bar hidden and the title shown; all other artifacts open on tab 0 with
 * the tab bar visible. The caller's close callback is held back until CloseEventEnabled is called.
 * SetTabBadge publishes three flags for the tabs and notifies the view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.Model.Artifact;
using App.NGUI;
using App.View.Common;
using App.View.Common.Button;
using App.View.Status;
using BattleServer.Shared.Logic;
using Sy.Util;
using UnityEngine;

namespace App.Controller.Status
{
	public class EquipmentEvolveController : DialogController
	{
		[SerializeField]
		private TabManager tabManager;

		[SerializeField]
		private GameObject title;

		private OnCloseStart _closeEvent;

		[HideInInspector]
		public int artifactId;

		[HideInInspector]
		public List<Artifact> usedArtifacts;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			usedArtifacts = new List<Artifact>();
			// Stored but not armed: onCloseStart stays null until CloseEventEnabled.
			_closeEvent = request.Get<OnCloseStart>("closeEvent");
			onCloseStart = null;
			// The tab bar is switched on before the tab is clicked and set to its final visibility
			// afterwards.
			tabManager.gameObject.SetActive(value: true);
			artifactId = request.Get<int>("artifactId");
			Artifact artifact = Array.Find(Global.ArtifactService.artifacts, (Artifact a) => a.artifactId == artifactId);
			var type = artifact.Master.type;
			bool isAnima = type == App.Model.Master.Artifact.Type.anima;
			List<GameObject> tabButtons = tabManager.GetTabs();
			TabChangeButton tabChangeButton = tabButtons[isAnima ? 2 : 0].GetComponent<TabChangeButton>();
			tabChangeButton.OnClickWithoutSE();
			SyAudio.PlaySE("sys_balloon");
			tabManager.gameObject.SetActive(!isAnima);
			title.SetActive(isAnima);
			yield break;
		}

		public void CloseEventEnabled()
		{
			onCloseStart = _closeEvent;
		}

		public void SetTabBadge(Artifact artifact)
		{
			// Other owned copies of the same master, excluding this artifact.
			Artifact[] sameMasterArtifacts = Array.FindAll(Global.ArtifactService.artifacts, (Artifact a) => a.artifactMasterId == artifact.artifactMasterId && a.artifactId != artifact.artifactId);
			if (artifact.Master.IsEvolve)
			{
				int almightyCount = artifact.GetEvolveAlmighty(Global.ArtifactService.artifacts).Length;
				Dispatcher.Set("SynthesizeOK", sameMasterArtifacts.Length + almightyCount > 0);
				Evolve evolve = new Evolve();
				evolve.BaseArtifact = artifact;
				Dispatcher.Set("MaterialOK", evolve.CanEvolve);
			}
			else
			{
				Dispatcher.Set("SynthesizeOK", false);
				Dispatcher.Set("MaterialOK", false);
			}
			// Transcendence needs master transcendence ids and at least one copy or almighty
			// material, whether or not the master can evolve.
			int materialCount = sameMasterArtifacts.Length + artifact.GetEvolveAlmighty(Global.ArtifactService.artifacts).Length;
			Dispatcher.Set("TranscendenceOK", artifact.Master.transcendenceIds.Length > 0 && materialCount > 0);
			Dispatcher.Notify();
		}
	}
}
