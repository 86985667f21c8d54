/*
 * Scales a named scenario object to a given local scale, either at once or by lerping from its
 * current scale over an optional duration.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App.Util.Scenario
{
	internal class CommandScale : CommandBase
	{
		public override string name { get { return "scale"; } }
		public override void Start(ScenarioScript script, List<string> args)
		{
			if (args.Count < 4) { return; }
			var go = script.GetObject(args[0]);
			if (go == null) { return; }

			var s1 = go.transform.localScale;
			var s2 = new Vector3(float.Parse(args[1]), float.Parse(args[2]), float.Parse(args[3]));

			// A missing, zero or negative duration sets the scale immediately.
			var moveTime = (args.Count >= 5) ? float.Parse(args[4]) : 0f;
			if (moveTime > 0f) {
				CoroutineWrapper.BeginCoroutine(Scale(go, s1, s2, moveTime), script.owner);
			} else {
				go.transform.localScale = s2;
			}
		}
		System.Collections.IEnumerator Scale(GameObject go, Vector3 s1, Vector3 s2, float animTime)
		{
			var timer = 0f;
			while(timer < animTime) {
				// From (1,1,1) to (2,2,2) over 2 s, the scale at 1 s is (1.5,1.5,1.5); the
				// assignment after the loop sets the exact target.
				go.transform.localScale = Vector3.Lerp(s1, s2, timer / animTime);
				timer += Time.deltaTime;
				yield return 0;
			}
			go.transform.localScale = s2;
		}
	}
}
