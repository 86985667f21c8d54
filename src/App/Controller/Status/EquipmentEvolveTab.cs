/*
 * Base tab for evolving an artifact: it compares the current artifact with its evolved form and
 * runs the shared part of an evolution. OnLoad finds the artifact chosen by the parent controller
 * and calls SetData, which publishes names, levels and cost to the dispatcher, then fills the
 * status comparison and the skill list. Subclasses override SetData, GetEvolveLupi and
 * ArtifactEvolutionRun. ArtifactEvolution passes the cost and ArtifactEvolutionRun to
 * Lupi.Execute. After a subclass has sent its request, the base run reloads artifacts and user
 * data, switches to the evolved artifact and plays the effect, which ends by calling SetData again
 * for the new artifact.
 */
using System;
using System.Collections;
using App.View;
using App.View.Common;
using App.View.Status;
using BattleServer.Shared.Logic;
using App.Model;
using App.Model.Artifact;
using App.Service;
using App.Util;
using System.Collections.Generic;
using App.View.Common.Button;
using App.View.ItemList;
using UnityEngine;
using Sy.Util;

namespace App.Controller.Status
{
	public class EquipmentEvolveTab : TabController
	{
		[SerializeField]
		protected ScrollView scrollView;
		[SerializeField]
		protected ButtonBase closeButton;
		[SerializeField]
		protected GameObject tabs;
		[SerializeField]
		protected ButtonBase btnEvolution;
		[SerializeField]
		protected XffectLoaderOnNgui xffectLoader;
		[SerializeField]
		protected GameObject resultDialog;
		[SerializeField]
		protected TextView needRupiLabel;
		[SerializeField]
		protected ScrollView skillScrollView;
		/// <summary>
		/// artifact is the one being evolved. toArtifact is its evolved form, or artifact itself
		/// when it cannot evolve.
		/// </summary>
		protected Artifact artifact;
		protected Artifact toArtifact;
		protected List<StatusParamChild> statusParams = new List<StatusParamChild>();
		/// <summary>
		/// Set by OnCLickSkip to end the effect early, and reset at the start of each effect.
		/// </summary>
		private bool effectSkip;
		
		public override IEnumerator OnLoad (ControllerRequest request)
		{
			int artifactId = parentController.artifactId;
			// The artifact is looked up by the parent's artifactId on every load, so a changed id
			// takes effect on the next load.
			artifact = Array.Find(Global.ArtifactService.artifacts, (Artifact a) => { return a.artifactId == artifactId; });
			
			TabsEnabled(true);
			yield return CoroutineWrapper.BeginCoroutine(SetData());
		}
		
		protected EquipmentEvolveController parentController {
			get { return GetParentController() as EquipmentEvolveController; }
		}
		
