/*
 * Edits the chat phrase list shown in the scroll view, where each view lines up by index with
 * Global.PhraseService.phrases. Saving pairs each view's text with the phrase id at the same
 * index, sends the edit and then runs the base save. It stops with an error if any text is too
 * long. SaveChatSettings uses the close button's enabled state to block repeat saves, and reset
 * asks the server to reset and then redraws.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

using BattleServer.Shared.Logic;
using App.View;
using App.View.Common;
using App.View.Option;
using App.Model;

namespace App.Controller.Option
{
	public class OptionPhrasesController : TabOptionTalkController
	{
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			resetTitle = "PhrasesResetTitle";
			scrollView.UpdateView(Global.PhraseService.phrases);
			yield return 0;
		}

		public override IEnumerator ToSave(System.Action callback = null)
		{
			ListViewBase[] views = scrollView.GetViews();
			var phrases = new System.Collections.Generic.List<Phrase>();
			// Phrase ids are taken by position, so the views and service phrases must stay in the
			// same order and count.
			for (int i = 0; i < views.Length; i++)
			{
				var view = (OptionTalkChildView)views[i];
				// One text that is too long shows the error and stops before any request, so
				// earlier valid views are not sent either.
				if (view.text.Length > Util.UnityUtil.TALK_MAX_LENGTH)
				{
					Util.CoroutineWrapper.BeginCoroutine(SySingleton<Util.ConfirmDialogManager>.Instance.ShowDialog(string.Format(Localization.Get("TalkLengthError"), Util.UnityUtil.TALK_MAX_LENGTH), "Close"));
					yield break;
				}

				phrases.Add(new Phrase()
				{
					phrase_id = Global.PhraseService.phrases[i].phrase_id,
					content = view.text
				});
			}

			yield return Util.CoroutineWrapper.BeginCoroutine(Global.PhraseService.RequestPhraseEdit(phrases.ToArray()), this);
			yield return Util.CoroutineWrapper.BeginCoroutine(base.ToSave(callback));
		}

		/// <summary>
		/// チャット文章設定
		/// </summary>
		public IEnumerator SaveChatSettings()
		{
			// The disabled button acts as an in-progress flag, so a second call during a save
			// returns at once.
			if (!parentDialogController.closeDialogButton.buttonEnabled)
				yield break;

			// The button stays disabled after a successful save because the parent dialog closes.
			parentDialogController.closeDialogButton.buttonEnabled = false;
			yield return Util.CoroutineWrapper.BeginCoroutine(ToSave(), this);
			// ToSave gives no result, so the same length check is repeated to tell a blocked save
			// from a sent one; re-enabling the button lets the user fix the text.
			if (scrollView.GetViews().Any(v => ((OptionTalkChildView)v).text.Length > Util.UnityUtil.TALK_MAX_LENGTH))
			{
				parentDialogController.closeDialogButton.buttonEnabled = true;
				yield break;
			}
			(base.GetParentController() as DialogController).Close(true);
		}

		public override IEnumerator ToReset()
		{
			parentDialogController.closeDialogButton.buttonEnabled = false;
			yield return Util.CoroutineWrapper.BeginCoroutine(Global.PhraseService.RequestPhraseReset(), this);
			scrollView.UpdateView(Global.PhraseService.phrases);
			parentDialogController.closeDialogButton.buttonEnabled = true;
		}

		public override bool IsChanged()
		{
			var views = scrollView.GetViews();
			for (int i = 0; i < views.Length; i++)
			{
				var view = (OptionTalkChildView)views[i];
				if (Global.PhraseService.phrases[i].content != view.text)
				{
					// Null and empty text count as equal, so null against an empty view is not a
					// change.
					if (string.IsNullOrEmpty(Global.PhraseService.phrases[i].content) && string.IsNullOrEmpty(view.text))
						continue;
					return true;
				}
			}
			return false;
		}
	}
}
