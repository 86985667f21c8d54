/*
 * Fades a sprite's alpha in with HOTween as a glow and returns the running tween.
 */
using UnityEngine;
using Holoville.HOTween;

namespace App.View.Common.Animation
{
	public class Lighting
	{
		/// <summary>
		/// グローアニメーション再生
		/// </summary>
		/// <param name="sprite">スプライト</param>
		/// <param name="speed">アニメーション速度[sec]</param>
		/// <param name="loop">ループ再生するか</param>
		/// <param name="turnOff">アニメーション後にアルファ値を０に戻すか</param>
		/// <returns>Holoville.HOTween.Tweener</returns>
		public static Tweener Play(SpriteView sprite,float speed = 0.15f,bool loop = false,bool turnOff = true)
		{
			sprite.alpha = 0.0f;
			sprite.gameObject.SetActive(true);

			// Yoyo loop counts: with loop set, the tween repeats forever. With turnOff, 2 runs go
			// from 0 up to 0.8 and back to 0, and then the sprite is hidden. Otherwise 1 run
			// leaves it at 1.
			return HOTween.To(
				sprite,
				speed,
				new TweenParms()
					.Prop(
						"alpha", 
						turnOff ? 0.8 : 1, // シーンで使われている値が「0.8」なので合わせておく.
						false
					)
					.Loops(
						loop ? -1 : (turnOff ? 2 : 1), 
						LoopType.Yoyo
						)
					.Ease(EaseType.EaseOutCubic)
					.OnComplete(() => {
						if(turnOff)
						{
							sprite.alpha = 0.0f;
							sprite.gameObject.SetActive(false);
						}
					})
			);
		}
	}
}
