/*
 * Implements the "scale" tutorial command, which sets the local x and y scale of an object owned
 * by the script to args[1] and args[2], keeping z. The change happens at once or over args[3]
 * seconds through a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace App.Util
{
	/// <summary>
	/// オブジェクトのtransformのscaleを変更する
	/// </summary>
	class CommandScale : CommandBase
	{
		/// <summary>
		/// 名称
		/// </summary>
		public override string name
		{
			get { return "scale"; }
		}

		/// <summary>
		/// コマンド開始時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void Start(TutorialScript script, List<string> args)
		{
			if (args.Count < 3)
			{
				return;
			}
			GameObject go = script.GetObject(args[0]);
			if (go == null)
			{
				return;
			}

			Vector3 p1 = go.transform.localScale;
			Vector3 p2 = new Vector3(float.Parse(args[1]), float.Parse(args[2]), go.transform.localScale.z);

			float animTime = args.Count >= 4 ? float.Parse(args[3]) : 0.0f;

			// A missing, zero or negative duration applies the scale immediately.
			if (animTime > 0.0f)
			{
				CoroutineWrapper.BeginCoroutine(Scale(go, p1, p2, animTime));
			}
			else
			{
				go.transform.localScale = p2;
			}
		}

		/// <summary>
		/// オブジェクトのスケーリング
		/// </summary>
		/// <param name="go"></param>
		/// <param name="s1"></param>
		/// <param name="s2"></param>
		/// <param name="animTime"></param>
		/// <returns></returns>
		private IEnumerator Scale(GameObject go, Vector3 s1, Vector3 s2, float animTime)
		{
			float timer = 0;
			while (timer < animTime)
			{
				go.transform.localScale = Vector3.Lerp(s1, s2, timer / animTime);
				timer += Time.deltaTime;
				yield return 0;
			}
			// Sets the exact target because the last lerp step uses a factor below 1.
			go.transform.localScale = s2;
			yield break;
		}
	}
}
