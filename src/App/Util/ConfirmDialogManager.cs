using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using App.Controller;
using App.View.Common.Button;

namespace App.Util
{
	/// <summary>
	/// Opens the confirm dialogs (ConfirmDialogController) from the prefabs: an alert with one
	/// button, a confirm with two (MiniConfirmDialog without a title), and the danger confirm.
	/// Texts are localization keys. Show returns once the dialog is up; the callbacks run from its
	/// buttons.
	/// </summary>
	public class ConfirmDialogManager : SySingleton<ConfirmDialogManager>
	{
		/// <summary>
		/// The requests of the confirm dialogs now open, the newest last.
		/// </summary>
		public List<ControllerRequest> controllerStack = new List<ControllerRequest>();

		private Dictionary<ControllerRequest, DialogController> dialogs = new Dictionary<ControllerRequest, DialogController>();

		/// <summary>
		/// One button. isCancel false hides its close button. The dialog closes on its buttons before
		/// the callback runs, hasNoCloseDelegate or not: the callers passing it (the name check, the
		/// feed's group notice, the lobby's and the battle's error dialogs) rely on that close too.
		/// </summary>
		public IEnumerator ShowDialog(string message, string button, Func<IEnumerator> onOk = null, bool isCancel = true, bool hasNoCloseDelegate = false)
		{
			var request = ControllerRequest.Create(
				"ConfirmText", message,
				"YesButtonText", button,
				"onOk", onOk);
			yield return CoroutineWrapper.BeginCoroutine(Show(SceneManager.Prefabs.MiniAlertDialog, request, isCancel));
		}

		public IEnumerator ShowDialog(string title, string message, string ok, string cancel, Func<IEnumerator> onOk, Func<IEnumerator> onCancel = null, bool isCancel = true, bool hasNoCloseDelegate = false, int offsetY = 0)
		{
			var prefab = string.IsNullOrEmpty(title) ? SceneManager.Prefabs.MiniConfirmDialog : SceneManager.Prefabs.ConfirmDialog;
			yield return CoroutineWrapper.BeginCoroutine(Show(prefab, CreateRequest(title, message, ok, cancel, onOk, onCancel, offsetY, false), isCancel));
		}

		/// <summary>
		/// caution gives the buttons the warning colours.
		/// </summary>
		public IEnumerator ShowDialog(string title, string message, string ok, string cancel, Func<IEnumerator> onOk, bool caution)
		{
			var prefab = string.IsNullOrEmpty(title) ? SceneManager.Prefabs.MiniConfirmDialog : SceneManager.Prefabs.ConfirmDialog;
			yield return CoroutineWrapper.BeginCoroutine(Show(prefab, CreateRequest(title, message, ok, cancel, onOk, null, 0, caution), true));
		}

		public IEnumerator ShowDangerDialog(string title, string message, string ok, string cancel, Func<IEnumerator> onOk, Func<IEnumerator> onCancel = null)
		{
			yield return CoroutineWrapper.BeginCoroutine(Show(SceneManager.Prefabs.MiniDangerConfirmDialog, CreateRequest(title, message, ok, cancel, onOk, onCancel, 0, true), true));
		}

		/// <summary>
		/// Closes the given confirm dialog, or the newest one, and waits until it is gone.
		/// </summary>
		public IEnumerator CloseDialog(DialogController dialog = null)
		{
			if (dialog == null)
			{
				if (controllerStack.Count == 0 || !dialogs.TryGetValue(controllerStack[controllerStack.Count - 1], out dialog))
				{
					yield break;
				}
			}
			if (dialog == null || !dialog.gameObject.activeSelf)
			{
				yield break;
			}
			dialog.Close(true);
			while (dialog != null && dialog.gameObject.activeSelf)
			{
				yield return null;
			}
		}

		private ControllerRequest CreateRequest(string title, string message, string ok, string cancel, Func<IEnumerator> onOk, Func<IEnumerator> onCancel, int offsetY, bool caution)
		{
			return ControllerRequest.Create(
				"TitleText", title,
				"ConfirmText", message,
				"YesButtonText", ok,
				"NoButtonText", cancel,
				"onOk", onOk,
				"onCancel", onCancel,
				"OffsetY", offsetY,
				"caution", caution);
		}

		private IEnumerator Show(SceneManager.Prefabs prefab, ControllerRequest request, bool isCancel)
		{
			GameObject instance = null;
			IEnumerator show = Global.SceneManager.ShowDialog(prefab, request);
			while (show.MoveNext())
			{
				instance = show.Current as GameObject;
				if (instance == null)
				{
					yield return show.Current;
				}
			}
			DialogController dialog = instance.GetComponent<DialogController>();
			controllerStack.Add(request);
			dialogs[request] = dialog;
			// The entry goes when the dialog unloads, however it was closed.
			dialog.onUnload = () =>
			{
				controllerStack.Remove(request);
				dialogs.Remove(request);
			};
			if (dialog.closeDialogButton != null && dialog.closeDialogButton.gameObject != dialog.gameObject)
			{
				dialog.closeDialogButton.gameObject.SetActive(isCancel);
			}
		}
	}
}
