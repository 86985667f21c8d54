/*
 * Edits the auto talk phrases on an option tab. Rows load from Global.PhraseService.autoTalks.
 * ToSave checks lengths and sends the edits, ToReset restores them through the service, and
 * IsChanged compares the rows with the cached phrases. Row i is paired with autoTalks[i] by
 * position, so the rows must keep the same order as the phrases.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using BattleServer.Shared.Logic;

using App.Model;
using App.View.Common;
using App.View.Common.Button;
using App.Service;
using App.View.Option;
using ConfirmDialogManager = App.Util.ConfirmDialogManager;
using App.Util;

namespace App.Controller.Option
{
	public class OptionAutoTalkController : TabOptionTalkController
	{
		/// <summary>
		/// Set by ToSave when the length check fails; SaveChatSettings reads it to decide whether
		/// to close.
		/// </summary>
		private bool saveCancelled;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			resetTitle = "AutoTalkResetTitle";
			scrollView.UpdateView(Global.PhraseService.autoTalks);
			yield return 0;
		}

		public override IEnumerator ToSave(Action callback = null)
		{
			var views = scrollView.GetViews();
			List<AutoTalk> autoTalks = new List<AutoTalk>();
			saveCancelled = false;
			for(int i = 0; i < views.Length; i++)
			{
				var view = (OptionAutoTalkChildView)views[i];
				// One row that is too long stops the whole save before any request is sent, and
				// shows the limit in an error dialog.
				if(view.text.Length > UnityUtil.TALK_MAX_LENGTH)
				{
					CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(string.Format(Localization.Get("TalkLengthError"), UnityUtil.TALK_MAX_LENGTH), "Close", null));
					saveCancelled = true;
					yield break;
				}
				autoTalks.Add(new AutoTalk()
				{
					id = Global.PhraseService.autoTalks[i].id,
					content = view.text
				});
			}
			yield return CoroutineWrapper.BeginCoroutine(Global.PhraseService.RequestAutoTalkEdit(autoTalks.ToArray()), this);
			// The base save and callback run only after the edit request has finished.
			yield return CoroutineWrapper.BeginCoroutine(base.ToSave(callback));
		}

		public IEnumerator SaveChatSettings()
		{
			// The close button acts as a busy flag. It is restored only when the save is
			// cancelled, because a successful save closes the dialog.
			if (!parentDialogController.closeDialogButton.buttonEnabled) yield break;
			parentDialogController.closeDialogButton.buttonEnabled = false;

			yield return CoroutineWrapper.BeginCoroutine(ToSave(), this);
			if (saveCancelled)
			{
				parentDialogController.closeDialogButton.buttonEnabled = true;
				yield break;
			}
			(GetParentController () as DialogController).Close(true);
		}

		public override IEnumerator ToReset()
		{
			parentDialogController.closeDialogButton.buttonEnabled = false;
			yield return CoroutineWrapper.BeginCoroutine(Global.PhraseService.RequestAutoTalkReset(), this);
			scrollView.UpdateView(Global.PhraseService.autoTalks);
			parentDialogController.closeDialogButton.buttonEnabled = true;
		}

		public override bool IsChanged()
		{
			var views = scrollView.GetViews();
			for(int i = 0; i < views.Length; i++)
			{
				var view = (OptionAutoTalkChildView)views[i];
				if (Global.PhraseService.autoTalks[i].content != view.text)
				{
					// Null and empty text count as equal, so clearing an already empty phrase is
					// not a change.
					if (string.IsNullOrEmpty(Global.PhraseService.autoTalks[i].content) && string.IsNullOrEmpty(view.text))
					{
						continue;
					}

					return true;
				}
			}
			return false;
		}
	}
}
