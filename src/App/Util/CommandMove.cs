/*
 * Implements the "move" tutorial command, which moves an object owned by the script to local x =
 * args[1] and y = args[2], keeping its z. The move happens at once or through a coroutine over
 * args[3] seconds, and the object is activated in both paths.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace App.Util
{
	/// <summary>
	/// オブジェクトのtransformの座標を移動する
	/// </summary>
	class CommandMove : CommandBase
	{
		/// <summary>
		/// 名称
		/// </summary>
		public override string name
		{
			get { return "move"; }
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

			Vector3 p1 = go.transform.localPosition;
			Vector3 p2 = new Vector3(float.Parse(args[1]), float.Parse(args[2]), go.transform.localPosition.z);

			float moveTime = args.Count >= 4 ? float.Parse(args[3]) : 0.0f;
			if (moveTime > 0.0f)
			{
				go.SetActive(true);
				CoroutineWrapper.BeginCoroutine(Move(go, p1, p2, moveTime));
			}
			else
			{
				// If a fifth argument names an object that is found, the object is first placed at
				// that object's world position and then offset by the given x and y in local
				// space.
				GameObject targetGO = args.Count >= 5 ? GameObject.Find(args[4]) : null;
				if (targetGO == null)
				{
					go.transform.localPosition = p2;
				}
				else
				{
					go.transform.position = targetGO.transform.position;
					go.transform.localPosition = go.transform.localPosition + p2;
				}
				go.SetActive(true);
			}
		}

		/// <summary>
		/// オブジェクト移動
		/// </summary>
		/// <param name="go"></param>
		/// <param name="p1"></param>
		/// <param name="p2"></param>
		/// <param name="moveTime"></param>
		/// <returns></returns>
		private IEnumerator Move(GameObject go, Vector3 p1, Vector3 p2, float moveTime)
		{
			float timer = 0;
			while (timer < moveTime)
			{
				// The lerp factor is timer/moveTime; for example, 0.25 s into a 1 s move places
				// the object 25% of the way, and the first frame is always at p1.
				go.transform.localPosition = Vector3.Lerp(p1, p2, timer / moveTime);
				timer += Time.deltaTime;
				yield return 0;
			}
			// The loop exits once timer reaches moveTime, usually before a frame lands exactly on
			// p2, so the end position is set explicitly.
			go.transform.localPosition = p2;
			yield break;
		}
	}
}
