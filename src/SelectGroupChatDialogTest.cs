using UnityEngine;
using System.Collections;
using App.Controller;
using App.Util;
using static App.Global;
using App.Model.Chat;
using System;
using App.Service;

/// <summary>
/// On load, makes sure at least one group chat channel exists and creates one named "test" when
/// there is none. The button then opens the dialog for the cid one below the own user's.
/// </summary>
public class SelectGroupChatDialogTest : SceneController
{
    [SerializeField]
    private DialogController controller;
    private Channel channel;

    public override IEnumerator OnLoad(ControllerRequest request)
    {
        // The chat list is fetched first so the group check sees the current channels.
        yield return CoroutineWrapper.BeginCoroutine(App.Global.ChatService.RequestChatList(true));
        var channels = App.Global.ChatService.channels;
        var groupChat = Array.FindAll(channels, a => a.type == ChannelType.group);
        if(groupChat.Length == 0)
        {
            yield return CoroutineWrapper.BeginCoroutine(App.Global.ChatService.RequestCreate("test", ChannelType.group));
        }
    }

    void OnGUI()
    {
        if (GUILayout.Button("Load"))
        {
            // For example, an own cid of 1000 passes 999.
            App.Global.SceneManager.LoadDialog(this.controller, ControllerRequest.Create("cid", App.Global.UserService.OwnUser.cid - 1));
        }
    }
}
