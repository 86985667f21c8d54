/*
 * Script command "autoattackwait" starts a coroutine that raises the script's WaitCount and polls
 * each frame until the tutorial manager reports auto attack is possible. It then waits another 0.1
 * seconds before lowering the count again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace App.Util
{
	internal class CommandAutoAttackWait : CommandBase
	{
		public override string name
		{
			get { return "autoattackwait"; }
		}

		public override void Start(TutorialScript script, List<string> args)
		{
			CoroutineWrapper.BeginCoroutine(Wait(script));
		}

		private IEnumerator Wait(TutorialScript script)
		{
			script.WaitCount++;
			while (!TutorialManager.Instance.CanAutoAttack)
			{
				yield return 0;
			}
			// オートアタック開始までわずかに遅延をかける
			yield return new WaitForSeconds(0.1f);
			script.WaitCount--;
		}
	}
}
