/*
 * One row of a level-up result, with labels for the parameter name, the resulting value and the
 * increment. The value setters blank their label when given zero. shouldPlayAnimation depends on
 * the increment label's text, so increment must be set before it is read. ResetAnimation hides the
 * increment, and PlayAnimation fades it in with a hop. SkipAnimation jumps straight to the visible
 * resting state.
 */
using UnityEngine;
using App.View.Common;
using App.Util;
using Holoville.HOTween;

namespace App.View.Quest {
	public class CharaLevelUpParameterView : ViewBase {
		[SerializeField]
		private UILabel labelParameterName;
		[SerializeField]
		private UILabel labelResultValue;
		[SerializeField]
		private UILabel labelIncrement;

		public string parameterName { set { labelParameterName.text = string.IsNullOrEmpty( value ) ? string.Empty : value; } }
		public int resultValue { set { labelResultValue.text = value == 0 ? string.Empty : value.ToString(); } }
		/// <summary>
		/// An increment of 3 shows "+ 3". Zero leaves the label empty, so shouldPlayAnimation
		/// becomes false.
		/// </summary>
		public int increment { set { labelIncrement.text = value == 0 ? string.Empty : "+ " + value.ToString(); } }
		public bool shouldPlayAnimation { get { return !string.IsNullOrEmpty( labelIncrement.text ); } }

		/// <summary>
		/// アニメーションの表示状態を初期状態にリセットします。
		/// </summary>
		public void ResetAnimation() {
			labelIncrement.alpha = 0f;
		}

		/// <summary>
		/// アニメーションを中断します。
		/// </summary>
		public void SkipAnimation() {
			labelIncrement.alpha = 1f;
			Vector3 p = labelIncrement.transform.localPosition;
			// Puts the label at y 0 with full alpha. That is where the hop ends when the label
			// starts at y 0.
			p.y = 0;
			labelIncrement.transform.localPosition = p;
		}

		/// <summary>
		/// レベルアップのアニメーションを行います。
		/// </summary>
		public void PlayAnimation() {
			Sy.Util.SyAudio.PlaySystemSE( "sys_cast_skill_a" );
			Sequence seqWaveReward = new Sequence();
			seqWaveReward.Insert(
				0, HOTween.To(
					labelIncrement, 0.2f, "alpha", 1f
				)
			);

			// Both moves are relative (the true flag): up 35 during 0.1–0.3 s, then down 35 during
			// 0.2–0.4 s. The two offsets cancel, while the alpha fades in over the first 0.2 s.
			seqWaveReward.Insert(
				0.1f, HOTween.To(
					labelIncrement.transform, 0.2f, new TweenParms()
						.Prop( "localPosition", new Vector3( 0, 35f, 0 ), true )
						.Ease( EaseType.EaseOutQuart )
				)
			);
			seqWaveReward.Insert(
				0.2f, HOTween.To(
					labelIncrement.transform, 0.2f, new TweenParms()
						.Prop( "localPosition", new Vector3( 0, -35f, 0 ), true )
						.Ease( EaseType.EaseInQuart )
				)
			);
			seqWaveReward.Play();
		}
	}
}
