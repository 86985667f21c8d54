/*
 * Runs the quest result reward dialog. OnLoad hands any "reward" request value to the dispatcher,
 * takes the chest list view from the request, shrinks every panel to zero scale and starts
 * PlayAnimation. PlayAnimation pops in the title and each reward panel in turn, then plays every
 * reward view's chest animation, and then each view's item animation, calling SubTreasureChest
 * first. isEndAnimation decides what ClickBackButton does: while it is false a click skips the
 * animation, and once it is true a click sends "Next" to the parent controller. Update counts
 * elapsed time and, once the configured auto-play delay has passed, forces that flag and clicks
 * back itself.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Holoville.HOTween;
using Sy.Util;
using App.View.Quest;
using App.Model.Master;
using App.Util;
using BattleServer.Shared.Logic;

namespace App.Controller.Quest
{
	public class QuestRewardDialogController : DialogController
	{
		/// <summary>
		/// Seconds after a skip before isEndAnimation turns true, so a tap within that window skips
		/// again instead of advancing.
		/// </summary>
		private const float END_AINATION_WAIT_TIME = 0.75f;

		[SerializeField]
		private GameObject prefabView = null;
		[SerializeField]
		private UIGrid grid = null;
		/// <summary>
		/// Reward views played in list order by PlayAnimation and snapped to their end by
		/// SkipAnimation.
		/// </summary>
		private List<RewardItemView> viewRewards = new List<RewardItemView> ();
		/// <summary>
		/// False means a back click skips the animation, and true means it advances;
		/// PlayAnimation's end, the skip delay and Update each set it.
		/// </summary>
		private bool isEndAnimation;
		/// <summary>
		/// A panel whose flag is false stays at zero scale in both the animated and the skipped
		/// path.
		/// </summary>
		private bool isLeaderBonus;
		private bool isPremiumBonus;
		private bool isBeginnerBonus;
		/// <summary>
		/// Comes from the request's "chests" entry in OnLoad, so both animation paths need OnLoad
		/// to have run first.
		/// </summary>
		private TreasureChestListView chests = null;

		/// <summary>
		/// Seconds counted by Update while no confirm dialog is open; OnLoad and each auto-advance
		/// reset it to zero.
		/// </summary>
		private float timeToNext;



		// ------------------------------------------------------------------------------- //
		// property
		// ------------------------------------------------------------------------------- //


		private Transform titleText {
			// Each panel property looks up its child by name on every access; a missing child
			// gives null, and setting its scale would then throw.
			get { return transform.FindChild ("TitleBar"); }
		}

		private Transform waveReward {
			get { return transform.FindChild ("WaveReward"); }
		}

		private Transform clearReward {
			get { return transform.FindChild ("ClearReward"); }
		}

		private Transform leaderReward {
			get { return transform.FindChild ("LeaderReward"); }
		}

		private Transform premiumReward {
			get { return transform.FindChild ("PremiumReward"); }
		}

		private Transform beginnerReward {
			get { return transform.FindChild ("BeginnerReward"); }
		}




		// ------------------------------------------------------------------------------- //
		// function
		// ------------------------------------------------------------------------------- //

		public override void Awake ()
		{
			base.Awake ();
			AddPanelsMuti (
				QuestProcessWrap.GetChatWindowPanels ()
			);
		}



		/// <summary>
		/// The quest result hands on the battle's chest list and its reward, which the dialog's views show; the reward panels then pop in.
		/// </summary>
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			if (request.Has("reward"))
			{
				dispatcher.Set("reward", request.Get<object>("reward"));
				dispatcher.Notify();
			}
			// The chest list is read and the animation started only after the base load has
			// completed.
			yield return CoroutineWrapper.BeginCoroutine(base.OnLoad(request), this);
			chests = request.Get<TreasureChestListView>("chests");
			isEndAnimation = false;
			timeToNext = 0f;
			// Starts every panel at zero scale, with no tween left over from an earlier showing.
			ResetAnimation();
			// Started by name so that SkipAnimation's StopCoroutine("PlayAnimation") can stop it.
			StartCoroutine("PlayAnimation");
		}

		public override YieldInstruction Unload()
		{
			ResetAnimation ();
			var childList = grid.GetChildList ();
			childList.ForEach (child => {
				UnityEngine.Object.Destroy(child.gameObject);
			});
			childList.Clear ();
			viewRewards.Clear ();
			return base.Unload();
		}

		
		
		private void ResetAnimation()
		{
			// Kill with no arguments stops every running HOTween tween, not only this dialog's.
			HOTween.Kill();
			titleText.localScale = Vector3.zero;
			waveReward.localScale = Vector3.zero;
			clearReward.localScale = Vector3.zero;
			leaderReward.localScale = Vector3.zero;
			premiumReward.localScale = Vector3.zero;
			beginnerReward.localScale = Vector3.zero;
		}

		private void SkipAnimation() {
			HOTween.Kill();
			StopCoroutine ("PlayAnimation");
			titleText.localScale = Vector3.one;
			waveReward.localScale = Vector3.one;
			clearReward.localScale = Vector3.one;
			if (isLeaderBonus) {
				leaderReward.localScale = Vector3.one;
			}
			if (isPremiumBonus)
			{
				premiumReward.localScale = Vector3.one;
			}
			if (isBeginnerBonus)
			{
				beginnerReward.localScale = Vector3.one;
			}
			foreach (var itemView in viewRewards)
			{
				itemView.SkipAnimation();
			}
			// Chests are cleared at once, because the views that had not yet reached their
			// SubTreasureChest call never will.
			chests.ClearTreasureChest();
			// The flag is not set here, so a tap during the wait skips again instead of advancing.
			CoroutineWrapper.BeginCoroutine (SetEndAnimationAfterWaitTime (), this);
		}

		private IEnumerator PlayAnimation()
		{
			yield return new WaitForSeconds(0.4f);
			var titleTextReward = new Sequence();
			// Each pop grows to double size in 0.1s and shrinks back to normal in the next 0.1s.
			// The title starts at 0.4s, the wave panel at 0.8s and the clear panel at 1.2s.
			titleTextReward.Insert(0f, HOTween.To(titleText, 0.1f, new TweenParms().Prop("localScale", Vector3.one * 2f).Ease(EaseType.EaseInQuart)));
			titleTextReward.Insert(0.1f, HOTween.To(titleText, 0.1f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutQuart)));
			titleTextReward.Play();
			SyAudio.PlaySystemSE("sys_chest_drop");
			yield return new WaitForSeconds(0.4f);
			var seqWaveReward = new Sequence();
			seqWaveReward.Insert(0f, HOTween.To(waveReward, 0.1f, new TweenParms().Prop("localScale", Vector3.one * 2f).Ease(EaseType.EaseInQuart)));
			seqWaveReward.Insert(0.1f, HOTween.To(waveReward, 0.1f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutQuart)));
			seqWaveReward.Play();
			SyAudio.PlaySystemSE("sys_chest_drop");
			yield return new WaitForSeconds(0.4f);
			var seqClearReward = new Sequence();
			seqClearReward.Insert(0f, HOTween.To(clearReward, 0.1f, new TweenParms().Prop("localScale", Vector3.one * 2f).Ease(EaseType.EaseInQuart)));
			seqClearReward.Insert(0.1f, HOTween.To(clearReward, 0.1f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutQuart)));
			seqClearReward.Play();
			SyAudio.PlaySystemSE("sys_chest_drop");
			yield return new WaitForSeconds(0.4f);
			// Each enabled bonus panel adds one more pop and another 0.4s before the chest
			// animations.
			if (isLeaderBonus) {
				var seqLeaderReward = new Sequence();
				seqLeaderReward.Insert(0f, HOTween.To(leaderReward, 0.1f, new TweenParms().Prop("localScale", Vector3.one * 2f).Ease(EaseType.EaseInQuart)));
				seqLeaderReward.Insert(0.1f, HOTween.To(leaderReward, 0.1f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutQuart)));
				seqLeaderReward.Play();
				SyAudio.PlaySystemSE("sys_chest_drop");
				yield return new WaitForSeconds(0.4f);
			}
			if (isPremiumBonus) {
				var seqPremiumReward = new Sequence();
				seqPremiumReward.Insert(0f, HOTween.To(premiumReward, 0.1f, new TweenParms().Prop("localScale", Vector3.one * 2f).Ease(EaseType.EaseInQuart)));
				seqPremiumReward.Insert(0.1f, HOTween.To(premiumReward, 0.1f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutQuart)));
				seqPremiumReward.Play();
				SyAudio.PlaySystemSE("sys_chest_drop");
				yield return new WaitForSeconds(0.4f);
			}
			if (isBeginnerBonus)
			{
				var seqBeginnerReward = new Sequence();
				seqBeginnerReward.Insert(0f, HOTween.To(beginnerReward, 0.1f, new TweenParms().Prop("localScale", Vector3.one * 2f).Ease(EaseType.EaseInQuart)));
				seqBeginnerReward.Insert(0.1f, HOTween.To(beginnerReward, 0.1f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutQuart)));
				seqBeginnerReward.Play();
				SyAudio.PlaySystemSE("sys_chest_drop");
				yield return new WaitForSeconds(0.4f);
			}
			// Each view's chest animation is awaited in turn, with 0.2s between views.
			foreach (var view in viewRewards) {
				yield return CoroutineWrapper.BeginCoroutine (view.PlayChestAnimation ());
				yield return new WaitForSeconds (0.2f);
			}
			yield return new WaitForSeconds(0.4f);
			foreach (var view in viewRewards) {
				// A view's chest is passed to the list before that view plays its own animation.
				chests.SubTreasureChest(view.chestType);
				yield return CoroutineWrapper.BeginCoroutine (view.PlayAnimation ());
				yield return new WaitForSeconds (0.5f);
			}

			isEndAnimation = true;
		}

		private IEnumerator SetEndAnimationAfterWaitTime() {
			yield return new WaitForSeconds (END_AINATION_WAIT_TIME);
			isEndAnimation = true;
		}

		private void Update () {
			// While any confirm dialog is stacked, the timer pauses and no auto-advance happens.
			if (SySingleton<ConfirmDialogManager>.Instance.controllerStack.Count > 0) {
				return;
			}
			timeToNext += Time.deltaTime;
			// Both conditions must hold. The timer keeps growing past the delay, so the advance
			// fires on the first frame that auto move becomes allowed.
			if (timeToNext > SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.autoPlaySpeed.questResult
				&& QuestProcessWrap.CanAutoMoveNextResult()) {
				// Forcing the flag makes ClickBackButton advance instead of skipping, even in the
				// middle of the animation.
				isEndAnimation = true;
				ClickBackButton ();
				timeToNext = 0f;
			}
		}

		public void ClickBackButton()
		{
			if (!isEndAnimation) {
				SkipAnimation ();
				return;
			}
			// The parent receives this dialog as the argument of its Next message.
			GetParentController ().SendMessage ("Next", this);
		}
	}
}