		protected void SetStatusParams (Artifact artifactFrom, Artifact artifactTo)
		{
			// Rows are rebuilt from scratch and appear in the order of the calls below.
			// SetStatusParam drops any stat that is zero on both sides.
			statusParams.Clear();
			
			SetStatusParam(Localization.Get("h"), artifactFrom.basicStatus.hp, artifactTo.basicStatus.hp);
			SetStatusParam(Localization.Get("m"), artifactFrom.basicStatus.mp, artifactTo.basicStatus.mp);
			SetStatusParam(Localization.Get("StatusTypeAtkPhyUp"), artifactFrom.basicStatus.attack_physical, artifactTo.basicStatus.attack_physical);
			SetStatusParam(Localization.Get("StatusTypeAtkMagUp"), artifactFrom.basicStatus.attack_magic, artifactTo.basicStatus.attack_magic);
			SetStatusParam(Localization.Get("StatusTypeHealUp"), artifactFrom.basicStatus.heal_magic, artifactTo.basicStatus.heal_magic);
			SetStatusParam(Localization.Get("StatusTypeDefPhyUp"), artifactFrom.basicStatus.defance_physical, artifactTo.basicStatus.defance_physical);
			SetStatusParam(Localization.Get("StatusTypeDefMagUp"), artifactFrom.basicStatus.defance_magic, artifactTo.basicStatus.defance_magic);
			SetStatusParam(Localization.Get("StatusTypeSpdUp"), artifactFrom.basicStatus.speed, artifactTo.basicStatus.speed);
			SetStatusParam(Localization.Get("StatusTypeAccuUp"), artifactFrom.basicStatus.accuracy, artifactTo.basicStatus.accuracy);
			SetStatusParam(Localization.Get("StatusTypeDodgeUp"), artifactFrom.basicStatus.dodge, artifactTo.basicStatus.dodge);
			SetStatusParam(Localization.Get("StatusTypeCritUp"), artifactFrom.basicStatus.critical, artifactTo.basicStatus.critical);
			SetStatusParam(Localization.Get("StatusTypeResDeath"), artifactFrom.resistance.resistanceDeathPercent, artifactTo.resistance.resistanceDeathPercent);
			SetStatusParam(Localization.Get("StatusTypeResStone"), artifactFrom.resistance.resistancePetrificationPercent, artifactTo.resistance.resistancePetrificationPercent);
			SetStatusParam(Localization.Get("StatusTypeResSleep"), artifactFrom.resistance.resistanceSleepPercent, artifactTo.resistance.resistanceSleepPercent);
			SetStatusParam(Localization.Get("StatusTypeResPoison"), artifactFrom.resistance.resistancePoisonPercent, artifactTo.resistance.resistancePoisonPercent);
			SetStatusParam(Localization.Get("StatusTypeResConfusion"), artifactFrom.resistance.resistanceConfusePercent, artifactTo.resistance.resistanceConfusePercent);
			SetStatusParam(Localization.Get("StatusTypeResParalyze"), artifactFrom.resistance.resistanceParalysesPercent, artifactTo.resistance.resistanceParalysesPercent);
			SetStatusParam(Localization.Get("StatusTypeResDarkness"), artifactFrom.resistance.resistanceBlindPercent, artifactTo.resistance.resistanceBlindPercent);
			SetStatusParam(Localization.Get("StatusTypeResSeal"), artifactFrom.resistance.resistanceSealPercent, artifactTo.resistance.resistanceSealPercent);
			SetStatusParam(Localization.Get("StatusTypeResStun"), artifactFrom.resistance.resistanceStunPercent, artifactTo.resistance.resistanceStunPercent);
			SetStatusParam(Localization.Get("StatusTypeResDissiness"), artifactFrom.resistance.resistanceDelusionPercent, artifactTo.resistance.resistanceDelusionPercent);
			SetStatusParam(Localization.Get("StatusTypeResFire"), artifactFrom.resistance.resistanceElemFirePercent, artifactTo.resistance.resistanceElemFirePercent);
			SetStatusParam(Localization.Get("StatusTypeResWater"), artifactFrom.resistance.resistanceElemWaterPercent, artifactTo.resistance.resistanceElemWaterPercent);
			SetStatusParam(Localization.Get("StatusTypeResEarth"), artifactFrom.resistance.resistanceElemEarthPercent, artifactTo.resistance.resistanceElemEarthPercent);
			SetStatusParam(Localization.Get("StatusTypeResWind"), artifactFrom.resistance.resistanceElemWindPercent, artifactTo.resistance.resistanceElemWindPercent);
			SetStatusParam(Localization.Get("StatusTypeResCold"), artifactFrom.resistance.resistanceElemColdPercent, artifactTo.resistance.resistanceElemColdPercent);
			SetStatusParam(Localization.Get("StatusTypeResThunder"), artifactFrom.resistance.resistanceElemThunderPercent, artifactTo.resistance.resistanceElemThunderPercent);
			SetStatusParam(Localization.Get("StatusTypeResLight"), artifactFrom.resistance.resistanceElemLightPercent, artifactTo.resistance.resistanceElemLightPercent);
			SetStatusParam(Localization.Get("StatusTypeResDark"), artifactFrom.resistance.resistanceElemDarkPercent, artifactTo.resistance.resistanceElemDarkPercent);
			SetStatusParam(Localization.Get("StatusTypeResPhy"), artifactFrom.resistance.resistanceAttackPercent, artifactTo.resistance.resistanceAttackPercent);
			SetStatusParam(Localization.Get("StatusTypeResMag"), artifactFrom.resistance.resistanceMagicPercent, artifactTo.resistance.resistanceMagicPercent);

			scrollView.UpdateView(statusParams);
		}
		
		/// <summary>
		/// The base cost is 0, and each subclass returns its own price from rarity.
		/// </summary>
		protected virtual int GetEvolveLupi()
		{
			return 0;
		}
		
