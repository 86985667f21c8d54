/*
 * Implements the "focuswait" tutorial command, which sets script.isFocusTouchWait and clears it in
 * one of two cases. The player either clicks a region added by the focus command, or presses the
 * drag-start region added by the focusdrag command and then drags over its drag-end region. It
 * reaches those commands through script.commandList and their highlight keys, so they must run
 * first in the same tutorial. A click also destroys the guide cursors and forwards its index to
 * the focus command's OnTouch. With "dragobject", a coroutine makes the drag-start object follow
 * the finger until the wait ends, and End puts the object back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace App.Util
{
	/// <summary>
	/// タッチ待ち。引数はなし（フォーカスしたオブジェクトをタッチまたはドラッグしてくるまで待つ）
	/// オプション：nocursor：ドラッグ案内カーソルを生成しない
	/// オプション：dragobject：ドラッグするオブジェクトを移動させる
	/// </summary>
	class CommandFocusWait : CommandBase
	{
		public const string GuideKey = "TutorialTouchGuide";

		enum DragProcessType
		{
			NOP,
			StartWait,
			ReleaseWait,
		}

		/// <summary>
		/// Stored so the click and drag lambdas and the drag coroutine can reach the script after
		/// Start returns.
		/// </summary>
		TutorialScript ownerScript;
		/// <summary>
		/// NOP when no drag highlight exists, StartWait until the start region is pressed, and
		/// ReleaseWait while that press may still drag over the end region.
		/// </summary>
		DragProcessType dragProcess;
		GameObject dragObject;
		Vector3 dragStartPos;

		/// <summary>
		/// クリック時の挙動
		/// </summary>
		/// <param name="script"></param>
		/// <param name="index"></param>
		private void OnClick(TutorialScript script, int index)
		{
			CommandFocus command = (CommandFocus)script.commandList.GetCommand("focus");
			// Every guide cursor is destroyed, not just the one for the clicked region, because
			// any click ends the wait.
			for(int index2 = 0; index2 < command.ItemCount; ++index2)
			{
				ownerScript.DestroyObject(GuideKey + index2.ToString());
			}
			ownerScript.isFocusTouchWait = false;
			command.OnTouch(index);
		}

		/// <summary>
		/// 名称
		/// </summary>
		public override string name
		{
			get { return "focuswait"; }
		}

		/// <summary>
		/// コマンド開始時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void Start(TutorialScript script, List<string> args)
		{
			ownerScript = script;
			dragProcess = DragProcessType.NOP;
			script.isFocusTouchWait = true;
			dragObject = null;

			CommandFocus command = (CommandFocus)script.commandList.GetCommand("focus");
			for(int index = 0; index < command.ItemCount; ++index)
			{
				GameObject clickHighlight = App.View.Common.CameraMask.GetFocusObject(CommandFocus.ClickHighlightKey + index.ToString());
				if(clickHighlight == null)
				{
					BattleServer.Shared.UnityWrap.DebugWrap.LogError("CommandFocusWait::Start(" + args + "); error. " + CommandFocus.ClickHighlightKey + index.ToString() + " is null.");
					continue;
				}

				UIEventTrigger trigger = clickHighlight.GetComponentInChildren<UIEventTrigger>();

				// Only indexes 0, 1 and 2 get a click handler; each lambda passes a fixed index
				// instead of capturing the loop variable.
				switch(index)
				{
				case 0:
					EventDelegate.Set(trigger.onClick, () => { OnClick(script, 0); });
					break;
				case 1:
					EventDelegate.Set(trigger.onClick, () => { OnClick(script, 1); });
					break;
				case 2:
					EventDelegate.Set(trigger.onClick, () => { OnClick(script, 2); });
					break;
				}

				if (args.FindIndex(a => { return a.ToLower() == "nocursor"; }) < 0)
				{
					// Each guide cursor uses the same index suffix as its highlight so OnClick can
					// destroy it by key, and it sits one unit lower in z than the highlight.
					script.LoadObject(GuideKey + index.ToString(), "Tutorial", GuideKey, 0, go =>
						{
							go.transform.localScale = Vector3.one;
							go.transform.position = new Vector3(clickHighlight.transform.position.x, clickHighlight.transform.position.y, clickHighlight.transform.position.z - 1.0f);
						}
					);
				}
			}

			GameObject dragHighlight = App.View.Common.CameraMask.GetFocusObject(CommandFocusDrag.StartHighlightKey);
			if(dragHighlight != null)
			{
				dragProcess = DragProcessType.StartWait;

				UIEventTrigger startTrigger = dragHighlight.GetComponentInChildren<UIEventTrigger>();
				EventDelegate.Set(startTrigger.onPress, () => { dragProcess = DragProcessType.ReleaseWait; });
				GameObject endHighlight = App.View.Common.CameraMask.GetFocusObject(CommandFocusDrag.EndHighlightKey);
				UIEventTrigger endTrigger = endHighlight.GetComponentInChildren<UIEventTrigger>();
				// A drag-over counts only after the start region was pressed; a drag-over without
				// that press leaves the wait in place.
				EventDelegate.Set(endTrigger.onDragOver, () => { if (dragProcess == DragProcessType.ReleaseWait) { ownerScript.isFocusTouchWait = false; } });

				if (args.FindIndex(a => { return a.ToLower() == "dragobject"; }) >= 0)
				{
					// ドラッグオブジェクトの設定あり
					dragObject = ((CommandFocusDrag)script.commandList.GetCommand("focusdrag")).DragStartObject;
					// The local position is saved so that a release and End can snap the object
					// back to it.
					dragStartPos = dragObject.transform.localPosition;
					CoroutineWrapper.BeginCoroutine(DragManage());
				}
			}
		}

		/// <summary>
		/// コマンド終了時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void End(TutorialScript script, List<string> args)
		{
			if(dragObject != null)
			{
				// オブジェクトが動いていたら戻す
				dragObject.transform.localPosition = dragStartPos;
			}
		}

		/// <summary>
		/// ドラッグ対象の動きを制御する
		/// </summary>
		/// <returns></returns>
		private IEnumerator DragManage()
		{
			// タッチでドラッグを行うとタッチ中は常にドラッグ状態になり、タッチを離した時に中途半端な一箇所への位置情報が必要になる
			// そこで「開始座標からのドラッグ量を渡し、ドラッグ量を反映させる」となるように自動生成
			float screenScale = 640.0f / UnityEngine.SafeScreen.height;
			// Screen offsets are multiplied by screenScale, 640 divided by the safe screen height;
			// for example, at a height of 1280 a 100-pixel drag moves the object 50 local units.
			Vector3 touchPos = Vector3.zero;
			Vector3 dragOffset = Vector3.zero;
			bool isMouse = false;
			bool isTouch = false;
			while (ownerScript.isFocusTouchWait)
			{
				if(isTouch == false)
				{
					// A new press is picked up only in ReleaseWait, that is after the start
					// region's onPress fired, and touch input is checked before the mouse.
					if(dragProcess == DragProcessType.ReleaseWait)
					{
						if (Input.touchCount > 0)
						{
							isTouch = true;
							isMouse = false;
							touchPos = Input.touches[0].position;
						}
						else if(Input.GetKeyDown(KeyCode.Mouse0))
						{
							isTouch = true;
							isMouse = true;
							touchPos = Input.mousePosition;
						}
					}
				}
				else
				{
					// On release the state falls back to StartWait, so the player must press the
					// start region again before a drag-over can end the wait.
					if( (isMouse == false && Input.touchCount == 0) || (isMouse == true && Input.GetKeyUp(KeyCode.Mouse0)))
					{
						// 完全にリリース
						isTouch = false;
						dragProcess = DragProcessType.StartWait;
						dragObject.transform.localPosition = dragStartPos;
					}
					else
					{
						if (isMouse == false)
						{
							dragOffset.x = ((Input.touches[0].position.x - touchPos.x) * screenScale);
							dragOffset.y = ((Input.touches[0].position.y - touchPos.y) * screenScale);
						}
						else
						{
							dragOffset.x = ((Input.mousePosition.x - touchPos.x) * screenScale);
							dragOffset.y = ((Input.mousePosition.y - touchPos.y) * screenScale);
						}

						// The object is placed by the total offset from the first touch, not by
						// per-frame deltas.
						dragObject.transform.localPosition = dragStartPos + dragOffset;
					}
				}
				
				yield return 0;
			}

			yield break;
		}
	}
}
