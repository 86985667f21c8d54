using System;
using System.Collections;
using App.Model.Chat;
using App.Util;
using App.View.Common.Button;
using UnityEngine;

namespace App.Controller.Chat
{
    /// <summary>
    /// The chat dialog ("ChatDialog"): one tab per channel type, an unread badge on each tab and
    /// the invite-to-party button that the current tab shows or hides.
    /// </summary>
    public class ChatDialogController : DialogController
    {
        // tabButtons, chatTabs and unreadLabels are matched by index.
        [SerializeField] private TabChangeButton[] tabButtons;
        [SerializeField] private ChatTabController[] chatTabs;
        [SerializeField] private UILabel[] unreadLabels;
        [SerializeField] private ButtonBase invitePartyButton;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            onCloseStart = request.Get<OnCloseStart>("OnCloseStart");
            var type = request.Has("channel") ? request.Get<ChannelType>("channel") : ChannelType.open;
            yield return CoroutineWrapper.BeginCoroutine(ChangeTab(type, request));
        }

        /// <summary>
        /// The channel type the dialog is showing.
        /// </summary>
        public ChannelType Channel { get; set; }

        public ChatTabController GetCurrentChatTab()
        {
            return Global.SceneManager.GetCurrentTab(this) as ChatTabController;
        }

        public IEnumerator ChangeTab(ChannelType type, ControllerRequest request)
        {
            int index = Array.FindIndex(chatTabs, a => a.ChannelType == type);
            if (index < 0)
                yield break;
            Channel = type;
            tabButtons[index].OnClickWithoutSE(request);
            while (Global.SceneManager.GetCurrentTab(this) != chatTabs[index])
                yield return null;
        }

        /// <summary>
        /// Sets the badge of the tab for that channel type; a zero count hides it.
        /// </summary>
        public void InitializeUnreadCountByChannelType(ChannelType type, int count)
        {
            int index = Array.FindIndex(chatTabs, a => a.ChannelType == type);
            if (index < 0 || index >= unreadLabels.Length)
                return;
            unreadLabels[index].text = count.ToString();
            unreadLabels[index].gameObject.SetActive(count > 0);
        }

        public void ChangeInvitePartyButtonStatus(bool isVisible, bool isEnabled)
        {
            invitePartyButton.gameObject.SetActive(isVisible);
            invitePartyButton.buttonEnabled = isEnabled;
        }

        public void ClickBackButton()
        {
            Global.SceneManager.CloseDialog(this);
        }
    }
}