		protected virtual IEnumerator SetData()
		{
			needRupiLabel.SetTextColor(TextViewSetting.FontColor.White);
			// The target is built from the master named by GetEvolveArtifactId and given the
			// current level, so both sides are compared at the same level.
			if(artifact.Master.IsEvolve) {
				Dispatcher.Set("canEvolve", true);
				toArtifact = Artifact.CopyArtifact(BattleServer.Shared.Logic.MasterCacher<ArtifactCacher, App.Model.Master.Artifact>.Instance().FindFromID(artifact.Master.GetEvolveArtifactId()));
				toArtifact.level = artifact.level;
				Dispatcher.Set("artifactTo", toArtifact);
				Dispatcher.Set("artifactTo_Name", toArtifact.Master.GetNameForGender(Global.UserService.OwnUser.avatar.gender));
				// At max level the text is "Lv.Max". Otherwise, level 20 of 50 shows "Lv.20/50",
				// with the cap wrapped in NGUI colour markup.
				Dispatcher.Set("lvTo", toArtifact.level == toArtifact.Master.level_max ? "Lv.Max" : string.Format("Lv.{0}/[ffff00]{1}[-]", toArtifact.level, toArtifact.Master.level_max));
				
				int needRupi = GetEvolveLupi();
				Dispatcher.Set("needRupi", needRupi);
				
				// Red warns that the user holds less lupi than the cost. The colour is reset to
				// white at the top of each call.
				if(Global.UserService.OwnUser.lupi < needRupi)
					needRupiLabel.SetTextColor(TextViewSetting.FontColor.Red);
			}
			else {
				Dispatcher.Set("canEvolve", false);
				// Without an evolution target, both sides of the comparison show the same
				// artifact.
				toArtifact = artifact;
			}
			
			Dispatcher.Set("artifact", artifact);
			Dispatcher.Set("artifact_Name", artifact.Master.GetNameForGender(Global.UserService.OwnUser.avatar.gender));
			Dispatcher.Set("lvFrom", artifact.level == artifact.Master.level_max ? "Lv.Max" : string.Format("Lv.{0}/{1}", artifact.level, artifact.Master.level_max));
			Dispatcher.Set("lupi", Global.UserService.OwnUser.lupi);
			
			// Dispatched values reach the bound views here, before the lists below are filled.
			yield return CoroutineWrapper.BeginCoroutine(Dispatcher.NotifyAsync());
			
			SetStatusParams(artifact, toArtifact);
			SetEquipmentSkill(toArtifact);
			
			// Centres the cost group by shifting its parent left by half the label's right edge.
			// Example: a label at x 40 with width 80 moves the parent to x -60.
			needRupiLabel.transform.parent.localPosition = new Vector3((needRupiLabel.transform.localPosition.x + needRupiLabel.width) * -.5f, 0, 0);
			
			parentController.SetTabBadge(artifact);
		}

		protected void SetEquipmentSkill (Artifact toArtifact)
		{
			List<ModelBase> skillList = ArtifactManager.GetArtifactSkillList(toArtifact.Master,toArtifact.transcendLevel);
			// A boost for this artifact's master adds a skill row only while a matching feature is
			// live, meaning from <= server time <= sessionTo.
			App.Model.Master.Boost boost = Global.FeatureService.boosts == null ? null : Array.Find(Global.FeatureService.boosts, (App.Model.Master.Boost a) => { return a.artifactId == toArtifact.artifactMasterId; });
			if(boost != null) {
				DateTime now = HttpClient.ServerTimeNow;
				App.Model.Master.Feature feature = Array.Find(Global.FeatureService.featureList, (App.Model.Master.Feature a) => { return a.id == boost.featureId && a.from <= now && now <= a.sessionTo; });
				if(feature != null)
					skillList.Add(boost);
			}
			
			skillScrollView.gameObject.SetActive(skillList.Count > 0);
			int skillHeight = 0;
			// Stacks the skill list above the status list. Example: two skill rows of height 60
			// give skillHeight 120, so the panel's bottom anchor is set 130 below its top and the
			// status list moves to y -130.
			if(skillList.Count > 0) {
				skillScrollView.UpdateView(skillList);
				foreach(ListViewBase view in skillScrollView.GetViews())
					skillHeight += (view as SkillDetailItemView).height;
				UIPanel skillPanel = skillScrollView.GetComponentInParent<UIPanel>();
				skillPanel.bottomAnchor.absolute = -skillHeight - 10 + skillPanel.topAnchor.absolute;
			}
			scrollView.transform.localPosition = new Vector3(0, -skillHeight - 10, 0);
			if(scrollView.GetViews().Length > 0) {
				// The first status row's collider grows by skillHeight and its centre moves up by
				// half of that. skillHeight / 2 is integer division, so 121 gives 60.
				BoxCollider scrollCollider = scrollView.GetViews()[0].GetComponent <BoxCollider>();
				scrollCollider.center = new Vector3(0, skillHeight / 2);
				scrollCollider.size = scrollCollider.size + new Vector3(0, skillHeight);
			}
		}

		protected void SetStatusParam(string label, float fromValue, float toValue)
		{
			if(fromValue == 0 && toValue == 0)
				return;
			
			statusParams.Add(new StatusParamChild(label, fromValue.ToString(), toValue.ToString()));
		}
		
