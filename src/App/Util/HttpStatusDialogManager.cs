using UnityEngine;
using System;
using System.Collections;
using App.Service;
using BattleServer.Shared.Logic;

namespace App.Util
{
	/// <summary>
	/// The dialogs for what a server response reports: an error, maintenance, a required upgrade,
	/// a suspended account, new master data, a closed service. Each waits until its button has
	/// been pressed and its action has run.
	/// </summary>
	public class HttpStatusDialogManager : SySingleton<HttpStatusDialogManager>
	{
		/// <summary>
		/// A server error shows its own title, text and buttons, and its flags say whether OK
		/// quits or goes back to the title; otherwise onErrorButton runs. A failed connection
		/// sends the request again on OK.
		/// </summary>
		public IEnumerator ShowErrorDialog(HttpResponse response, HttpRequestParameter request, Func<HttpRequestParameter, IEnumerator> retry, Func<IEnumerator> onErrorButton = null)
		{
			PhpErrorMessage error = response.phpErrorMessage;
			if (error == null)
			{
				yield return CoroutineWrapper.BeginCoroutine(ShowAndWait("HttpStatusDialogBodyConnectionFailed", () => retry(request)));
				yield break;
			}
			Func<IEnumerator> onOk = onErrorButton;
			if (error.is_quit)
			{
				onOk = Quit;
			}
			else if (error.is_need_top)
			{
				onOk = () => Global.SceneManager.LoadTopPanel();
			}
			string ok = string.IsNullOrEmpty(error.ok_text) ? "ok" : error.ok_text;
			if (string.IsNullOrEmpty(error.cancel_text))
			{
				yield return CoroutineWrapper.BeginCoroutine(ShowAndWait(error.message, onOk, ok, error.title));
			}
			else
			{
				bool done = false;
				yield return CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(error.title, error.message, ok, error.cancel_text, Then(onOk, () => done = true), Then(null, () => done = true), false));
				while (!done)
				{
					yield return null;
				}
			}
		}

		public IEnumerator ShowMaintenanceDialog(HttpResponse response, HttpRequestParameter request, Func<HttpRequestParameter, IEnumerator> retry)
		{
			yield return CoroutineWrapper.BeginCoroutine(ShowAndWait(MessageOf(response, "HttpStatusDialogBodyMaintenance"), () => retry(request)));
		}

		public IEnumerator ShowVersionUpDialog(HttpResponse response)
		{
			yield return CoroutineWrapper.BeginCoroutine(ShowAndWait(MessageOf(response, "HttpStatusDialogBodyVersionUp"), () => Global.SceneManager.LoadTopPanel()));
		}

		public IEnumerator ShowSuspendDialog(HttpResponse response, HttpRequestParameter request, Func<HttpRequestParameter, IEnumerator> retry)
		{
			yield return CoroutineWrapper.BeginCoroutine(ShowAndWait(MessageOf(response, "HttpStatusDialogBodySuspend"), () => Global.SceneManager.LoadTopPanel()));
		}

		/// <summary>
		/// The master data changed on the server; the title loads it again.
		/// </summary>
		public IEnumerator ShowUpdateMasterDialog(HttpResponse response, HttpRequestParameter request)
		{
			yield return CoroutineWrapper.BeginCoroutine(ShowAndWait(MessageOf(response, "HttpStatusDialogBodyUpdateMaster"), () => Global.SceneManager.LoadTopPanel()));
		}

		public IEnumerator ShowCloseDialog()
		{
			yield return CoroutineWrapper.BeginCoroutine(ShowAndWait("HttpStatusDialogBodyClose", () => Global.SceneManager.LoadTopPanel()));
		}

		private static string MessageOf(HttpResponse response, string key)
		{
			return (response.meta != null && !string.IsNullOrEmpty(response.meta.message)) ? response.meta.message : key;
		}

		private IEnumerator ShowAndWait(string message, Func<IEnumerator> onOk, string ok = "ok", string title = null)
		{
			bool done = false;
			if (string.IsNullOrEmpty(title))
			{
				yield return CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(message, ok, Then(onOk, () => done = true), false));
			}
			else
			{
				yield return CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(title, message, ok, null, Then(onOk, () => done = true), null, false));
			}
			while (!done)
			{
				yield return null;
			}
		}

		private static Func<IEnumerator> Then(Func<IEnumerator> action, Action after)
		{
			return () => Run(action, after);
		}

		private static IEnumerator Run(Func<IEnumerator> action, Action after)
		{
			if (action != null)
			{
				yield return CoroutineWrapper.BeginCoroutine(action());
			}
			after();
		}

		private static IEnumerator Quit()
		{
			Application.Quit();
			yield break;
		}
	}
}
