// Stand-in for HOTween (namespace Holoville.HOTween), the tween engine: HOTween.To/From make tweens
// that set the named property or field of their target by reflection, frame by frame (a hidden engine
// object drives them with Time.deltaTime), end on their end value and then fire OnComplete. Sequences,
// ids, Kill, Complete, Pause and IsTweening work on the running tweens.
using System.Collections.Generic;
using UnityEngine;

namespace Holoville.HOTween
{
	public static class HOTween
	{
		static readonly List<TweenComponent> running = new List<TweenComponent>();
		static Runner runner;

		/// <summary>Makes the hidden object that drives the tweens (done by the first tween anyway).</summary>
		public static void Init(bool permanentInstance, bool renameInstanceToCountTweens, bool allowOverwriteManager)
		{
			EnsureRunner();
		}

		public static Tweener To(object target, float duration, TweenParms parms)
		{
			return Add(new Tweener(target, duration, parms, false));
		}

		public static Tweener To(object target, float duration, string propertyName, object endValue)
		{
			return To(target, duration, new TweenParms().Prop(propertyName, endValue));
		}

		/// <summary>Sets the properties to the given values at once and tweens them back to their present ones.</summary>
		public static Tweener From(object target, float duration, TweenParms parms)
		{
			return Add(new Tweener(target, duration, parms, true));
		}

		public static void Kill()
		{
			foreach (var tween in running.ToArray())
			{
				tween.Kill();
			}
		}

		public static void Kill(object target)
		{
			foreach (var tween in running.ToArray())
			{
				if (tween.Has(target))
				{
					tween.Kill();
				}
			}
		}

		public static void Complete()
		{
			foreach (var tween in running.ToArray())
			{
				tween.Complete();
			}
		}

		public static void Complete(object target)
		{
			foreach (var tween in running.ToArray())
			{
				if (tween.Has(target))
				{
					tween.Complete();
				}
			}
		}

		public static void Pause(string id)
		{
			foreach (var tween in running)
			{
				if (tween.HasId(id))
				{
					tween.Pause();
				}
			}
		}

		public static void Pause(object target)
		{
			foreach (var tween in running)
			{
				if (tween.Has(target))
				{
					tween.Pause();
				}
			}
		}

		public static bool IsTweening(object target)
		{
			return running.Exists(tween => tween.IsPlaying && tween.Has(target));
		}

		public static List<TweenComponent> GetAllPlayingTweens()
		{
			return running.FindAll(tween => tween.IsPlaying);
		}

		internal static T Add<T>(T tween) where T : TweenComponent
		{
			EnsureRunner();
			if (!running.Contains(tween))
			{
				running.Add(tween);
			}
			return tween;
		}

		internal static void Remove(TweenComponent tween)
		{
			running.Remove(tween);
		}

		/// <summary>Advances every running tween by deltaTime seconds; new tweens wait for the next frame.</summary>
		static void Update(float deltaTime)
		{
			foreach (var tween in running.ToArray())
			{
				if (running.Contains(tween))
				{
					tween.Advance(deltaTime);
				}
			}
		}

		static void EnsureRunner()
		{
			if (runner == null)
			{
				var go = new GameObject("HOTween");
				Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<Runner>();
			}
		}

		class Runner : MonoBehaviour
		{
			void Update()
			{
				HOTween.Update(Time.deltaTime);
			}
		}
	}
}
