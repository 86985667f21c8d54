/*
 * Plays a queue of event notices on the event screen, driven by one-shot flags that EventManager
 * builds from the current FeatureInfo. Show runs again after each step ends, called from the
 * scenario callback, a dialog's close event or the end of the EP rewards. Each time, it handles
 * the first flag still set, in a fixed order: scenario, friend-up dialog, EP rewards, then
 * friend-max dialog. Each flag is cleared before its step starts, so a step runs at most once per
 * SetEvent, and when no flag is left the controller receives AnimationEnd. EP rewards are shown
 * one key at a time, with HOTween scale pops.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using App.Controller.Event;
using App.View.Common;
using App.Model;
using App.Util;
using Holoville.HOTween;
using Sy.Util;

namespace App
{
	namespace View.Event
	{
		/// <summary>
		/// Holds the pending steps for one event showing; epRewardKeys is set only when epReward
		/// has entries, and it is read only while showEPAnimation was set.
		/// </summary>
		class EventManager
		{
			public bool showInitAnimation;
			public bool friendUp;
			public bool showEPAnimation;
			public bool friendMax;
			public List<string> epRewardKeys;

			public EventManager(Model.Master.FeatureInfo featureInfo)
			{
				showInitAnimation = !string.IsNullOrEmpty(featureInfo.scenarioId);
				friendUp = (featureInfo.friendUp != null && featureInfo.friendUp.Length > 0);
				if(featureInfo.epReward != null && featureInfo.epReward.Count > 0)
				{
					showEPAnimation = true;
					// Copies the keys in the dictionary's enumeration order; EventRewardAnimation
					// uses them from the front.
					epRewardKeys = new List<string>(featureInfo.epReward.Keys);
				}
				friendMax = (featureInfo.friendMaxUp != null);
			}
		}

		public class EventView : ViewBase
		{
			[SerializeField]
			private GameObject epRewardAnimation;
			[SerializeField]
			private GameObject epRewardDialog;
			[SerializeField]
			private NGUI.NGUIUILabel epRewardTitle;
			[SerializeField]
			private NGUI.NGUIUILabel epRewardTitleShadow;
			[SerializeField]
			private TextView epRewardItem;
			[SerializeField]
			private BonusContentView bonusContentView;
			private EventManager manager;
			private bool isRunning;

			/// <summary>
			/// Must run before Show, because Show reads manager without a null check.
			/// </summary>
			public void SetEvent()
			{
				manager = new EventManager(Global.FeatureService.featureInfo);
				Show();
			}

			/// <summary>
			/// Runs after the scenario script ends, waits each frame until the controller is active
			/// again, then moves the chain on.
			/// </summary>
			private IEnumerator CallbackExecuteScript()
			{
				SyAudio.PlayBGM("myroom", true);
				while (!GetController().isActiveAndEnabled)
				{
					yield return 0;
				}
				Show();
			}

			public void Show()
			{
				EventController controller = GetController() as EventController;
				// The background stays on for every step except scenario playback, which turns it
				// off.
				if(controller != null)
					controller.BackgroundActive(true);
				if (manager.showInitAnimation)
				{
					if (controller != null)
						controller.BackgroundActive(false);
                    // The flag is cleared before ExecuteScript so that the callback's call to Show
                    // goes on to the next step instead of playing the scenario again.
                    manager.showInitAnimation = false;
					Global.ScenarioManager.ExecuteScript(Global.FeatureService.featureInfo.scenarioId, CallbackExecuteScript, sceneAnimation: true);
					return;
				}
				else if (manager.friendUp)
				{
					manager.friendUp = false;
					ShowFriendUpDialog();
					return;
				}
				else if (manager.showEPAnimation)
				{
					manager.showEPAnimation = false;
					CoroutineWrapper.BeginCoroutine(EventReward(), this);
					return;
				}
				else if (manager.friendMax)
				{
					manager.friendMax = false;
					ShowFriendMaxDialog();
					return;
				}
				GetController().SendMessage("AnimationEnd");
			}

			/// <summary>
			/// Lists at most three friend names, one per line; the closing line uses the "more"
			/// wording when there are more entries than listed, and includes the total, so five
			/// friends give three lines plus the MoreEnd text with 5.
			/// </summary>
			private void ShowFriendUpDialog()
			{
				string title = Localization.Get("EventFriendUpTitle");
				List<string> Messages = new List<string>();
				foreach (var friend in Global.FeatureService.featureInfo.friendUp)
				{
					Messages.Add(string.Format(Localization.Get("EventFriendUpMessageCenter"), friend.name));
					if(Messages.Count >= 3) break;
				}
				string messageCenter = string.Join("\n", Messages.ToArray());
				string messageEnd = string.Format(Localization.Get(Global.FeatureService.featureInfo.friendUp.Length > Messages.Count ? "EventFriendUpMessageMoreEnd" : "EventFriendUpMessageEnd"), Global.FeatureService.featureInfo.friendUp.Length);

				CoroutineWrapper.BeginCoroutine(ShowDialog(title, messageCenter, messageEnd), null);
			}

			private void ShowFriendMaxDialog()
			{
				string name = Global.FeatureService.featureInfo.epName;
				Model.Master.FriendMaxUp friendMaxUpData = Global.FeatureService.featureInfo.friendMaxUp;

				string title = Localization.Get("EventFriendMaxTitle");
				string messageCenter = name + string.Format(Localization.Get("EventFriendMaxMessageCenter"), friendMaxUpData.ep, friendMaxUpData.previous, friendMaxUpData.now);
				string messageEnd = Localization.Get("EventFriendMaxMessageEnd");

				CoroutineWrapper.BeginCoroutine(ShowDialog(title, messageCenter, messageEnd), null);
			}

			/// <summary>
			/// The close event is Show, so closing the dialog advances the queue; an
			/// EventConfirmDialog already open is waited out first, because both notices use that
			/// same prefab.
			/// </summary>
			private IEnumerator ShowDialog(string title, string messageCenter, string messageEnd)
			{
				App.Controller.DialogController.OnCloseStart closeEvent = Show;
				Controller.ControllerRequest request = Controller.ControllerRequest.Create(
					new object[]{
						"dialogTitle", title, "dialogMessageCenter", messageCenter, "dialogMessageEnd", messageEnd, "closeEvent", closeEvent
					}
				);

				Controller.DialogController dialog = Global.SceneManager.FindDialog(Util.SceneManager.Prefabs.EventConfirmDialog);
				while(dialog != null && dialog.isActiveAndEnabled)
				{
					yield return 0;
				}
				CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.EventConfirmDialog, request, true), null);
			}

			/// <summary>
			/// Plays the intro effect, with sounds at 1.1 s and 2.3 s, then opens the reward dialog
			/// and starts the first reward.
			/// </summary>
			private IEnumerator EventReward()
			{
				epRewardAnimation.SetActive(true);
				yield return new WaitForSeconds(1.1f);
				SyAudio.PlaySystemSE("sys_job_change");
                yield return new WaitForSeconds(1.2f);
                SyAudio.PlaySystemSE("sys_chest_get");
				epRewardDialog.SetActive(true);
                EventRewardShow();
			}

            /// <summary>
            /// When no keys remain, it hides the reward UI and returns to Show; while a reward is
            /// animating, or any HOTween tween is playing, repeated calls do nothing, so a reward
            /// cannot be skipped mid-pop.
            /// </summary>
            private void EventRewardShow()
            {
				if (manager.epRewardKeys.Count == 0)
				{
					epRewardAnimation.SetActive(false);
					epRewardDialog.SetActive(false);
					Show();
					return;
				}

				if(isRunning || HOTween.GetAllPlayingTweens().Count > 0)
					return;

				CoroutineWrapper.BeginCoroutine(EventRewardAnimation(), this);
			}

			/// <summary>
			/// The first key is removed as soon as it is taken, so each reward key is shown exactly
			/// once.
			/// </summary>
			private IEnumerator EventRewardAnimation()
			{
				isRunning = true;
				string key = manager.epRewardKeys[0];
				manager.epRewardKeys.RemoveAt(0);
				BonusContent content = Global.FeatureService.featureInfo.epReward[key];

				string epName = Global.FeatureService.featureInfo.epName;

				epRewardTitle.text = epName + string.Format(Localization.Get("EventEpRewardTitle"), key);
				epRewardTitleShadow.text = epName + string.Format(Localization.Get("EventEpRewardTitle"), key);
				bonusContentView.content = content;
				// Lupi and orb rewards show the quantity followed by the currency label; any other
				// content shows its name, "x" and the quantity.
				if(content.type == BonusContentType.lupi)
				{
					epRewardItem.text = string.Format("{0}{1}", content.quantity, Localization.Get("Lupi"));
				}
				else if(content.type == BonusContentType.orb)
				{
					epRewardItem.text = string.Format("{0}{1}", content.quantity, Localization.Get("Orb"));
				}
				else
				{
					epRewardItem.text = string.Format("{0}x{1}", bonusContentView.bonusContentName, content.quantity);
				}

				bonusContentView.QuantityHide();
				// Shrinks the icon's collider to zero size so touches cannot hit the reward icon.
				BoxCollider collider = bonusContentView.GetComponentInChildren<BoxCollider>();
				if(collider != null)
					collider.size = Vector3.zero;
				// Starts the title and item from zero scale, so each one appears only through its
				// pop tween.
				ResetAnimation();

				yield return new WaitForSeconds(0.5f);

				// Each pop scales from zero up to double size over 0.1 s, then settles to normal
				// size over the next 0.1 s.
				Sequence seqWaveRewardIcon = new Sequence();
				seqWaveRewardIcon.Insert(0f, HOTween.To(epRewardTitle.transform.parent, 0.1f, new TweenParms().Prop("localScale", Vector3.one * 2, false).Ease(EaseType.EaseInQuart)));
				seqWaveRewardIcon.Insert(0.1f, HOTween.To(epRewardTitle.transform.parent, 0.1f, new TweenParms().Prop("localScale", Vector3.one, false).Ease(EaseType.EaseOutQuart)));
				seqWaveRewardIcon.Play();
				
				SyAudio.PlaySystemSE("sys_chest_drop");
				yield return new WaitForSeconds(0.7f);

				Sequence seqWaveRewardItem = new Sequence();
				seqWaveRewardItem.Insert(0f, HOTween.To(epRewardItem.transform.parent, 0.1f, new TweenParms().Prop("localScale", Vector3.one * 2, false).Ease(EaseType.EaseInQuart)));
				seqWaveRewardItem.Insert(0.1f, HOTween.To(epRewardItem.transform.parent, 0.1f, new TweenParms().Prop("localScale", Vector3.one, false).Ease(EaseType.EaseOutQuart)));
				seqWaveRewardItem.Play();

				SyAudio.PlaySystemSE("sys_cast_skill_a");
				// isRunning is cleared once the item pop has started; EventRewardShow's tween
				// check still blocks until that pop ends.
				isRunning = false;
			}

			private void ResetAnimation()
			{
				// Kill with no arguments stops every HOTween tween, not just this view's.
				HOTween.Kill();
				epRewardTitle.transform.parent.localScale = Vector3.zero;
				epRewardItem.transform.parent.localScale = Vector3.zero;
			}

			private void OnClickBackToMyPage()
			{
				CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(SceneManager.Panel.QuestTopPanel), null);
			}
		}
	}
}
