/*
 * Shows the message board for one artifact or stage. OnLoad reads type and target_id from the
 * request and fills the localized labels. It then waits for the dispatcher and a digest request to
 * the bulletin board service before it renders the service's list. OnClickPost flattens line
 * breaks in the input, posts through the same service and re-renders from its list. Delete removes
 * one entry from the view. Each path shows the empty-state text when the service's list has no
 * entries.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

namespace App.Controller.BulletinBoard
{
	public class BulletinBoardDialogController: DialogController
	{
		[SerializeField] GameObject tabButtons;
		[SerializeField] UIInput message;
		[SerializeField] GameObject sendButton;
		[SerializeField] UISprite window;
		[SerializeField] UISprite background;
		[SerializeField] App.View.Common.TextView sendButtonLabel;
		[SerializeField] App.View.Common.TextView titleLabel;
		[SerializeField] App.View.Common.TextView subTitleLabel;
		[SerializeField] App.View.Common.ScrollView scrollView;
		[SerializeField] GameObject notFoundText;
		[SerializeField] App.NGUI.NGUIUIScrollView nguiScrollView;
		
		/// <summary>
		/// target_id and type pick which board is shown. Every OnLoad overwrites them, and
		/// OnClickPost reuses them for the post request.
		/// </summary>
		public int target_id = 0;
		public App.Model.BulletinBoard.Type type = App.Model.BulletinBoard.Type.artifact;
		
		public override IEnumerator OnLoad (ControllerRequest request) {
			type = request.Get<App.Model.BulletinBoard.Type>("type");
			target_id = request.Get<int>("target_id");
			
			// With no "closeEvent" entry the callback is set to null, so a handler from an earlier
			// opening of this dialog does not fire.
			if(request.Has("closeEvent")) {
				onCloseStart = request.Get<DialogController.OnCloseStart>("closeEvent");
			} else {
				onCloseStart = null;
			}
			
			// The type chooses between artifact and stage keys for the title, button label and
			// placeholder. The subtitle key comes from the model, which gets both type and target
			// id.
			titleLabel.text = Localization.Get(App.Model.BulletinBoard.IsArtifactType(type) ? "Artifact_Board" : "Stage_Board");
			subTitleLabel.text = Localization.Get(App.Model.BulletinBoard.GetBulletinBoardTitle(type, target_id));
			sendButtonLabel.text = Localization.Get(App.Model.BulletinBoard.IsArtifactType(type) ? "Artifact_Board_Button" : "Stage_Board_Button" );
			message.defaultText = string.Format(Localization.Get(App.Model.BulletinBoard.IsArtifactType(type) ? "Input_Artifact" : "Input_Stage"));
			message.value = string.Empty;
			
			// The digest request starts only after the dispatcher's notifications complete, and
			// the list is read only after the digest finishes.
			yield return App.Util.CoroutineWrapper.BeginCoroutine(dispatcher.NotifyAsync());
			yield return App.Util.CoroutineWrapper.BeginCoroutine(Global.BulletinBoardService.RequestDigest(type.ToString(), target_id), this);
			
			notFoundText.SetActive(Global.BulletinBoardService.list.Length == 0);
			nguiScrollView.ForceUpdateVerticalScrollBar();
			// Copying into a list and back to an array hands the view its own array instead of the
			// service's field.
			List<App.Model.BulletinBoard> messageList = new List<App.Model.BulletinBoard>(Global.BulletinBoardService.list);
			scrollView.UpdateView(messageList.ToArray());
		}

		public IEnumerator OnClickPost() {
			// Carriage returns and line feeds become spaces before trimming, so "a\r\nb " becomes
			// "a  b". Input made only of whitespace or breaks ends up empty, and nothing is
			// posted.
			message.value = message.value.Replace('\r', ' ').Replace('\n', ' ').Trim();
			if(string.IsNullOrEmpty(message.value)) {
				yield break;
			}
			
			yield return App.Util.CoroutineWrapper.BeginCoroutine(Global.BulletinBoardService.RequestPost(type.ToString(), target_id, message.value), this);
			// The input is cleared only after the post coroutine has completed.
			message.value = string.Empty;
			
			List<App.Model.BulletinBoard> messageList = new List<App.Model.BulletinBoard>(Global.BulletinBoardService.list);
			notFoundText.SetActive(Global.BulletinBoardService.list.Length == 0);
			scrollView.UpdateView(messageList.ToArray());
		}
		
		/// <summary>
		/// Only the view entry is removed here, while the empty-state text follows the length of
		/// the service's list.
		/// </summary>
		public void Delete(App.Model.BulletinBoard model) {
			scrollView.Remove(model);
			notFoundText.SetActive(Global.BulletinBoardService.list.Length == 0);
		}
	}
}
