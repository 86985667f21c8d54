/*
 * Rotates a named scenario object to the given local Euler angles, either at once or by linear
 * interpolation over an optional fifth-argument duration.
 */
using System.Collections.Generic;
using UnityEngine;
using Sy;

namespace App.Util.Scenario
{
	internal class CommandRotate : CommandBase
	{
		public override string name { get { return "rotate"; } }
		public override void Start(ScenarioScript script, List<string> args)
		{
			if (args.Count < 4) { return; }
			var go = script.GetObject(args[0]);
			if (go == null) { return; }

			var r1 = go.transform.localEulerAngles;
			// The Y angle is offset by 180, so the arguments "obj 0 90 0" set (0, 270, 0).
			var r2 = new Vector3(float.Parse(args[1]), 180 + float.Parse(args[2]), float.Parse(args[3]));

			var moveTime = (args.Count >= 5) ? float.Parse(args[4]) : 0f;
			if (moveTime > 0f) {
				CoroutineWrapper.BeginCoroutine(Rotate(go, r1, r2, moveTime), script.owner);
			} else {
				go.transform.localEulerAngles = r2;
			}
		}
		System.Collections.IEnumerator Rotate(GameObject go, Vector3 r1, Vector3 r2, float moveTime)
		{
			var timer = 0f;
			while(timer < moveTime) {
				// Vector3.Lerp treats each angle as a plain number, so going from 350 to 10 sweeps
				// down through 180 instead of crossing 0.
				go.transform.localEulerAngles = Vector3.Lerp(r1, r2, timer / moveTime);
				timer += Time.deltaTime;
				yield return 0;
			}
			// The last frame's fraction is below 1, so the target is set exactly.
			go.transform.localEulerAngles = r2;
		}
	}
}
