/*
 * Bounces the object twice along local Y for as long as it is enabled. A sequence of four tweens
 * rises to distance1, falls back to zero, rises to distance2 and falls again. The coroutine then
 * waits delay seconds and restarts itself. OnDisable stops the coroutine and kills the current
 * sequence.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

namespace App.View.Quest {
	public class BonusTogetherView : ViewBase {
		[SerializeField]
		private float delay = 10f;
		[SerializeField]
		private float distance1 = 20f;
		[SerializeField]
		private float distance2 = 20f;
		[SerializeField]
		private float[] times = new float[] {
			0.3f, 0.3f, 0.3f, 0.3f
		};

		private Sequence seqWaveReward;
		private Coroutine coroutine;

		private void OnEnable() {
			coroutine = StartCoroutine( AnimationRun() );
		}

		private void OnDisable() {
			if (coroutine != null) {
				StopCoroutine( coroutine );
				coroutine = null;
			}
			if (seqWaveReward != null) {
				seqWaveReward.Kill();
				seqWaveReward = null;
			}
		}

		private IEnumerator AnimationRun() {
			seqWaveReward = new Sequence();
			seqWaveReward.Insert(
				0, HOTween.To(
					transform, times[0], new TweenParms()
						.Prop( "localPosition", new Vector3( 0, distance1, 0 ) )
						.Ease( EaseType.EaseOutQuart )
				)
			);
			// Each tween starts at the sum of the earlier durations, so the steps run back to
			// back. With the default times they start at 0, 0.3, 0.6 and 0.9 s, for 1.2 s in
			// total.
			seqWaveReward.Insert(
				times[0], HOTween.To(
					transform, times[1], new TweenParms()
						.Prop( "localPosition", Vector3.zero )
						.Ease( EaseType.EaseInQuart )
				)
			);
			seqWaveReward.Insert(
				times[0] + times[1], HOTween.To(
					transform, times[2], new TweenParms()
						.Prop( "localPosition", new Vector3( 0, distance2, 0 ) )
						.Ease( EaseType.EaseOutQuart )
				)
			);
			seqWaveReward.Insert(
				times[0] + times[1] + times[2], HOTween.To(
					transform, times[3], new TweenParms()
						.Prop( "localPosition", Vector3.zero )
						.Ease( EaseType.EaseInQuart )
				)
			);
			seqWaveReward.Play();

			// The delay runs from the start of the bounce. With the defaults, the 10 s cycle
			// already includes the 1.2 s of motion.
			yield return new WaitForSeconds( delay );
			// The new handle replaces the old one, so OnDisable always stops the latest coroutine.
			coroutine = StartCoroutine( AnimationRun() );
		}
	}

}
