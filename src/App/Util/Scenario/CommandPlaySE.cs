/*
 * Plays a sound effect by name, either at once or after a delay in seconds run as a coroutine on
 * the script owner.
 */
using System.Collections.Generic;
using UnityEngine;
using Sy.Util;

namespace App.Util.Scenario
{
	internal class CommandPlaySE : CommandBase
	{
		public override string name { get { return "playse"; } }
		public override void Start(ScenarioScript script, List<string> args)
		{
			if (args.Count < 1) { return; }
			// Exactly two arguments add the delay; with three or more the sound plays immediately.
			if(args.Count==2)
				CoroutineWrapper.BeginCoroutine(PlayDelaySE(float.Parse(args[1]),args[0]), script.owner);
			else
				SyAudio.PlaySE(args[0]);
		}
		public System.Collections.IEnumerator PlayDelaySE(float delay,string name)
		{
			yield return new WaitForSeconds(delay);
			SyAudio.PlaySE(name);
		}
	}
}
