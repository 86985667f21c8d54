/*
 * Starts a coroutine that initializes SyPlayerPrefs and then yields once, so callers can yield the
 * returned instruction to wait for it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using App.Util;

namespace Sy
{
	public class SyInitialize
	{
		public static YieldInstruction Initialize()
		{
			return CoroutineWrapper.BeginCoroutine(InitializeRoutine());
		}

		static IEnumerator InitializeRoutine()
		{
			SyPlayerPrefs.Initialize();
			yield return 0;
		}
	}
}
