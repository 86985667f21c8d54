/*
 * When the scene loads, fetches the chat list and keeps the first group channel, or creates a
 * group channel named "test" when none exists. The Load button then opens the serialized dialog
 * with that channel in the request under the key "channel".
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App;
using App.Model.Chat;
using App.Controller;
using App.Util;

public class InviteGroupChatDialogTest : SceneController
{
  [SerializeField]
  DialogController controller;

  Channel channel;

  public override IEnumerator OnLoad(ControllerRequest request)
  {
    var task = Global.ChatService.RequestChatList();
    yield return CoroutineWrapper.BeginCoroutine(task);
    var channels = Global.ChatService.channels;
    var groupChat = System.Array.FindAll(channels, a => a.type == ChannelType.group);

    if (groupChat.Length > 0)
    {
      channel = groupChat[0];
    }
    else
    {
      task = Global.ChatService.RequestCreate("test", ChannelType.group);
      yield return CoroutineWrapper.BeginCoroutine(task);

      // After the create task finishes, the new channel is read from the service's current channel
      // field.
      channel = Global.ChatService.channel;
    }
  }

  void OnGUI()
  {
    if (GUILayout.Button("Load"))
    {
      // If this is pressed before OnLoad finishes, channel is still null and is sent as null.
      Global.SceneManager.LoadDialog(controller, ControllerRequest.Create("channel", channel));
    }
  }
}
