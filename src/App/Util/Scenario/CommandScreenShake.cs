/*
 * Passes a vertical shake amplitude and a duration to the script's OnScreenShake callback, if one
 * is set; End passes zeros to stop the shake.
 */
using System.Collections.Generic;
using UnityEngine;
using Sy.Util;

namespace App.Util.Scenario
{
	internal class CommandScreenShake : CommandBase
	{
		public override string name { get { return "screenshake"; } }
		public override void Start(ScenarioScript script, List<string> args)
		{
			if (args.Count < 1) { return; }
			var ampY = float.Parse(args[0]);
			// The duration is 0 when only the amplitude is given; the callback decides how to
			// treat it.
			var animTime = (args.Count >= 2) ? float.Parse(args[1]) : 0f;
			if(script.OnScreenShake != null) script.OnScreenShake(ampY, animTime);
		}
		public override void End(ScenarioScript script, List<string> args)
		{
			if(script.OnScreenShake != null) script.OnScreenShake(0f, 0f);
		}
	}
}
