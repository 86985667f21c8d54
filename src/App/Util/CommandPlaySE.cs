/*
 * Script command "playse" plays the sound effect named by the first argument.
 */
using System.Collections;
using System.Collections.Generic;
using Sy.Util;
using UnityEngine;

namespace App.Util
{
	/// <summary>
	/// SEの再生
	/// </summary>
	class CommandPlaySE : CommandBase
	{
		public override string name
		{
			get { return "playse"; }
		}

		public override void Start(TutorialScript script, List<string> args)
		{
			if (args.Count < 1)
			{
				return;
			}

			// Exactly two arguments delay playback by the second argument's seconds on a
			// coroutine; one argument, or more than two, plays at once.
			if (args.Count == 2)
			{
				CoroutineWrapper.BeginCoroutine(PlayDelaySE(float.Parse(args[1]), args[0]));
			}
			else
			{
				SyAudio.PlaySE(args[0]);
			}
		}

		public IEnumerator PlayDelaySE(float delay, string name)
		{
			yield return new WaitForSeconds(delay);
			SyAudio.PlaySE(name);
		}
	}
}
