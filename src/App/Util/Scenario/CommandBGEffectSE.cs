/*
 * Plays an environment sound on the voice channel. Start loads the environment voice resources in
 * a coroutine tied to the script owner, waits for loading to end, then plays the clip. End stops
 * voice playback.
 */
using System.Collections.Generic;
using UnityEngine;
using Sy.Util;

namespace App.Util.Scenario
{
	internal class CommandBGEffectSE : CommandBase
	{
		public override string name { get { return "bgeffectse"; } }
		public override void Start(ScenarioScript script, List<string> args)
		{
			if (args.Count < 1) { return; }
			CoroutineWrapper.BeginCoroutine(LoadAndPlay(script, args[0]), script.owner);
		}
		public override void End(ScenarioScript script, List<string> args)
		{
         	SyAudio.StopCV();
		}

		System.Collections.IEnumerator LoadAndPlay(ScenarioScript script, string name)
		{
           SyResourcesSlot.Instance.Voice.Request("audio/voice/enviroment",false,null);
		   yield return CoroutineWrapper.BeginCoroutine(SyResources.WaitForLoadEnd(), script.owner);
			// Clip names get the enviroment/ prefix, so args[0] "rain" plays "enviroment/rain".
			SyAudio.PlayCV("enviroment/"+name);
		}
	}
}
