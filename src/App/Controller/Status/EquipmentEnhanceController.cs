/*
 * Drives a dialog that previews and performs a level-up of one owned artifact. OnLoad finds the
 * artifact by id and sets a one-level target. The slider and the plus and minus buttons change
 * addLevel, and each change reruns SetData, which recomputes the stat comparison, the cost and the
 * button states and pushes them through Dispatcher. Enhance pays through Util.Lupi.Execute with
 * ArtifactEnhancepRun, which sends the request, reloads artifacts and the user, then plays
 * EffectAnimation. That coroutine ends by resetting addLevel to 1 and calling SetData again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.NGUI;
using App.View.Common;
using App.View.Common.Button;
using App.View.Status;
using Sy.Util;
using UnityEngine;

namespace App.Controller.Status
{
	public class EquipmentEnhanceController : DialogController
	{
		[SerializeField]
		private UISlider levelSlider;

		[SerializeField]
		private UISprite backgroundSlider;

		[SerializeField]
		private ButtonBase enhanceButton;

		[SerializeField]
		private XffectLoaderOnNgui xffectLoader;

		[SerializeField]
		private ScrollView scrollView;

		[SerializeField]
		private ButtonBase minusButton;

		[SerializeField]
		private ButtonBase plusButton;

		/// <summary>
		/// Looked up by id in OnLoad and replaced with the cached copy after each enhancement, so
		/// its level is the current one.
		/// </summary>
		private Model.Artifact.Artifact artifact;

		/// <summary>
		/// Close callback taken from the request; it is handed to onCloseStart only after an
		/// enhancement has run.
		/// </summary>
		private OnCloseStart closeEvent_;

		/// <summary>
		/// Optional callback run near the end of EffectAnimation, after each enhancement.
		/// </summary>
		private Action enhanceEvent;

		/// <summary>
		/// Levels to add on top of artifact.level. The setters below do not bound it; the range
		/// comes from the plus and minus button states that SetData sets.
		/// </summary>
		private int addLevel;

		private List<StatusParamChild> statusParams = new List<StatusParamChild>();

		/// <summary>
		/// Set by OnCLickSkip to end the effect wait early; EffectAnimation clears it before the
		/// wait starts.
		/// </summary>
		private bool effectSkip;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			int artifactId = request.Get<int>("artifactId");
			this.artifact = Array.Find(Global.ArtifactService.artifacts, (Model.Artifact.Artifact a) => a.artifactId == artifactId);
			this.enhanceEvent = request.Get<Action>("enhanceEvent");
			OnCloseStart closeEvent = request.Get<OnCloseStart>("closeEvent");
			if (closeEvent != null)
			{
				this.closeEvent_ = closeEvent;
			}
			// Cleared so that closing the dialog without enhancing does not run closeEvent_.
			onCloseStart = null;
			levelSlider.value = 0f;
			// Each opening starts with a one-level target; SetData then moves the slider to match.
			addLevel = 1;
			yield return Util.CoroutineWrapper.BeginCoroutine(SetData(), this);
		}

		public void OnValueChange()
		{
			// Maps the slider's 0..1 value to a whole number of levels, rounding down. Example:
			// level_max 50, level 40 and value 0.35 give floor(10 * 0.35) = 3, and SetSliderValue
			// then snaps the slider back to 0.3.
			addLevel = Mathf.FloorToInt((float)(artifact.Master.level_max - artifact.level) * levelSlider.value);
			Util.CoroutineWrapper.BeginCoroutine(SetData(), this);
		}

		public void LevelPlus()
		{
			// No bound check here; SetData disables plusButton once artifact.level + addLevel
			// reaches level_max.
			addLevel++;
			Util.CoroutineWrapper.BeginCoroutine(SetData(), this);
		}

		public void LevelMinus()
		{
			// No bound check here; SetData disables minusButton when addLevel is 0.
			addLevel--;
			Util.CoroutineWrapper.BeginCoroutine(SetData(), this);
		}

		private void SetSliderValue()
		{
			// Inverse of OnValueChange: addLevel 3 with 10 levels remaining gives 0.3. At max
			// level the divisor is 0, and this float division does not throw.
			levelSlider.value = (float)addLevel * 1f / (float)(artifact.Master.level_max - artifact.level);
		}

		private IEnumerator SetData()
		{
			// Recomputes every view value from artifact and addLevel, so it must run after any
			// change to either; the view receives the values only at the NotifyAsync at the end.
			SetSliderValue();
			Dispatcher.Set("artifact", artifact);
			bool isMaxLevel = artifact.level == artifact.Master.level_max;
			string artifactName = $"{artifact.Master.GetNameForGender(Global.UserService.OwnUser.avatar.gender)}　{artifact.levelLabel}";
			// Appends the target gain in NGUI colour markup, for example "(+3)" in yellow, unless
			// the artifact is at max level or nothing is to be added.
			Dispatcher.Set("artifactName", (isMaxLevel || addLevel == 0) ? artifactName : $"{artifactName} [FFFF00](+{addLevel})[-]");
			minusButton.buttonEnabledStatus = (!isMaxLevel && addLevel > 0);
			plusButton.buttonEnabledStatus = (artifact.level + addLevel < artifact.Master.level_max);
			Dispatcher.Set("isMax", isMaxLevel);
			backgroundSlider.color = ((!isMaxLevel) ? Color.yellow : Color.black);
			enhanceButton.buttonEnabled = (!isMaxLevel && addLevel > 0);
			// Re-enables closing, which ArtifactEnhancepRun turns off while its requests run.
			closeDialogButton.buttonEnabled = true;
			if (artifact.level < artifact.Master.level_max)
			{
				// A fresh artifact is built from the master at the target level with the same
				// rune, only to read its stats for the comparison.
				Model.Artifact.Artifact toArtifact = Model.Artifact.Artifact.CopyArtifact(artifact.Master);
				toArtifact.level = artifact.level + addLevel;
				toArtifact.rune = artifact.rune;
				// Passes the first and last levels to be bought: level 40 with addLevel 3 passes
				// 41 and 43.
				int enhance = Model.Master.Artifact.GetEnhanceLupi(artifact.level + 1, toArtifact.level);
				SetStatusParams(artifact, toArtifact);
				Dispatcher.Set("needRupi", enhance);
			}
			else
			{
				// At max level both sides are the same artifact, so each row shows equal values
				// and needRupi keeps its earlier value.
				SetStatusParams(artifact, artifact);
			}
			// Refreshed on every call, so the balance follows the user reload in
			// ArtifactEnhancepRun.
			Dispatcher.Set("lupi", Global.UserService.OwnUser.lupi);
			yield return Util.CoroutineWrapper.BeginCoroutine(Dispatcher.NotifyAsync(), this);
		}

		public void SetStatusParams(Model.Artifact.Artifact artifactFrom, Model.Artifact.Artifact artifactTo)
		{
			// The list is rebuilt from scratch on each call; rows appear in the order of the calls
			// below.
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

		public void SetStatusParam(string label, float fromValue, float toValue)
		{
			// A stat that is zero both before and after gets no row.
			if (fromValue == 0f && toValue == 0f)
			{
				return;
			}
			// Both values are turned into text here with default ToString formatting.
			statusParams.Add(new StatusParamChild(label, fromValue.ToString(), toValue.ToString()));
		}

		public void SetStatusParam(string label, double fromValue, double toValue)
		{
			if (fromValue == 0.0 && toValue == 0.0)
			{
				return;
			}
			statusParams.Add(new StatusParamChild(label, fromValue.ToString(), toValue.ToString()));
		}

		public void Enhance()
		{
			// Reads back the cost that SetData last published for the current addLevel.
			int needRupi = (int)dispatcher.Get("needRupi");
			Util.Lupi.Execute(needRupi, ArtifactEnhancepRun);
			// The lobby message with the user's nickname is posted only when the quest lobby panel
			// is current.
			if (Global.SceneManager.CurrentPanelIs<Quest.QuestLobbyPanelController>())
			{
				Quest.QuestLobbyPanelController questLobbyPanelController = Global.SceneManager.GetCurrentPanel() as Quest.QuestLobbyPanelController;
				questLobbyPanelController.PublishInstantMessage(string.Format(Localization.Get("UpdateEquipMarkyMessage"), Global.UserService.OwnUser.nickname));
			}
		}

		private IEnumerator ArtifactEnhancepRun()
		{
			// The close button's state serves as a busy flag. It stays off from here until SetData
			// runs at the end of EffectAnimation, so a second call in that time does nothing.
			if (closeDialogButton.buttonEnabled)
			{
				closeDialogButton.buttonEnabled = false;
				enhanceButton.buttonEnabled = false;
				yield return Util.CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestEnhancement(artifact.artifactId, addLevel), this);
				// The list is reloaded and the cacher updated so that the artifact looked up next
				// carries the new level.
				yield return Util.CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestList(), this);
				BattleServer.Shared.Logic.UserArtifactCacher.Instance().UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);
				artifact = BattleServer.Shared.Logic.UserArtifactCacher.Instance().FindFromID(artifact.artifactId);
				// From now on, closing the dialog runs the caller's close callback.
				onCloseStart = closeEvent_;
				// Runs after the reload so that its max-level check sees the new level.
				OfferwallUpdate();
				// Reloads the user so the spent lupi shows on the current panel and in SetData.
				yield return Util.CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(), this);
				Global.SceneManager.GetCurrentPanel().Dispatcher.Set("user", Global.UserService.OwnUser);
				yield return Util.CoroutineWrapper.BeginCoroutine(Global.SceneManager.GetCurrentPanel().Dispatcher.NotifyAsync(), null);
				// Not awaited: this coroutine ends while the effect plays.
				Util.CoroutineWrapper.BeginCoroutine(EffectAnimation(), this);
			}
		}

		private IEnumerator EffectAnimation()
		{
			SyAudio.PlaySystemSE("sys_itemtorune");
			yield return new WaitForSeconds(0.5f);
			xffectLoader.LoadEffect("ui_item_enhancement");
			// Waits frame by frame until the loaded effect component exists.
			while (xffectLoader.GetXffectComponent() == null)
			{
				yield return 0;
			}
			// A screen-sized collider with a ControllerEventButton turns any tap on the dialog
			// into a call to OnCLickSkip, which is found by the method name string.
			BoxCollider collider = base.gameObject.AddComponent<BoxCollider>();
			collider.size = new Vector3((float)Screen.width, (float)Screen.height, 0f);
			collider.center = new Vector3(0f, 0f, 0f);
			ControllerEventButton btn = base.gameObject.AddComponent<ControllerEventButton>();
			btn.MethodName = "OnCLickSkip";
			effectSkip = false;
			DateTime startDt = DateTime.Now;
			// Waits up to 1.8 s of wall-clock time, checked every 0.1 s, or until a skip tap
			// arrives.
			while (true)
			{
				DateTime endDt = DateTime.Now;
				TimeSpan ts = endDt - startDt;
				if (effectSkip || ts.TotalMilliseconds > 1800.0)
				{
					break;
				}
				yield return new WaitForSeconds(0.1f);
			}
			UnityEngine.Object.Destroy(xffectLoader.GetXffectComponent());
			if (enhanceEvent != null)
			{
				enhanceEvent();
			}
			// Resets to a one-level target as OnLoad does, and removes the tap-catching components
			// before SetData re-enables the buttons.
			levelSlider.value = 0f;
			addLevel = 1;
			UnityEngine.Object.Destroy(collider);
			UnityEngine.Object.Destroy(btn);
			yield return Util.CoroutineWrapper.BeginCoroutine(SetData(), null);
		}

		/// <summary>
		/// The name must match the string given to ControllerEventButton.MethodName.
		/// </summary>
		public void OnCLickSkip()
		{
			effectSkip = true;
		}

		private void OfferwallUpdate()
		{
			// Applies only to an evolvable rarity-4 artifact that is now at max level.
			if (artifact.Master.IsEvolve && artifact.Master.rarity == 4 && artifact.level >= artifact.Master.level_max)
			{
				Model.Artifact.Artifact[] sameMasterArtifacts = Array.FindAll(Global.ArtifactService.artifacts, (Model.Artifact.Artifact a) => a.artifactMasterId == artifact.artifactMasterId && a.artifactId != artifact.artifactId);
				// If no other copy of the same master is owned and Evolve reports that the
				// artifact cannot evolve, the master id is added to the offerwall list.
				if (sameMasterArtifacts.Length <= 0)
				{
					Evolve evolve = new Evolve();
					evolve.BaseArtifact = artifact;
					if (!evolve.CanEvolve)
					{
						Global.OfferwallService.artifactIds.Add(artifact.artifactMasterId);
					}
				}
			}
		}
	}
}
