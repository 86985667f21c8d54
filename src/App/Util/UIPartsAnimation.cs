/*
 * Singleton that hands out the tween components of shared button animations. The animation prefab
 * is loaded from Resources on first use and cached. Each animation type then selects a named child
 * of that prefab, and the UITweener components on that child are returned.
 */
using UnityEngine;
using BattleServer.Shared.UnityWrap;

namespace App.Util
{
	/// <summary>
	/// UIアニメーションクラス
	/// 共通のアニメーションをここから設定する
	/// </summary>
	public class UIPartsAnimation : SySingleton<UIPartsAnimation>
	{
		/// <summary>
		/// TweenAnimations.prefabパスのスタート
		/// </summary>
		private const string PREFAB_PATH = "Animations/TweenAnimations";

		#region 取得可能なアニメーション一覧
		/// <summary>
		/// 取得可能なアニメーション一覧
		/// </summary>
		public enum AnimationType
		{
			/// <summary>
			/// Has no case in GetAnimation, so asking for it logs an error and returns null.
			/// </summary>
			None,
			ButtonClick,			//ボタンクリック時のアニメーション
			ButtonPress,			//ボタン長押し中のアニメーション
			ButtonRelease,			//ボタンを離した時のアニメーション
		}
		#endregion //取得可能なアニメーション一覧

		#region Variableノード
		/// <summary>
		/// TweenAnimations.prefabを格納する変数
		/// </summary>
		private GameObject animationPrefab_;
		#endregion //Variableノード
		
		#region プロパティノード
		/// <summary>
		/// TweenAnimations.prefab取得プロパティ
		/// </summary>
		private GameObject AnimationPrefab
		{
			get
			{
				// Unity's null check also treats a destroyed prefab as null, so the prefab is
				// reloaded in that case; a failed load leaves it null and is retried on the next
				// access.
				if (animationPrefab_ == null)
				{
					animationPrefab_ = Resources.Load(PREFAB_PATH) as GameObject;
				}

				return animationPrefab_;
			}
		}
		#endregion //プロパティノード

		/// <summary>
		/// アニメーションを取得する
		/// </summary>
		/// <param name="animation"></param>
		/// <returns>取得したアニメーションのGameObject</returns>
		public UITweener[] GetAnimation(AnimationType animation)
		{
			Transform animationObject = null;

			// Any value without a case here leaves animationObject null, which falls through to
			// the error below.
			switch (animation)
			{
			case AnimationType.ButtonClick:
				animationObject = AnimationPrefab.transform.FindChild("ButtonClickAnimation");
				break;
			case AnimationType.ButtonPress:
				animationObject = AnimationPrefab.transform.FindChild("ButtonPressAnimation");
				break;
			case AnimationType.ButtonRelease:
				animationObject = AnimationPrefab.transform.FindChild("ButtonReleaseAnimation");
				break;
			}

			if (animationObject == null)
			{
				DebugWrap.LogError("could not find objetct: " + animation);
				return null;
			}

			// Returns every tweener on the found child, and an empty array if the child has none.
			return animationObject.GetComponents<UITweener>();
		}
	}
}
