/*
 * Builds a picker of group chats that a given character, identified by the request's "cid", does
 * not already belong to, and invites that character to the chosen group. OnLoad refreshes the chat
 * list, filters it into the channels array and fills the combo box. The combo box change event
 * then keeps selectedChannel in step with the combo value. The invite click reads selectedChannel
 * and checks the member cap saved during load. Unload empties the combo box so the next load
 * starts without stale entries.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace App.Controller.Chat
{
  using View;
  using Util;
  using View.Common;
  using Model.Master;
  using ChatModel = Model.Chat;
  using DialogAnimation = View.Animation.DialogAnimation;

  public class SelectGroupChatDialogController : DialogController
  {
    [SerializeField]
    private ComboBox    comboBox;

    [SerializeField]
    private TextView    alertView;

    private int cid;
    private int maxGroupChatNum;
    private ChatModel.Channel[] channels;
    private ChatModel.Channel selectedChannel;

    public override IEnumerator OnLoad(ControllerRequest request)
    {
      cid = request.Get<int>("cid");
      // Bypasses the cache so that membership and member counts reflect the server before
      // filtering.
      yield return Global.ChatService.RequestChatList(useCache: false).AsCoroutine();

      maxGroupChatNum = Global.ChatService.maxGroupChatMemberNum;
      
      // A group is offered only if its member list lacks cid, because a character already in it
      // cannot be invited again.
      channels = Global.ChatService.channels.Where(channel => channel.type == ChatModel.ChannelType.group && !channel.cids.Contains(cid)).ToArray();
      if (channels.Length > 0) {
        foreach (var channel in channels) {
          comboBox.AddItem(channel.id, string.Empty, channel.name);
        }

        comboBox.changeEvent = OnChangeGroupChat;
        // The first channel is preselected in the box, but selectedChannel is filled only by
        // OnChangeGroupChat.
        comboBox.value = channels[0].id;
        comboBox.UpdateLabelRight(channels[0].name);
        comboBox.Init();
      }
      dispatcher.Set("CanSelect", channels.Length > 0);
      // Chooses between two messages: some groups exist but all already contain cid, or no group
      // chat exists at all.
      if (channels.Length == 0) {
        if (Global.ChatService.channels.Any(a => a.type == ChatModel.ChannelType.group)) {
          alertView.text = Localization.Get("NoSelectableGroupChat");
        }
        else {
          alertView.text = Localization.Get("NoGroupChat");
        }
      }
      
      yield return dispatcher.NotifyAsync().AsCoroutine();
    }

    public override UnityEngine.YieldInstruction Unload()
    {
      comboBox.Clear();
      return base.Unload();
    }

    private IEnumerator OnChangeGroupChat()
    {
      selectedChannel = System.Array.Find(channels, a => a.id == comboBox.value);
      yield break;
    }

    private IEnumerator OnClickInviteButton()
    {
      // Nothing happens until a change event has set a selection.
      if (selectedChannel == null) yield break;

      if (!CanInvite(selectedChannel)) {
        yield return SySingleton<ConfirmDialogManager>.Instance.ShowDialog("CannotInviteGroupChatError", "Close").AsCoroutine();
        yield break;
      }

      // The dialog closes only after the invite request has finished.
      yield return Global.ChatService.RequestInvite(selectedChannel.id, cid).AsCoroutine();
      Close(true);
    }

    private bool CanInvite(ChatModel.Channel channel)
    {
      // Counts are compared strictly, so a full group is refused: with a cap of 10, a channel
      // holding 10 cids cannot take another member.
      return channel.cids.Length < maxGroupChatNum;
    }
  }
}
