/*
 * Tints a named scenario object. Start parses RGBA floats and an optional duration, then either
 * sets each child Renderer's material color at once or starts a coroutine that fades Renderers and
 * UISprites from their current colors.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace App.Util.Scenario
{
	internal class CommandColor : CommandBase
	{
		public override string name { get { return "color"; } }
		public override void Start(ScenarioScript script, List<string> args)
		{
			// Needs the object name and four floats (r, g, b, a); an optional sixth argument gives
			// the fade time in seconds.
			if (args.Count < 5) { return; }
			var go = script.GetObject(args[0]);
			if (go == null) { return; }

			var color = new Color(float.Parse(args[1]), float.Parse(args[2]), float.Parse(args[3]), float.Parse(args[4]));
			var animTime = (args.Count >= 6) ? float.Parse(args[5]) : 0f;

			if (animTime > 0f) {
				CoroutineWrapper.BeginCoroutine(Animation(go, color, animTime), script.owner);
			} else {
				// The instant path changes only Renderers, including inactive children, and leaves
				// UISprites as they are.
				var renderers = go.GetComponentsInChildren<Renderer>(true);
				foreach (var r in renderers) {
					r.material.color = color;
				}
			}
		}
		System.Collections.IEnumerator Animation(GameObject go, Color endColor, float animTime)
		{
			var renderers = go.GetComponentsInChildren<Renderer>(true);
			// Start colors are captured once, so each frame lerps from the original color and not
			// from the previous frame's color.
			var renderColors = System.Array.ConvertAll(renderers, a => a.material.color);

			var sprites = go.GetComponentsInChildren<UISprite>(true);
			var spriteColors = System.Array.ConvertAll(sprites, a => a.color);

			var timer = 0f;
			while (timer < animTime) {
				for (var i = 0 ; i < renderers.Length ; i++) {
					var color = Color.Lerp(renderColors[i], endColor, timer / animTime);
					renderers[i].material.color = color;
				}
				for (var i = 0 ; i < sprites.Length ; i++) {
					var color = Color.Lerp(spriteColors[i], endColor, timer / animTime);
					sprites[i].color = color;
				}
				timer += Time.deltaTime;
				yield return 0;
			}
			// The loop ends before the fraction reaches 1, so the end color is set explicitly.
			foreach (var r in renderers) {
				r.material.color = endColor;
			}
			foreach (var r in sprites) {
				r.color = endColor;
			}
		}
	}
}
