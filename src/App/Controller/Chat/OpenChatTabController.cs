/*
 * Drives the open-chat tab: it lists numbered open channels in a scroll view, shows the joined
 * channel's number with a localized description, and switches channels from a list item or a typed
 * number. A switch subscribes through Global.ChatService and refreshes the channel list. It then
 * unsubscribes the open_ and invite_ channels for the index read from currentChannel's id, updates
 * the header and reloads. GM users get an extra channel 0 at the top and skip number validation.
 * Channel numbers are taken from ids as the text after the first underscore.
 */
using System.Collections;
using System.Collections.Generic;
using App.Model.Chat;
using App.Util;
using App.View.Common;
using UnityEngine;
using PhotonClient;
using BattleServer.Shared.Logic;
using App.Model.Master;

namespace App.Controller.Chat
{
    public class OpenChatTabController : ChatTabController
    {
        /// <summary>
        /// Row height handed to FocusItemVertical when scrolling the joined channel into view.
        /// </summary>
        private const float channelScrollViewCellHeight = 70.0f;

        protected const int inviteChannelOffset = 10000;

#region Serialized Field

        [SerializeField]
        protected UIInput openChannelId = null;

        [SerializeField]
        protected UILabel aboutText = null;

        [SerializeField]
        protected TextView textView = null;

        [SerializeField]
        protected ScrollView channelScrollView = null;
        #endregion
        #region Field

        /// <summary>
        /// Replaces full-width digits with ASCII digits so a typed channel number parses; other
        /// characters are left as typed.
        /// </summary>
        protected static Dictionary<string, string> zenhanPair =
            new Dictionary<string, string> {
                { "０", "0" },
                { "１", "1" },
                { "２", "2" },
                { "３", "3" },
                { "４", "4" },
                { "５", "5" },
                { "６", "6" },
                { "７", "7" },
                { "８", "8" },
                { "９", "9" }
            };

        /// <summary>
        /// Channel number to localization key for the description; numbers missing here get empty
        /// text in both the list and the header.
        /// </summary>
        protected static Dictionary<int, string> roomAboutDictionary =
            new Dictionary<int, string> {
                { 1, "IdolTalkRoom" },
                { 2, "IdolTalkRoom" },
                { 3, "IdolTalkRoom" },
                { 4, "IdolTalkRoom" },
                { 5, "IdolTalkRoom" },
                { 6, "InvitePartyRoom" },
                { 7, "InvitePartyRoom" },
                { 8, "InvitePartyRoom" },
                { 9, "InvitePartyRoom" },
                { 10, "InvitePartyRoom" },
                { 20, "RookieRoom" },
                { 21, "RookieRoom" },
                { 22, "RookieRoom" },
                { 29, "SoloPlayRoom" },
                { 30, "SoloPlayRoom" },
            };

        /// <summary>
        /// Channel numbers that require IsRookie when entered by number in OnClickChangeChannel.
        /// </summary>
        static List<int> rookiesRooomList = new List<int> { 20, 21, 22 };
        #endregion

        public override IEnumerator OnLoad(ControllerRequest request) {
            yield return CoroutineWrapper.BeginCoroutine(base.OnLoad(request));
            // The header shows the channel name without its "open_" prefix, so "open_7" shows 7.
            if (currentChannel != null) {
                InitializeRoomName(currentChannel.name.Replace("open_", string.Empty));
            }

            (this.GetParentController() as ChatDialogController).ChangeInvitePartyButtonStatus(false, true);
            var chat = this.GetParentController() as ChatDialogController;
            if(chat != null) {
                // Resets the unread count for open channels while this tab is shown.
                chat.InitializeUnreadCountByChannelType(ChannelType.open, 0);
            }

            // The list is built when the scroll view holds no models; a load that finds models
            // already in place keeps them.
            if (channelScrollView.GetModels().Count == 0) {
                yield return CoroutineWrapper.BeginCoroutine(InitializeChannelScrollView());
            }
        }

        public override IEnumerator OnUnload() {
            channelScrollView.UpdateView(null);
            yield return CoroutineWrapper.BeginCoroutine(base.OnUnload());
        }

