/*
 * Implements the "focusdrag" tutorial command, which highlights a drag-start region and a drag-end
 * region on the camera mask under two fixed keys. Unless the eleventh argument is "nocursor", it
 * loads a guide cursor that slides from the start highlight to the end one. The anchor objects it
 * finds are kept in public fields so the focus-wait command can move the start object. End
 * destroys the cursor and removes both highlights only when the fade completes, and touches stay
 * blocked until then.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.View.Common;

namespace App.Util
{
	/// <summary>
	/// フィルターカメーラの背景透明化。
	/// 箇所指定で行う。引数は10個（オプションで11個目）
	/// 0：ドラッグ開始オブジェクト名（zeroなら指定なし）
	/// 1：X座標
	/// 2：Y座標
	/// 3：オブジェクトの横幅
	/// 4：オブジェクトの縦幅
	/// 5～9：ドラッグ終了側の同様の指定
	/// 10：nocursorならドラッグ案内カーソルを生成しない
	/// </summary>
	class CommandFocusDrag : CommandBase
	{
		public const string StartHighlightKey = "drag_focus1";
		public const string EndHighlightKey = "drag_focus2";

		/// <summary>
		/// ドラッグ開始オブジェクト
		/// </summary>
		public GameObject DragStartObject;

		/// <summary>
		/// ドラッグ終了オブジェクト
		/// </summary>
		public GameObject DragEndObject;

		/// <summary>
		/// 名称
		/// </summary>
		public override string name
		{
			get { return "focusdrag"; }
		}

		/// <summary>
		/// コマンド開始時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void Start(TutorialScript script, List<string> args)
		{
			if (args.Count < 10)
			{
				return;
			}
			DragStartObject = args[0] != "zero" ? GameObject.Find(args[0]) : null;
			DragEndObject = args[5] != "zero" ? GameObject.Find(args[5]) : null;
			GameObject from = CameraMask.AddHighlight(StartHighlightKey, DragStartObject, new Vector2(float.Parse(args[1]), float.Parse(args[2])), new Vector2(float.Parse(args[3]), float.Parse(args[4])));
			GameObject to = CameraMask.AddHighlight(EndHighlightKey, DragEndObject, new Vector2(float.Parse(args[6]), float.Parse(args[7])), new Vector2(float.Parse(args[8]), float.Parse(args[9])));

			// The short-circuit keeps args[10] from being read when exactly ten arguments are
			// given.
			if(args.Count < 11 || args[10].ToLower() != "nocursor")
			{
				// nocursorが指定されていない場合、ドラッグ案内カーソルの生成
				script.LoadObject("TutorialTouchGuide", "Tutorial", "TutorialTouchGuide", 0
					, go => { CoroutineWrapper.BeginCoroutine(CursorAnimation(go, from, to)); });
			}

			// タッチブロックしてフェードアウト
			script.isTouchBlock = true;
			CameraMask.Fade(0.0f, App.View.Common.CameraMask.WaitFadeTime(), () => { script.isTouchBlock = false; });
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
			script.DestroyObject("TutorialTouchGuide");
			CameraMask.Fade(0.0f, App.View.Common.CameraMask.WaitFadeTime(), () =>
			{
				CameraMask.RemoveHighlight(StartHighlightKey);
				CameraMask.RemoveHighlight(EndHighlightKey);
				script.isTouchBlock = false;
			});
		}

		/// <summary>
		/// ドラッグ案内カーソルの移動アニメーション
		/// </summary>
		/// <param name="cursor"></param>
		/// <returns></returns>
		IEnumerator CursorAnimation(GameObject cursor, GameObject from, GameObject to)
		{
			float t = 0.0f;
			// The loop runs until the cursor object is destroyed, which End does through
			// DestroyObject with the same key.
			while (cursor != null)
			{
				t += Time.deltaTime;
				// t wraps every 1.5 seconds and the lerp factor is capped at 1, so the cursor
				// travels for one second and then rests at the end for half a second; for example,
				// t = 1.6 wraps to 0.1 and puts the cursor 10% of the way along.
				while (t > 1.5f)
				{
					t -= 1.5f;
				}

				Vector3 pos = Vector3.Lerp(from.transform.position, to.transform.position, Mathf.Min(t, 1.0f));
				// Moves the cursor one unit towards negative z from the line between the two
				// highlights.
				pos.z -= 1.0f;
				cursor.gameObject.transform.position = pos;
				yield return 0;
			}
		}
	}
}
