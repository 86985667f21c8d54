/*
 * Shows the request's "Content" text; Ok closes the dialog directly, or, when onClickButtonEvent
 * is set, hands it a callback that closes the dialog, so the handler decides when that happens.
 */
using System;
using System.Collections;
using UnityEngine;
using App.View.Common;

namespace App.Controller.Present
{
	public class PresentConfirmController : DialogController {
		public delegate void OnClickButtonEvent(Action onComplete);

		public OnClickButtonEvent onClickButtonEvent;

		[SerializeField]
		private TextView confirmText;

		public override IEnumerator OnLoad (ControllerRequest request) {
			yield return base.OnLoad (request);

			confirmText.text = request.Get<string> ("Content");
		}

		public void Ok() {
			if (onClickButtonEvent == null) {
				Global.SceneManager.CloseDialog (this);
			} else {
				onClickButtonEvent (
					() => Global.SceneManager.CloseDialog (this)
				);
			}
		}
	}
}
