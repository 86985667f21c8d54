/*
 * Sweeps a light sprite diagonally across a skill menu button every five seconds. Update counts
 * lightTime down, and at zero it places the light at the bottom right, tweens it to the top left
 * over SPEED seconds, hides it on completion and resets the timer. Because lightTime starts at
 * zero, the first sweep runs on the first frame.
 */
using UnityEngine;
using Holoville.HOTween;

namespace App.View.Quest
{
	/// <summary>
	/// スキル強化メニューのボタンに光を走らせるクラスです。
	/// </summary>
	public class CommandIconLightView : MonoBehaviour {
		/// <summary>
		/// 移動速度
		/// </summary>
		private const float SPEED = 0.5f;

		/// <summary>
		/// 5秒に1回光る
		/// </summary>
		private const float lightDeltaTime = 5f;

		/// <summary>
		/// 光っている部分
		/// </summary>
		[SerializeField]
		private UISprite light;
		private float lightTime;

		private void Update() {
			// 一定間隔で光らせる
			lightTime -= Time.deltaTime;
			if (lightTime <= 0) {
				// The offset is half the sprite width. A width of 40 moves the light from (20,
				// -20) to (-20, 20).
				float diff = light.width * 0.5f;
				light.gameObject.SetActive( true );
				light.transform.localPosition = new Vector3( diff, -diff, 0 );

				HOTween.To( light.transform, SPEED, new TweenParms()
					.Prop( "localPosition", new Vector3( -diff, diff, 0 ) )
					.Ease( EaseType.EaseInBack )
					.OnComplete( () => light.gameObject.SetActive( false ) )
				);
				lightTime = lightDeltaTime;
			}
		}
	}
}
