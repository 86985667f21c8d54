/*
 * Dialog that checks a typed group name, asks the chat service to create a group channel,
 * refreshes the channel list and closes. On closing it hands the new channel's id to the callback
 * the opener passed as "closeEvent". That callback is attached to onCloseStart only after creation
 * and the list refresh, so closing any other way does not call it.
 */
using App.Model.Chat;
using App.Util;
using System;
using System.Collections;
using UnityEngine;

namespace App.Controller.Chat
{
    /// <summary>
    /// グループ作成ダイアログのコントローラです。
    /// </summary>
    public class CreateGroupChatDialogController : DialogController
    {
        [SerializeField]
        UIInput chatName;

        Action<ControllerRequest, bool> onCloseStart_;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            // Cleared on load so the opener's callback runs only through the handler that
            // CreateRoom sets.
            onCloseStart = null;
            onCloseStart_ = request.Get<Action<ControllerRequest, bool>>("closeEvent");
            yield break;
        }

        public IEnumerator OnClickCreateGroupChatButton()
        {
            string error;
            if (!Channel.ValidateChannelName(chatName.value, out error))
            {
                // An invalid name only shows the validation error; no create request is sent.
                CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(error, "Close", null, true, false), this);
                yield break;
            }

            CoroutineWrapper.BeginCoroutine(CreateRoom());
        }

        private IEnumerator CreateRoom()
        {
            yield return CoroutineWrapper.BeginCoroutine(Global.ChatService.RequestCreate(chatName.value, ChannelType.group));
            yield return CoroutineWrapper.BeginCoroutine(Global.UpdateChannelList(true));

            onCloseStart = () =>
            {
                // The id of ChatService.channel is a string, so it is parsed to int for the
                // opener's channelId request.
                onCloseStart_(ControllerRequest.Create("channelId", int.Parse(Global.ChatService.channel.id)), true);
            };

            chatName.value = string.Empty;
            Close(true);
        }
    }
}
