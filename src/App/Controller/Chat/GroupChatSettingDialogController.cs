using UnityEngine;
using System.Collections;
using App.Model.Chat;
using App.Util;
using App.View.Common;

namespace App.Controller.Chat
{
	/// <summary>
	/// Settings of one group chat channel (request key "channelId"): shows its name and opens the
	/// rename dialog, which hands itself this dialog as "settingDialog".
	/// </summary>
	public class GroupChatSettingDialogController : DialogController
	{
		[SerializeField] TextView channelName;

		Channel channel;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			channel = Global.ChatService.GetChannelById( request.Get<string>("channelId") );
			channelName.text = channel.name;
			yield break;
		}

		public IEnumerator OnClickChangeNameButton()
		{
			var request = ControllerRequest.Create("channelId", channel.id);
			request.Set("settingDialog", this);
			// The rename dialog calls back only after a successful rename.
			request.Set("closeEvent", (System.Action<ControllerRequest, bool>)((req, changed) => {
				if (changed) channelName.text = channel.name;
			}));
			yield return CoroutineWrapper.BeginCoroutine( Global.SceneManager.ShowDialog(SceneManager.Prefabs.ChangeGroupChatNameDialog, request, true) );
		}
	}
}
