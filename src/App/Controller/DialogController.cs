/*
 * Base behaviour for modal dialogs. Awake destroys AudioListeners above and below the dialog and
 * caches its UIPanels and close button. Load records a still-inactive dialog on the dialog history
 * and runs the base load wrapped by onLoadStart and onLoadComplete. Closing disables the close
 * button, raises onCloseStart and hands the dialog to SceneManager.CloseDialog. Unload tears down
 * at once when there is no controllerAnimation; otherwise OnUnloadAnimationCompleted pops or backs
 * the dialog history, swaps the background depth and disables the dialog.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using App.Util;
using App.View.Animation;
using App.View.Common.Button;

namespace App.Controller
{
	public class DialogController : ControllerBase
	{
		/// <summary>
		/// モーダルの閉じるボタンなどの処理をさせたくない時にnullをいれる予定。
		/// </summary>
		public System.Action onUnload;
		/// <summary>
		/// モーダルの開き元で何か処理をしたい場合はこちらのイベントを使用する
		/// </summary>
		public OnLoadStart onLoadStart;
		public OnLoadComplete onLoadComplete;
		public OnCloseStart onCloseStart;
		public delegate void OnLoadStart();
		public delegate void OnLoadComplete();
		public delegate void OnCloseStart();
		[HideInInspector]
		public UIPanel[] panels;

		//this value is that from dialog is backed property
		protected bool isBack = false;

		public bool isClosed = false;

		//cache lookup
		[HideInInspector]
		public CloseDialogButton closeDialogButton;
		
		public virtual void Awake()
		{
			this.runInitialize = false;

			// Unity expects only one active AudioListener, so listeners carried in with the dialog
			// are removed.
			AudioListener audioListner = NGUITools.FindInParents<AudioListener>(this.gameObject);
			if (null != audioListner)
			{
				Destroy(audioListner);
			}
			AudioListener[] children = this.GetComponentsInChildren<AudioListener>();
			if (null != children)
			{
				for (int i = 0; i < children.Length; i++)
				{
					Destroy(children[i]);
				}
			}
			
			// Load assigns this callback again, so the unload completion always points at the
			// current override.
			this.unloadAnimationCompleted = new AnimationComplete(this.OnUnloadAnimationCompleted);
			this.panels = GetComponentsInChildren<UIPanel>(true);
			closeDialogButton = GetComponentInChildren<CloseDialogButton>();
		}

		/// <summary>
		/// Re-enables the close button that Close turned off, so the dialog can be closed the next
		/// time it is shown.
		/// </summary>
		public void OnDisable()
		{

			if (closeDialogButton != null)
			{
				closeDialogButton.buttonEnabled = true;
			}
		}

		public void Close()
		{
			BattleServer.Shared.UnityWrap.DebugWrap.Log("DialogController.Close() is Run!! ( "+ this.gameObject.name + " )");
			Close(forceClose : true);
		}

		/// <summary>
		/// The first non-forced close disables the button; a second tap before OnDisable returns
		/// early. Close() always forces.
		/// </summary>
		public void Close(bool forceClose)
		{
			if (closeDialogButton != null)
			{
				if (!closeDialogButton.buttonEnabled && !forceClose)
				{
					return;
				}
				else
				{
					closeDialogButton.buttonEnabled = false;
				}
			}
			if (onCloseStart != null)
			{
				onCloseStart();
			}
		    Global.SceneManager.CloseDialog(this);
		}

		public IEnumerator CloseAsync()
		{
			// Waits one frame, then closes without checking the button state.
			yield return 0;
			
			if (closeDialogButton != null)
			{
				closeDialogButton.buttonEnabled = false;
			}

			if (onCloseStart != null)
			{
				onCloseStart();
			}
			Global.SceneManager.CloseDialog(this);
		}
		
		/**
		 * Loads the controller. All dialogs overriding load must call super.load(request, pushHistory)
		 */
		public override YieldInstruction Load(ControllerRequest request = null, bool pushHistory = true)
		{
			// A second Load returns null, so a caller yielding on it continues at once.
			if (this.loadCalled)
			{
				return null;
			}

			// Only a dialog that is not yet active gets pushed, so reloading an open dialog adds
			// no duplicate entry.
			if (!this.gameObject.activeSelf)
			{
				Global.History.PushDialogScene(this, request);
			}

			this.unloadAnimationCompleted = new AnimationComplete(this.OnUnloadAnimationCompleted);

			return CoroutineWrapper.BeginCoroutine(this.LoadExecute(request, pushHistory));
		}

		IEnumerator LoadExecute(ControllerRequest request = null, bool pushHistory = true)
		{
			if (onLoadStart != null)
			{
				onLoadStart();
			}
			yield return base.Load(request, pushHistory);
			if (onLoadComplete != null)
			{
				onLoadComplete();
			}
		}

		/**
		 * Kindly request the controller to unload itself. May not succeed.
		 */
		public override YieldInstruction Unload()
		{
			// onUnload runs on every call, even when unload has already started.
			if (onUnload != null)
				onUnload();
			
			if (this.unloadCalled)
			{
				return null;
			}

			// Without an animation, no completion callback fires, so the history pop, background
			// swap and disable happen here.
			if (this.controllerAnimation == null)
			{
				Global.History.PopDialogStack();
				Global.SceneManager.SwapDialogBackgroundDepth();
				Global.SceneManager.DisableDialog(this);
			}
			return base.Unload();
		}
		
		protected virtual IEnumerator OnUnloadAnimationCompleted()
		{
			// isBack reopens the previous dialog through BackDialog; otherwise only this dialog's
			// entry is dropped.
			if(isBack)
			{
				Global.History.BackDialog();
			}
			else
			{
				Global.History.PopDialogStack();
			}
			
			// 背景Clickable Colliderがある場合は入れ替えを行います
			DialogAnimation anim = this.controllerAnimation as DialogAnimation;
			if (anim != null && anim.hasBackground())
			{
				// 背景Clickable Colliderの入れ替え
				Global.SceneManager.SwapDialogBackgroundDepth();
			}
			
		    Global.SceneManager.DisableDialog(this);
			yield return 0;
		}

		/**
		 * Private helper method for getting panels out of dialog
		 */ 
		protected void AddPanelsMuti(UIPanel[] additionalPanels)
		{
			// A null array leaves panels unchanged; otherwise the new panels are appended, for
			// example 2 existing plus 3 makes 5.
			if (additionalPanels == null)
			{
				return;
			}
			List<UIPanel> p = new List<UIPanel>(panels);
			foreach (var item in additionalPanels)
			{
				p.Add(item);
			}
			panels = p.ToArray();
		}
	}
}
