/*
 * Plays a character voice line named from the character's VoiceId and a line suffix, either at
 * once or after a delay in a coroutine.
 */
using System.Collections.Generic;
using UnityEngine;
using Sy.Util;

namespace App.Util.Scenario
{
	internal class CommandPlayCV : CommandCharacterBase
	{
		public override string name { get { return "playcv"; } }
		public override void Start(ScenarioScript script, List<string> args)
		{
			if (args.Count < 2) { return; }
			var c = GetCharacter(script, args[0]);
			if (c == null) { return; }
			if (string.IsNullOrEmpty(c.VoiceId)) { return; }

			// VoiceId "c01" with args[1] "003" gives "c01_003". A character without a VoiceId
			// plays nothing.
			var name = c.VoiceId + "_" + args[1];
			// Only exactly three arguments add a delay; with four or more the line plays at once.
			if(args.Count==3)
				CoroutineWrapper.BeginCoroutine(PlayDelayVoice(float.Parse(args[2]),name), script.owner);
			else
				SyAudio.PlayCV(name);
		}
    public System.Collections.IEnumerator PlayDelayVoice(float delay,string name)
		{
			yield return new WaitForSeconds(delay);
			SyAudio.PlayCV(name);
		}
	}
}
