/*
 * Gives three routes out of the multiplayer entrance dialog: the party lobby, the invite chat
 * channel and GPS matching. OnLoad enables the invite button only when the user can open the
 * invite tab. Each click handler does nothing while a dialog is loading; otherwise it closes this
 * dialog first, then either tells the current quest top panel to go to the lobby or starts a
 * coroutine that shows the next dialog.
 */
using UnityEngine;
using System.Collections;
using App;
using App.Controller;
using App.Util;
using App.Model.Chat;
using App.View.Common.Button;

namespace App.Controller.Quest
{
	public class MultiPlayEntranceDialogController : EntranceDialogController
	{
		[SerializeField]
		private ButtonBase inviteButton;
		[SerializeField]
		private ButtonBase gpsButton;

		public override IEnumerator OnLoad (ControllerRequest request)
		{
			inviteButton.buttonEnabled = Global.UserService.OwnUser.CanOpenInviteTab ();
			yield return 0;
		}

		public void PartyButtonClick ()
		{
			if (Global.SceneManager.dialogLoading) {
				return;
			}
			Close ();
			// The current panel is expected to be a QuestTopPanelController; the as cast yields
			// null for any other panel.
			QuestTopPanelController controller = Global.SceneManager.GetCurrentPanel () as QuestTopPanelController;
			controller.OnGoToLobby ();
		}
		public void ChatButtonClick ()
		{
			if (Global.SceneManager.dialogLoading) {
				return;
			}
			// Repeats the check behind the button's enabled state in OnLoad, so the chat dialog
			// cannot open without invite permission even if the click arrives anyway.
			if (!Global.UserService.OwnUser.CanOpenInviteTab ()) {
				return;
			}
			Close ();
			CoroutineWrapper.BeginCoroutine (
				Global.SceneManager.ShowDialog (
					SceneManager.Prefabs.ChatDialog, 
					ControllerRequest.Create (new object[]{ "channel", ChannelType.invite })
				)
			);
		}

		public void GPSMatchingButtonClick ()
		{
			if (Global.SceneManager.dialogLoading) {
				return;
			}
			Close ();

			// is_lobby is false because this route starts from the entrance dialog rather than
			// from the lobby.
			ControllerRequest request = ControllerRequest.Create (
				        "is_lobby", false
			        );
			CoroutineWrapper.BeginCoroutine (
				Global.SceneManager.ShowDialog (
					SceneManager.Prefabs.GPSMatchingDialog,
					request
				)
			);
		}
	}
}
