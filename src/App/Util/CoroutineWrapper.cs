using UnityEngine;
using System.Collections;

namespace App.Util
{
	/// <summary>
	/// Starts coroutines on their owner, or, without one, on a hidden object that survives scene
	/// loads, so static code and inactive objects can run them too.
	/// </summary>
	public static class CoroutineWrapper
	{
		private class Runner : MonoBehaviour
		{
		}

		private static Runner runner;

		private static Runner GetRunner()
		{
			// Also made again after LoadTopPanel has destroyed the old one.
			if (runner == null)
			{
				var obj = new GameObject("CoroutineWrapper");
				obj.hideFlags = HideFlags.HideInHierarchy;
				Object.DontDestroyOnLoad(obj);
				runner = obj.AddComponent<Runner>();
			}
			return runner;
		}

		public static Coroutine BeginCoroutine(this IEnumerator routine, MonoBehaviour owner = null)
		{
			if (owner != null)
			{
				return owner.StartCoroutine(routine);
			}
			return GetRunner().StartCoroutine(routine);
		}

		public static Coroutine BeginCoroutine(this MonoBehaviour owner, IEnumerator routine)
		{
			return BeginCoroutine(routine, owner);
		}

		/// <summary>
		/// Runs the routine on the owner given, else on the hidden object, so a caller can wait on it with yield return.
		/// </summary>
		public static Coroutine AsCoroutine(this IEnumerator routine, MonoBehaviour owner = null)
		{
			return BeginCoroutine(routine, owner);
		}

		/// <summary>
		/// Called after a scene change. The old scene's coroutines ended with their owners; those on
		/// the hidden object go on, since the panel load that calls this runs there.
		/// </summary>
		public static void Clear()
		{
		}
	}
}
