/*
 * Keeps at most one loading indicator on screen. Each kind's prefab is loaded from Resources on
 * first use and the instance is cached by prefab path. Show records the type it shows, and Hide
 * acts only when given that same type, so calls must be paired by type.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using App.Util;

namespace App.View.Common.Animation
{
	public class Indicator {
		public enum Type {
			Transition,
			Transmitting,
			TransitionMiddle,
			Tips,
			TipsBattle,
			InitialDataDownload,
			None,
			Toryo
		}
		private static IndicatorAnimation indicatorAnimation;
		/// <summary>
		/// Transition and Transmitting share one prefab, as do Tips and TipsBattle; None has no
		/// entry, so looking it up throws.
		/// </summary>
		private static readonly Dictionary<Type, string> loadingPaths = new Dictionary<Type, string> {
			{ Type.Transition, "Prefabs/Indicator" },
			{ Type.Transmitting, "Prefabs/Indicator" },
			{ Type.TransitionMiddle, "Prefabs/IndicatorMiddle" },
			{ Type.Tips, "Prefabs/IndicatorWithTips" },
			{ Type.TipsBattle, "Prefabs/IndicatorWithTips" },
			{ Type.InitialDataDownload, "Prefabs/IndicatorDownload" },
			{ Type.Toryo, "Prefabs/IndicatorToryo" }
		};
		
		private static readonly Dictionary<string, IndicatorAnimation> loadingAnimations = new Dictionary<string, IndicatorAnimation>();
		
		private static Type currentAnimation = Type.None;

		public static void Preload()
		{
		}

		public static void Show(Type type, string text = "", bool hideDisplay = true, Action complete = null, Action onClick = null)
		{
			// A second Show while one is up is ignored, even for another type.
			if (indicatorAnimation != null) return;
			var animation = GetLoadingAnimation(type);
			animation.Init(type, text);
			animation.Show(hideDisplay, complete, onClick);
			indicatorAnimation = animation;
			currentAnimation = type;
		}
		
		public static void Hide(Type type = Type.Transition, bool hideDisplay = true, Action complete = null)
		{
			// Hide for any type other than the shown one, including the default Transition, does
			// nothing.
			if (type != currentAnimation) return;
			var animation = GetLoadingAnimation(type);
			animation.Hide(hideDisplay, complete);
			indicatorAnimation = null;
			currentAnimation = Type.None;
			
			SySingleton<SyResourcesSlot>.Instance.Tips.Destroy();
		}

		public static bool IsShow(Type type)
		{
			var path = loadingPaths[type];
			// Checks the cached instance's active flag rather than currentAnimation, so a type
			// sharing a prefab with the shown one also reports true.
			return loadingAnimations.ContainsKey(path) && loadingAnimations[path] != null && loadingAnimations[path].gameObject.activeSelf;
		}

		public static IndicatorAnimation GetLoadingAnimation(Type type)
		{
			var path = loadingPaths[type];
			if (loadingAnimations.ContainsKey(path))
			{
				if (loadingAnimations[path] != null)
				{
					return loadingAnimations[path];
				}
				// A destroyed Unity object compares equal to null, so its stale entry is dropped
				// and the prefab is loaded again.
				loadingAnimations.Remove(path);
			}
			var indicator = UnityEngine.Object.Instantiate(Resources.Load(path)) as GameObject;
			// The download indicator is not kept across scene loads, so a scene change destroys it
			// and its next use reloads it through the check above.
			if (type != Type.InitialDataDownload)
			{
				UnityEngine.Object.DontDestroyOnLoad(indicator);
			}
			var animation = indicator.GetComponent<IndicatorAnimation>();
			loadingAnimations.Add(path, animation);
			
			return animation;
		}
		
		public static GameObject GetCurrentIndicator()
		{
			return indicatorAnimation == null ? null : indicatorAnimation.gameObject;
		}
	}
}