        protected IEnumerator InitializeChannelScrollView()
        {
            List<ChatOpenChannelItemModel> modelList = new List<ChatOpenChannelItemModel>();
            // Lists 5 channels unless sdkpellarel.OpenChannelCount gives a positive count.
            var Ccount = 5;
            if (sdkpellarel.OpenChannelCount > 0)
            {
                Ccount = sdkpellarel.OpenChannelCount;
            }
            for (int i = 1; i <= Ccount; i++) {
                modelList.Add(new ChatOpenChannelItemModel {
                    channelIndex = i,
                    label = roomAboutDictionary.ContainsKey(i) ? roomAboutDictionary[i] : string.Empty,
                    tabController = this
                });
            }
            if (Global.UserService.OwnUser.status.is_gm)
            {
                // Inserting the GM row at index 0 shifts every other row down by one, which the
                // focus step below accounts for.
                modelList.Insert(0, new ChatOpenChannelItemModel
                {
                    channelIndex = 0,
                    label = "(GM專用頻道)",
                    tabController = this
                });
            }
            channelScrollView.UpdateView(modelList);
            // Without a joined channel, no item is marked and nothing is focused.
            if (currentChannel == null) {
                yield break;
            }

            // "open_7" splits into "open" and "7", giving channel 7.
            int channelID = System.Convert.ToInt32(currentChannel.id.Split(new string[] { "_" }, System.StringSplitOptions.None)[1]);
            foreach (var chatOpenChannelItem in channelScrollView.GetViews()) {
                (chatOpenChannelItem as ChatOpenChannelItem).UpdateStatus(channelID);
            }

            yield return new WaitForEndOfFrame();
            // Non-GM lists start at channel 1, so channel 7 is row 6; the GM list starts at
            // channel 0, so the row equals the channel number.
            if (!Global.UserService.OwnUser.status.is_gm) {
                --channelID;
            }
            channelScrollView.FocusItemVertical(channelID, channelScrollViewCellHeight);
        }

        /// <summary>
        /// aboutText may be null; a non-numeric or unlisted index clears the description.
        /// </summary>
        protected void InitializeRoomName(string index) {
            textView.text = index;
            int intIndex = 0;
            if(aboutText != null)
            {
                if (int.TryParse(index, out intIndex))
                {
                    if (roomAboutDictionary.ContainsKey(intIndex))
                    {
                        aboutText.text =
                            Localization.Get(roomAboutDictionary[intIndex]);
                    }
                    else
                    {
                        aboutText.text = string.Empty;
                    }
                }
                else
                {
                    aboutText.text = string.Empty;
                }
            }
            
        }

        /// <summary>
        /// Subscribes to the new channel first, then drops the open_/invite_ pair for the index
        /// found in currentChannel's id, marks the list items and reloads.
        /// </summary>
        public IEnumerator OnClickChannelItem(int channelId)
        {
            yield return CoroutineWrapper.BeginCoroutine(SubscribeOpenChat(channelId));

            var currentChannelIndex = currentChannel.id.Split(new string[] { "_" }, System.StringSplitOptions.None)[1];
            SySingleton<PhotonClient.ChatManager>.Instance.Unsubscribe(
                new [] {
                    "open_" + currentChannelIndex,
                    "invite_" + currentChannelIndex
            });

            InitializeRoomName(channelId.ToString());
            foreach (var chatOpenChannelItem in channelScrollView.GetViews()) {
                (chatOpenChannelItem as ChatOpenChannelItem).UpdateStatus(channelId);
            }
            Reload();
        }

        /// <summary>
        /// Normalises the typed number, for example "１ ２" becomes "12", then validates it, checks
        /// the rookie rule and switches.
        /// </summary>
        public IEnumerator OnClickChangeChannel() {
            foreach (var key in zenhanPair.Keys) {
                openChannelId.value = openChannelId.value.Replace(key, zenhanPair[key]);
            }

            openChannelId.value = openChannelId.value.Replace(" ", string.Empty);

            // GM users bypass the channel-number check.
            if (!Global.UserService.OwnUser.status.is_gm &&
                !Channel.ValidateOpenChannelId(openChannelId.value)) {
                yield return CoroutineWrapper.BeginCoroutine(
                    SySingleton<ConfirmDialogManager>.Instance.ShowDialog(
                        Localization.Get("OpenChannelIdError"),"ok",
                        null, true));
                yield break;
            }

            // Rookie rooms can only be entered by number when the player IsRookie.
            if (rookiesRooomList.Contains(int.Parse(openChannelId.value)) && !Global.UserService.OwnUser.IsRookie())
            {
                yield return CoroutineWrapper.BeginCoroutine(
                    SySingleton<ConfirmDialogManager>.Instance.ShowDialog(
                        "RookieRoomError", "ok", null, true));
                yield break;
            }

            yield return CoroutineWrapper.BeginCoroutine(
                SubscribeOpenChat(int.Parse(openChannelId.value)));

            var currentChannelIndex = currentChannel.id.Split(new string[] { "_" }, System.StringSplitOptions.None)[1];
            SySingleton<PhotonClient.ChatManager>.Instance.Unsubscribe(
                new [] {
                    "open_" + currentChannelIndex,
                    "invite_" + currentChannelIndex
            });

            InitializeRoomName(openChannelId.value);
            Reload();
        }

        /// <summary>
        /// Virtual so derived tabs can change how a channel is joined; the channel list is
        /// refreshed after the switch.
        /// </summary>
        protected virtual IEnumerator SubscribeOpenChat(int index)
        {
            yield return CoroutineWrapper.BeginCoroutine(Global.ChatService.SwitchOpenChatChannel(index));
            yield return CoroutineWrapper.BeginCoroutine(Global.UpdateChannelList(true));
        }
    }
}
