/*
 * Implements the "activewait" tutorial command, which polls every frame for a GameObject named by
 * args[0]. On Start it waits until the object is active in the hierarchy; if the object has a
 * DialogController whose animation is a DialogAnimation with a target, it also waits until that
 * target's alpha is exactly 1.0. On End it waits until the object is missing or inactive. Both
 * phases run the same coroutine through CoroutineWrapper, keep script.WaitCount raised while
 * polling, and call script.OnTouchEnabled before the wait and with true after it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.Controller;
using App.View.Animation;

namespace App.Util
{
	class CommandActiveWait : CommandBase
	{
		/// <summary>
		/// 名称
		/// </summary>
		public override string name
		{
			get { return "activewait"; }
		}

		/// <summary>
		/// コマンド開始時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void Start(TutorialScript script, List<string> args)
		{
			if (args.Count < 1)
			{
				return;
			}
			// Free play is on unless any argument, compared case-insensitively, is "nofreeplay",
			// so the flag can appear in any position after the object name.
			bool freePlay = args.FindIndex(a => { return a.ToLower() == "nofreeplay"; }) < 0;
			CoroutineWrapper.BeginCoroutine(Wait(script, args[0], freePlay, true));
		}

		/// <summary>
		/// コマンド終了時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void End(TutorialScript script, List<string> args)
		{
			if (args.Count < 1)
			{
				return;
			}
			bool freePlay = args.FindIndex(a => { return a.ToLower() == "nofreeplay"; }) < 0;
			CoroutineWrapper.BeginCoroutine(Wait(script, args[0], freePlay, false));
		}

		/// <summary>
		/// オブジェクトのアクティブ待ち。
		/// アクティブ待ち対象がDialogControllerの場合、透明度を1.0fまで待つ
		/// </summary>
		/// <param name="objectName"></param>
		/// <param name="active"></param>
		/// <returns></returns>
		private IEnumerator Wait(TutorialScript script, string objectName, bool freePlay, bool active)
		{
			if (script.OnTouchEnabled != null)
			{
				script.OnTouchEnabled(!freePlay);
			}

			if (freePlay)
			{
				// タッチ開始
				App.View.Common.CameraMask.touchForceEnabled();
			}
			// WaitCount is lowered only after the loop exits, so it counts the waits still pending
			// across all running coroutines.
			++script.WaitCount;
			while (true)
			{
				// The object is looked up again on each frame because it may be created, destroyed
				// or deactivated while the wait runs.
				GameObject go = GameObject.Find(objectName);

				if (active)
				{
					if (go != null && go.activeInHierarchy)
					{
						// アクティブ待ちがダイアログの場合は演出状態も見る
						DialogController controller = go.GetComponent<DialogController>();
						if(controller == null)
						{
							break;
						}

						DialogAnimation anim = controller.controllerAnimation as DialogAnimation;
						if (anim == null || anim.animationTarget == null)
						{
							break;
						}

						// The comparison is exact, so the wait continues at any alpha below 1.0,
						// for example 0.99.
						if (anim.animationTarget.alpha == 1.0f)
						{
							break;
						}
					}
				}
				else
				{
					if (go == null)
					{
						break;
					}

					if (go.activeInHierarchy == false)
					{
						break;
					}
				}

				yield return 0;
			}
			--script.WaitCount;
			if (script.OnTouchEnabled != null)
			{
				script.OnTouchEnabled(true);
			}
			yield break;
		}
	}
}
