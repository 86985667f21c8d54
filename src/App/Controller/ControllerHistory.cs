/*
 * Records navigation so that earlier screens can be reopened. Scenes and panels go on one stack
 * and dialogs on a separate one, and each entry keeps its target together with the
 * ControllerRequest it was opened with. Back and BackDialog pop the current entry and the one
 * beneath it, then call Back on that earlier entry, which reopens it through Global.SceneManager.
 * When too few panel entries exist, Back falls through to the quest top panel instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BattleServer.Shared.UnityWrap;

namespace App.Controller
{
	public class ControllerHistory
	{
		/// <summary>
		/// Scene and panel entries. Back and Reload treat the top entry as the screen currently
		/// shown.
		/// </summary>
		protected Stack<IHistory> stack = new Stack<IHistory>();
		/// <summary>
		/// Dialog entries are kept apart, so opening or closing dialogs never changes the panel
		/// history.
		/// </summary>
		protected Stack<IHistory> dialogStack = new Stack<IHistory>();

		public void PushScene(string sceneName, ControllerRequest request)
		{
			DebugWrap.Log("History:Scene:" + sceneName);
			IHistory history = new SceneHistory(sceneName, request);
			this.stack.Push(history);
		}

		public void PushPanelScene(PanelController controller, ControllerRequest request)
		{
			DebugWrap.Log("History:Internal:" + controller);
			IHistory history = new InternalSceneHistory(controller, request);
			this.stack.Push(history);
			DebugWrap.Log("history push:" + controller);
		}

		// In a panel scene load dialog
		public void PushDialogScene(DialogController controller, ControllerRequest request)
		{
			DebugWrap.Log("History:Dialog:" + controller);
			IHistory history = new DialogSceneHistory(controller, request);
			this.dialogStack.Push(history);
			DebugWrap.Log("history push:" + controller);
			DebugWrap.Log("stack count : " + dialogStack.Count);
		}

		public void Back()
		{
			// With two entries [A, B] and B on top, both are popped and A.Back() reopens A, which
			// leaves the stack empty. With one entry or none, nothing is popped.
			if (this.stack.Count > 1)
			{
				IHistory current = this.stack.Pop();
				IHistory last    = this.stack.Pop();

				last.Back();
				DebugWrap.Log("History Back:" + last);
			}
			else
			{
				Global.SceneManager.LoadPanel(App.Util.SceneManager.Panel.QuestTopPanel);
			}
		}
		public void Reload()
		{
			// Reload pops only the top entry and reopens it, and it acts only when more than one
			// entry exists, so a lone entry is never reloaded.
			if (this.stack.Count > 1)
			{
				IHistory current = this.stack.Pop();
				current.Back();

				DebugWrap.Log("History Reload:" + current);
			}

		}

		// When cancelled dialog, back to the dialog stack
		public void BackDialog()
		{
			// Uses the same two-pop scheme as Back. When only one dialog entry exists, it is just
			// dropped and nothing reopens.
			if (dialogStack.Count > 1)
			{
				IHistory current = dialogStack.Pop();
				IHistory last = dialogStack.Pop();

				last.Back();
			}
			else
			{
				PopDialogStack();
			}
			DebugWrap.Log("after back stack count : " + dialogStack.Count);
		}

		public void PopDialogStack()
		{
			if (dialogStack.Count != 0)
			{
				dialogStack.Pop();
			}
		}

		public void ClearDialogStack()
		{
			dialogStack.Clear();
		}	

		/// <summary>
		/// Stack.Pop throws InvalidOperationException on an empty stack, so callers must check
		/// Count first.
		/// </summary>
		protected IHistory PopState()
		{
			return this.stack.Pop();
		}

		protected class SceneHistory : IHistory
		{
			protected string sceneName;
			protected ControllerRequest request;

			public SceneHistory(string sceneName_, ControllerRequest request_)
			{
				this.sceneName = sceneName_;
				this.request   = request_;
			}

			public void Back()
			{
				Global.SceneManager.LoadScene(this.sceneName, this.request);
			}
		}

		protected class InternalSceneHistory : IHistory
		{
			public PanelController controller;
			public ControllerRequest request;

			public InternalSceneHistory(PanelController controller_, ControllerRequest request_)
			{
				this.controller = controller_;
				this.request = request_;
			}

			public void Back()
			{
				// If the stored panel controller is gone, the quest top panel is loaded in its
				// place.
				if (controller != null && controller.gameObject != null)
				{
					Global.SceneManager.LoadPanel(this.controller, this.request);
				}
				else
				{
					Global.SceneManager.LoadPanel(App.Util.SceneManager.Panel.QuestTopPanel);
				}
			}
		}
		protected class DialogSceneHistory : IHistory
		{
			public DialogController controller;
			public ControllerRequest request;

			public DialogSceneHistory(DialogController controller_, ControllerRequest request_)
			{
				this.controller = controller_;
				this.request = request_;
			}

			public void Back()
			{
				// If the dialog controller is gone, nothing reopens. The third argument forces the
				// dialog open again.
				if (controller != null && controller.gameObject != null)
				{
					// bool forceOpen equals true
					Global.SceneManager.LoadDialog(controller, request, true);
				}
			}
		}

		protected interface IHistory
		{
			void Back();
		}
	}
}
