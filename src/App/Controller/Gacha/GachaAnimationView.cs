/*
 * Plays the gacha draw presentation for one drawn artifact, then shows the result dialog inside
 * this view. Play starts PlayCoroutine, which builds a hidden NPC or artifact model, sets the
 * scene's time of day and accessories by rarity-weighted random rolls, starts
 * cEffectorAnimationGacha, and after short delays enables skipping. OnSkippedGachaStage packs the
 * stored artifact, runes and gender, or the panel's bonus contents, into a request for
 * ShowResultDialog, which parents the dialog under panelGachaResult and destroys the models. Stop
 * clears both panels and hides the view, and OnDisable then runs Play's callback.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using App.Model;
using App.Model.Master;
using App.Util;
using App.View.Common.Animation;
using App.View.Gacha;
using App.View.Common;
using App.Controller.Common;

namespace App.Controller.Gacha
{
	public class GachaAnimationView : App.View.ViewBase
	{
		/// <summary>
		/// Callback passed to Play; OnDisable calls it every time this object is disabled while it
		/// is set, so it runs after Stop hides the view.
		/// </summary>
		private System.Action onDisableAction;

		[UnityEngine.SerializeField]
		private cEffectorAnimationGacha gachaAnimation;

		[UnityEngine.SerializeField]
		private cEffectorGachaAccessaryController gachaAccessory;

		[UnityEngine.SerializeField]
		private UIPanel panelRarityStar;

		[UnityEngine.SerializeField]
		private UIPanel panelGachaResult;

		[UnityEngine.SerializeField]
		private UIButtonAnimation skippedGachaButton;

		[UnityEngine.SerializeField]
		public GameObject itemEffectParent;

		/// <summary>
		/// Set while ShowResultDialog is loading, so a second skip cannot open a second result
		/// dialog.
		/// </summary>
		private bool loadingResult = false;

		/// <summary>
		/// Becomes true only after PlayCoroutine's opening delays; Play clears it first.
		/// </summary>
		private bool isShowReady = false;

		private int gender;

		private App.Model.Master.Artifact artifact;

		private App.Model.Master.Rune[] runes;

		private App.Controller.DialogController resultDialog;

		/// <summary>
		/// Percent chance, by rarity, of the night special animation; rarities 0 to 3 never get it.
		/// Only keys 0 to 5 exist, so IsSpecial throws KeyNotFoundException for any other rarity.
		/// </summary>
		private static Dictionary<int, int> RarityToPercent = new Dictionary<int, int>
		{
			{
				0,
				0
			},
			{
				1,
				0
			},
			{
				2,
				0
			},
			{
				3,
				0
			},
			{
				4,
				70
			},
			{
				5,
				90
			}
		};

		public bool isPlaying
		{
			get;
			private set;
		}

		/// <summary>
		/// Destroys each child of the panel. Unity destroys objects at the end of the frame, so the
		/// children still exist for the rest of the current one.
		/// </summary>
		private void CleanPanel(UIPanel panel)
		{
			if (panel != null)
			{
				foreach (Transform item in panel.transform)
				{
					UnityEngine.Object.Destroy(item.gameObject);
				}
			}
		}

		public void Play(App.Model.Master.Artifact artifact, App.Model.Master.Rune[] runes, int gender, System.Action callback = null)
		{
			// The skip button stays off until PlayCoroutine has stored artifact, runes and gender
			// and waited out its delays, so a skip cannot arrive too early.
			this.skippedGachaButton.enabled = false;
			this.isShowReady = false;
			CoroutineWrapper.BeginCoroutine(this.PlayCoroutine(artifact, runes, gender, callback), null);
		}

		/// <summary>
		/// Next(1, 100) returns 1 to 99, so a percent of 70 passes on 70 of 99 values and 0 never
		/// passes. A new Random is created on every call.
		/// </summary>
		private static bool IsSpecial(int rarity)
		{
			System.Random random = new System.Random();
			int roll = random.Next(1, 100);
			int percent = GachaAnimationView.RarityToPercent[rarity];
			return roll <= percent;
		}

		private System.Collections.IEnumerator PlayCoroutine(App.Model.Master.Artifact artifact, App.Model.Master.Rune[] runes, int gender, System.Action callback)
		{
			// The transition indicator covers the model build and is hidden 0.6 s after the
			// animation starts.
			Indicator.Show(Indicator.Type.Transition, Localization.Get("Transmitting"), true, null, null);
			yield return new WaitForSeconds(0.2f);
			GameObject modelObject = new GameObject();
			// Anima artifacts are built as an NPC model and all other types as an artifact model;
			// each goes into its matching slot on gachaAnimation.
			if (artifact.type == App.Model.Master.Artifact.Type.anima)
			{
				NpcModelView npcView = modelObject.AddComponent<NpcModelView>();
				yield return CoroutineWrapper.BeginCoroutine(npcView.Build(artifact, gender), null);
				this.gachaAnimation.npcModel = modelObject;
			}
			else
			{
				ArtifactModelView artifactView = modelObject.AddComponent<ArtifactModelView>();
				yield return CoroutineWrapper.BeginCoroutine(artifactView.Build(artifact, gender), null);
				this.gachaAnimation.artifactModel = modelObject;
			}
			this.gachaAnimation.animatorName = artifact.AnimationStateName;
			modelObject.SetActive(false);
			// Special draws get the night scene with fully random accessories; other draws get the
			// day scene with accessories looked up from the rarity through App.Gacha.
			if (GachaAnimationView.IsSpecial(artifact.rarity))
			{
				this.SetSpecialAnimation();
			}
			else
			{
				// From rarity 4 up there is a 35% chance of the pigeon with no crows; otherwise
				// crows come from the rarity.
				if (artifact.rarity >= 4)
				{
					this.gachaAnimation.timeZone = cEffectorAnimationGacha.TimeZone.Day;
					if (UnityEngine.Random.Range(0f, 1f) < 0.35f)
					{
						this.gachaAccessory.PigeonPos = true;
						this.gachaAccessory.karasu = cEffectorGachaAccessaryController.Karasu.Nothing;
					}
					else
					{
						this.gachaAccessory.PigeonPos = false;
						this.gachaAccessory.karasu = App.Gacha.GetKarasu(artifact.rarity, false);
					}
					this.gachaAccessory.shootingStar = App.Gacha.GetShootingStar(artifact.rarity);
					this.gachaAccessory.starKira = App.Gacha.GetStarLight(artifact.rarity);
					this.gachaAccessory.moon = App.Gacha.GetMoon(artifact.rarity);
				}
				else
				{
					this.gachaAnimation.timeZone = cEffectorAnimationGacha.TimeZone.Day;
					this.gachaAccessory.PigeonPos = false;
					this.gachaAccessory.karasu = App.Gacha.GetKarasu(artifact.rarity, false);
					this.gachaAccessory.shootingStar = App.Gacha.GetShootingStar(artifact.rarity);
					this.gachaAccessory.starKira = App.Gacha.GetStarLight(artifact.rarity);
					this.gachaAccessory.moon = App.Gacha.GetMoon(artifact.rarity);
				}
			}
			// Stored before the object is activated, so a later disable runs this draw's callback.
			this.onDisableAction = callback;
			base.gameObject.SetActive(true);
			this.gachaAnimation.gameObject.SetActive(true);
			// Whichever model slots are set are kept inactive before the animation plays.
			if (this.gachaAnimation.artifactModel != null)
			{
				this.gachaAnimation.artifactModel.SetActive(false);
			}
			if (this.gachaAnimation.npcModel != null)
			{
				this.gachaAnimation.npcModel.SetActive(false);
			}
			this.gachaAnimation.Play(artifact.rarity);
			this.isPlaying = true;
			// Artifact, runes and gender are kept so OnSkippedGachaStage can build the result
			// request.
			this.artifact = artifact;
			this.runes = runes;
			this.gender = gender;
			// The indicator is removed 0.6 s into the animation; 0.3 s after that, the skip button
			// is enabled and IsShowReady turns true.
			yield return new WaitForSeconds(0.6f);
			Indicator.Hide(Indicator.Type.Transition, true, null);
			yield return new WaitForSeconds(0.3f);
			this.skippedGachaButton.enabled = true;
			this.isShowReady = true;
		}

		public bool IsShowReady
		{
			get
			{
				return this.isShowReady;
			}
		}

		/// <summary>
		/// Night scene for special draws: each accessory is rolled with UnityEngine.Random rather
		/// than taken from the rarity.
		/// </summary>
		private void SetSpecialAnimation()
		{
			this.gachaAnimation.timeZone = cEffectorAnimationGacha.TimeZone.Night;
			// The moon is red half the time. Otherwise a second roll gives no moon below 0.25, a
			// half moon below 0.5, and a yellow moon for the rest.
			if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
			{
				this.gachaAccessory.PigeonPos = true;
			}
			if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
			{
				this.gachaAccessory.moon = cEffectorGachaAccessaryController.Moon.BigMoonRed;
			}
			if (this.gachaAccessory.moon != cEffectorGachaAccessaryController.Moon.BigMoonRed)
			{
				float moonRoll = UnityEngine.Random.Range(0f, 1f);
				if (moonRoll < 0.25f)
				{
					this.gachaAccessory.moon = cEffectorGachaAccessaryController.Moon.Nothing;
				}
				else
				{
					if (moonRoll < 0.5f)
					{
						this.gachaAccessory.moon = cEffectorGachaAccessaryController.Moon.HalfMoon;
					}
					else
					{
						this.gachaAccessory.moon = cEffectorGachaAccessaryController.Moon.BigMoonYellow;
					}
				}
			}
			// Crows are drawn only when no pigeon is placed: 20% none, 20% one, 30% few and 30%
			// many.
			if (!this.gachaAccessory.PigeonPos)
			{
				float crowRoll = UnityEngine.Random.Range(0f, 1f);
				if (crowRoll < 0.2f)
				{
					this.gachaAccessory.karasu = cEffectorGachaAccessaryController.Karasu.Nothing;
				}
				else
				{
					if (crowRoll < 0.4f)
					{
						this.gachaAccessory.karasu = cEffectorGachaAccessaryController.Karasu.KarasuOne;
					}
					else
					{
						if (crowRoll < 0.7f)
						{
							this.gachaAccessory.karasu = cEffectorGachaAccessaryController.Karasu.KarasuFew;
						}
						else
						{
							this.gachaAccessory.karasu = cEffectorGachaAccessaryController.Karasu.KarasuMany;
						}
					}
				}
			}
			else
			{
				this.gachaAccessory.karasu = cEffectorGachaAccessaryController.Karasu.Nothing;
			}
			// Shooting stars use the same 20/20/30/30 split as the crows.
			float starRoll = UnityEngine.Random.Range(0f, 1f);
			if (starRoll < 0.2f)
			{
				this.gachaAccessory.shootingStar = cEffectorGachaAccessaryController.ShootingStar.Nothing;
			}
			else
			{
				if (starRoll < 0.4f)
				{
					this.gachaAccessory.shootingStar = cEffectorGachaAccessaryController.ShootingStar.ShootingStarOne;
				}
				else
				{
					if (starRoll < 0.7f)
					{
						this.gachaAccessory.shootingStar = cEffectorGachaAccessaryController.ShootingStar.ShootingStarFew;
					}
					else
					{
						this.gachaAccessory.shootingStar = cEffectorGachaAccessaryController.ShootingStar.ShootingStarMany;
					}
				}
			}
			// A fresh roll for star sparkle: 20% none, 30% white, 40% red and 10% rainbow.
			starRoll = UnityEngine.Random.Range(0f, 1f);
			if (starRoll < 0.2f)
			{
				this.gachaAccessory.starKira = cEffectorGachaAccessaryController.StarKira.Nothing;
			}
			else
			{
				if (starRoll < 0.5f)
				{
					this.gachaAccessory.starKira = cEffectorGachaAccessaryController.StarKira.StarKiraWhite;
				}
				else
				{
					if (starRoll < 0.9f)
					{
						this.gachaAccessory.starKira = cEffectorGachaAccessaryController.StarKira.StarKiraRed;
					}
					else
					{
						this.gachaAccessory.starKira = cEffectorGachaAccessaryController.StarKira.StarKiraRainbow;
					}
				}
			}
		}

		/// <summary>
		/// Deactivating the object triggers OnDisable, which runs the callback passed to Play.
		/// </summary>
		public void Stop()
		{
			this.CleanPanel(this.panelRarityStar);
			this.CleanPanel(this.panelGachaResult);
			base.gameObject.SetActive(false);
			this.isPlaying = false;
		}

		public void OnDisable()
		{
			if (this.onDisableAction != null)
			{
				this.onDisableAction();
			}
		}

		/// <summary>
		/// Clears effects and builds the result request. A plain draw passes artifact and runes;
		/// when the current panel holds bonusContents, those are passed instead, and the pay gacha
		/// event objects are emptied and hidden.
		/// </summary>
		public void OnSkippedGachaStage()
		{
			this.gachaAnimation.ClearEffects();
			ControllerRequest controllerRequest = new ControllerRequest();
			int gender = this.gender;
			BonusContent[] bonusContents = Global.SceneManager.GetCurrentPanel().Dispatcher.Get<BonusContent[]>("bonusContents");
			if (bonusContents == null)
			{
				controllerRequest.Set("artifact", this.artifact);
				controllerRequest.Set("runes", this.runes);
			}
			else
			{
				UnityUtil.ClearChild(this.gachaAnimation.payGachaEvents.gameObject);
				this.gachaAnimation.payGachaEvents.gameObject.SetActive(false);
				controllerRequest.Set("bonusContents", bonusContents);
			}
			controllerRequest.Set("gender", gender);
			CoroutineWrapper.BeginCoroutine(this.ShowResultDialog(controllerRequest), null);
		}

		public Animator GetCameraAnimator()
		{
			cEffectorAnimationEvents pluralCameraEvents = this.gachaAnimation.GetPluralCameraEvents();
			return pluralCameraEvents.GetComponent<Animator>();
		}

		private System.Collections.IEnumerator ShowResultDialog(ControllerRequest request)
		{
			// Returns at once if a result is already loading or the result dialog is open, so
			// repeated skips open only one dialog.
			if (this.loadingResult || Global.SceneManager.DialogIsActive(App.Util.SceneManager.Prefabs.GachaResultDialog))
			{
				yield break;
			}
			this.loadingResult = true;
			Indicator.Show(Indicator.Type.Transition, Localization.Get("Transmitting"), true, null, null);
			yield return new WaitForSeconds(0.2f);
			this.CleanPanel(this.panelRarityStar);
			this.gachaAnimation.Stop();
			// The coroutine is kept so that its Current, read after it finishes, can be taken as
			// the dialog GameObject.
			System.Collections.IEnumerator dialogCoroutine = Global.SceneManager.ShowDialog(App.Util.SceneManager.Prefabs.GachaResultDialog, request, true);
			yield return CoroutineWrapper.BeginCoroutine(dialogCoroutine, this);
			GachaTopPanelController gachaTopPanel = Global.SceneManager.GetCurrentPanel() as GachaTopPanelController;
			gachaTopPanel.ShowPanelCommon();
			cEffectorAnimationEvents cameraEvents = this.gachaAnimation.GetPluralCameraEvents();
			Animator cameraAnimator = cameraEvents.GetComponent<Animator>();
			GachaCameraStateMachineBehaviourPlural behaviourPlural = cameraAnimator.GetBehaviour<GachaCameraStateMachineBehaviourPlural>();
			// ProgressFlag 3 is set only when the camera animator has a
			// GachaCameraStateMachineBehaviourPlural.
			if (behaviourPlural != null)
			{
				cameraAnimator.SetInteger("ProgressFlag", 3);
			}
			GameObject dialogObject = dialogCoroutine.Current as GameObject;
			// The dialog is moved under panelGachaResult at zero offset and unit scale, so
			// CleanPanel on that panel in Stop destroys it.
			dialogObject.transform.parent = this.panelGachaResult.gameObject.transform;
			dialogObject.transform.localPosition = Vector3.zero;
			dialogObject.transform.localScale = Vector3.one;
			this.resultDialog = dialogObject.GetComponent<App.Controller.DialogController>();
			// Cleared once resultDialog is stored; during the remaining delay a new skip is still
			// turned away while the dialog is active.
			this.loadingResult = false;
			yield return new WaitForSeconds(0.2f);
			Indicator.Hide(Indicator.Type.Transition, true, null);
			// The models built in PlayCoroutine are destroyed only once the result dialog is in
			// place.
			if (this.gachaAnimation.artifactModel != null)
			{
				UnityEngine.Object.Destroy(this.gachaAnimation.artifactModel);
			}
			if (this.gachaAnimation.npcModel != null)
			{
				UnityEngine.Object.Destroy(this.gachaAnimation.npcModel);
			}
			this.gachaAnimation.ClearEffects();
		}

		/// <summary>
		/// Needs resultDialog from an earlier ShowResultDialog. It waits for CloseAsync, then
		/// checks once per frame until the scene manager no longer reports the result dialog as
		/// active.
		/// </summary>
		public System.Collections.IEnumerator OnSkippedGachaResult()
		{
			yield return CoroutineWrapper.BeginCoroutine(this.resultDialog.CloseAsync(), null);
			while (Global.SceneManager.DialogIsActive(App.Util.SceneManager.Prefabs.GachaResultDialog))
			{
				yield return 0;
			}
		}
	}
}
