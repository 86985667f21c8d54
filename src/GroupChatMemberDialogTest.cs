/*
 * Debug scene that fetches the chat list on load and reuses the first group channel. If there is
 * none, it creates a group named "test". The Load button then opens the member dialog for that
 * channel.
 */
using System;
using App.Model.Chat;
using App.Model;
using App.Controller.Chat;
using App.Controller;
using UnityEngine;
using System.Collections;

public class GroupChatMemberDialogTest : App.Controller.SceneController {

	[SerializeField]
	DialogController controller;

	Channel channel;

	public override IEnumerator OnLoad (ControllerRequest request)
	{
		yield return App.Util.CoroutineWrapper.BeginCoroutine(App.Global.ChatService.RequestChatList());

		var channels = App.Global.ChatService.channels;
		var groupChat = Array.FindAll(channels, a => a.type == ChannelType.group);

		if (groupChat.Length > 0) 
		{
			channel = groupChat [0];
		} 
		else 
		{
			yield return App.Util.CoroutineWrapper.BeginCoroutine(App.Global.ChatService.RequestCreate("test", ChannelType.group));
			// After creating the channel, it is read from the service's channel field rather than
			// from the channel list.
			channel = App.Global.ChatService.channel;
		}
	}

	void OnGUI ()
	{
		if (GUILayout.Button("Load")) 
		{
			App.Global.SceneManager.LoadDialog (controller, App.Controller.ControllerRequest.Create("channel", channel), true);
		}
	}

}
