/*
 * Implements the "focus" tutorial command, which adds one highlighted region to the camera mask on
 * each Start, keyed as ClickHighlightKey plus a running index (tutorial_focus0, tutorial_focus1,
 * ...). It can also record a GameObject and a message name to send when that region is touched.
 * The focus-wait command reads ItemCount and these keys to attach click handlers, and it later
 * calls OnTouch. End removes every highlight added since the last End, clears the touch events and
 * resets the count to zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using App.View.Common;

namespace App.Util
{
	/// <summary>
	/// フィルターカメーラの背景透明化。
	/// 箇所指定で行う。引数は5つ
	/// 0：オブジェクト名（zeroなら指定なし）
	/// 1：X座標
	/// 2：Y座標
	/// 3：オブジェクトの横幅
	/// 4：オブジェクトの縦幅
	/// </summary>
	class CommandFocus : CommandBase
	{
		public const string ClickHighlightKey = "tutorial_focus";

		private int itemCount;
		public int ItemCount
		{
			get { return itemCount; }
		}

		private class TouchEvent
		{
			public GameObject Target;
			public string MethodName;
		}

		private Dictionary<int, TouchEvent> OnTouchEvents = new Dictionary<int, TouchEvent>();

		/// <summary>
		/// Indexes without a recorded touch event are ignored.
		/// </summary>
		public void OnTouch(int index)
		{
			if (OnTouchEvents.ContainsKey(index))
			{
				BattleServer.Shared.UnityWrap.DebugWrap.Log(OnTouchEvents[index].Target + ": " + OnTouchEvents[index].MethodName);
				OnTouchEvents[index].Target.SendMessage(OnTouchEvents[index].MethodName);
			}
		}

		/// <summary>
		/// 名称
		/// </summary>
		public override string name
		{
			get { return "focus"; }
		}

		/// <summary>
		/// コマンド開始時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void Start(TutorialScript script, List<string> args)
		{
			if (args.Count < 5)
			{
				return;
			}

			// The literal "zero" means no anchor object, so the region is placed only by the
			// parsed position and size.
			GameObject target = args[0] != "zero" ? GameObject.Find(args[0]) : null;
			CameraMask.AddHighlight(ClickHighlightKey + itemCount.ToString(),
					target, new Vector2(float.Parse(args[1]), float.Parse(args[2])), new Vector2(float.Parse(args[3]), float.Parse(args[4])));

			if (args.Count >= 7)
			{
				OnTouchEvents[itemCount] = new TouchEvent()
				{
					Target = GameObject.Find(args[5]),
					MethodName = args[6],
				};
			}

			// Only the first highlight of a batch fades the mask and blocks touches until the fade
			// finishes; later Starts add highlights without a new fade.
			if (itemCount == 0)
			{
				// タッチブロックしてフェードイン
				script.isTouchBlock = true;
				CameraMask.Fade(0.0f, App.View.Common.CameraMask.WaitFadeTime(), () => { script.isTouchBlock = false; });
			}
			itemCount++;
		}

		/// <summary>
		/// コマンド終了時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void End(TutorialScript script, List<string> args)
		{
			// タッチブロックしてフェードアウトしてハイライトオブジェクト消去
			script.isTouchBlock = true;
			for (int i = 0; i < itemCount; ++i)
			{
				CameraMask.RemoveHighlight(ClickHighlightKey + i.ToString());
			}
			itemCount = 0;
			OnTouchEvents.Clear();
			CameraMask.Fade(0.0f, App.View.Common.CameraMask.WaitFadeTime(), () => { script.isTouchBlock = false; });
		}
	}
}
