/*
 * Switches looping background music. Start plays the track in args[0], and End switches to the
 * fixed "muon" track instead of stopping playback.
 */
using System.Collections.Generic;
using UnityEngine;
using Sy.Util;

namespace App.Util.Scenario
{
	internal class CommandPlayBGM : CommandBase
	{
		public override string name { get { return "bgm"; } }
		public override void Start(ScenarioScript script, List<string> args)
		{
			if (args.Count < 1) { return; }
			SyAudio.PlayBGM(args[0], true);
		}

		public override void End(ScenarioScript script, List<string> args)
		{
			SyAudio.PlayBGM("muon",true);
		}
	}
}
