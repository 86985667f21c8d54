/*
 * Renames a chat channel. OnLoad finds the channel by id, shows its current name and keeps the
 * caller's close callback aside. On click the new name is validated, sent to the chat service, and
 * the channel list is refreshed. Only then is the local name updated and the callback set to fire
 * on close with the channel id.
 */
using UnityEngine;
using App.Model;
using System.Collections;
using System.Collections.Generic;
using App.Model.Chat;
using App.Util;
using App.View.Common;

namespace App.Controller.Chat
{
	public class ChangeGroupChatNameDialogController : DialogController
	{
		[SerializeField] UIInput chatName;
		[SerializeField] App.View.Common.TextView currentName;

		Channel channel;
		System.Action<ControllerRequest, bool> onCloseStart_;
		GroupChatSettingDialogController settingDialog;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			channel = Global.ChatService.GetChannelById( request.Get<string>("channelId") );
			settingDialog = request.Get<GroupChatSettingDialogController>("settingDialog");
			// The base callback is cleared and the caller's is kept in onCloseStart_, so closing
			// without a successful rename never calls it.
			onCloseStart = null;
			onCloseStart_ = request.Get<System.Action<ControllerRequest, bool>>("closeEvent");

			currentName.text = string.Format(Localization.Get("CurrentRoomName"), channel.name);
			yield break;
		}

		public IEnumerator OnClickChangeNameButton()
		{
			string error;

			if (!Channel.ValidateChannelName(chatName.value, out error))
			{
				CoroutineWrapper.BeginCoroutine(
					SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog(error, "Close"), this
				);
				// On a validation failure the error dialog runs on its own, and this dialog stays
				// open for another try.
				yield break;
			}

			yield return CoroutineWrapper.BeginCoroutine( Global.ChatService.RequestChange(channel.id, chatName.value) );
			yield return CoroutineWrapper.BeginCoroutine( Global.UpdateChannelList(true) );

			channel.name = chatName.value;
			// The caller's callback receives the channel id and true only after the rename request
			// and the list refresh have both finished.
			onCloseStart = () => {
				onCloseStart_(ControllerRequest.Create(
					"channelId", channel.id
				), true);
			};
			Close(true);
		}
	}
}