		/// <summary>
		/// Double overload for the resistance values, with the same zero-skip rule.
		/// </summary>
		protected void SetStatusParam(string label, double fromValue, double toValue)
		{
			if(fromValue == 0 && toValue == 0)
				return;
			
			statusParams.Add(new StatusParamChild(label, fromValue.ToString(), toValue.ToString()));
		}
		
		protected void ArtifactEvolution()
		{
			// needRupi is set by SetData only when the artifact can evolve, and it is unboxed here
			// as an int.
			int needRupi = (int)dispatcher.Get("needRupi");
			Lupi.Execute(needRupi, ArtifactEvolutionRun, null);

			// インスタントメッセージを送信する
			if(Global.SceneManager.CurrentPanelIs<App.Controller.Quest.QuestLobbyPanelController>()){
				var paenlCtl = Global.SceneManager.GetCurrentPanel () as App.Controller.Quest.QuestLobbyPanelController;
				paenlCtl.PublishInstantMessage(string.Format(Localization.Get("UpdateEquipMarkyMessage"), Global.UserService.OwnUser.nickname));
			}
			
		}
		
		protected virtual IEnumerator ArtifactEvolutionRun ()
		{
			// Disables closing through the parent while the refresh and the effect run.
			parentController.CloseEventEnabled();
			yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestList(true), this);

			// The cache is refreshed from the reloaded list before evolveArtifactId is looked up,
			// so artifact becomes the newly evolved one and the later SetData shows it.
			UserArtifactCacher.Instance().UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);
			parentController.artifactId = Global.ArtifactService.evolveArtifactId;
			artifact = UserArtifactCacher.Instance().FindFromID(Global.ArtifactService.evolveArtifactId);
			
			// Reloads the user so that the lupi spent reaches the panel's user binding.
			yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true), this);
			
			Global.SceneManager.GetCurrentPanel().Dispatcher.Set("user", Global.UserService.OwnUser);
			yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.GetCurrentPanel().Dispatcher.NotifyAsync());
			
			// Started without waiting, so this coroutine ends while the effect is still playing.
			CoroutineWrapper.BeginCoroutine(EffectAnimation(), this);
		}
		
		protected IEnumerator EffectAnimationSE ()
		{
			yield return new WaitForSeconds(1.8f);
			SyAudio.PlaySystemSE("sys_itemtorune");
		}
		
		protected IEnumerator EffectAnimation ()
		{
			xffectLoader.LoadEffect("ui_item_evolution");
			
			// Polls once per frame until the loaded effect component exists.
			while(xffectLoader.GetXffectComponent() == null)
				yield return 0;
			
			CoroutineWrapper.BeginCoroutine(EffectAnimationSE(), this);

			// Collider 作成
			BoxCollider collider = base.gameObject.AddComponent <BoxCollider>();
			collider.size = new Vector3(Screen.width, Screen.height, 0);
			collider.center = new Vector3(0, 0, 0);
			// ControllerEventButton アタッチ
			ControllerEventButton btn = base.gameObject.AddComponent <ControllerEventButton>();
			btn.MethodName = "OnCLickSkip";
			
			effectSkip = false;
			var startDt = System.DateTime.Now;
			while(true){
				var endDt = System.DateTime.Now;
				TimeSpan ts = endDt - startDt;
				// The check runs every 0.1 seconds, so a skip or the 3.8 second limit can end the
				// effect up to about 0.1 seconds late.
				if(effectSkip || ts.TotalMilliseconds > 3800) { // 演出開始から3.8秒経過でスキップする。
					break;
				}
				yield return new WaitForSeconds(0.1f);
			}
			// The temporary collider and button are removed so that taps are no longer captured.
			Destroy(xffectLoader.GetXffectComponent());
			Destroy(collider);
			Destroy(btn);
			
			ShowResultDialog();
			yield return CoroutineWrapper.BeginCoroutine(SetData());
			
			// Tabs come back only after SetData has shown the evolved artifact.
			TabsEnabled(true);
		}
		
		protected virtual void ShowResultDialog ()
		{
			parentController.closeDialogButton.buttonEnabled = true;
			resultDialog.SetActive(true);
		}
		
		protected void CloseResultDialog()
		{
			resultDialog.SetActive(false);
		}
		
		/// <summary>
		/// Covers the close button and every TabChangeButton under tabs.
		/// </summary>
		protected void TabsEnabled (bool enable)
		{
			closeButton.buttonEnabled = enable;
			foreach(TabChangeButton tabButton in tabs.GetComponentsInChildren <TabChangeButton>()) {
				tabButton.buttonEnabled = enable;
			}
		}
		
		public void OnCLickSkip()
		{
			effectSkip = true;
		}
	}
}
