/*
 * Lets the user pick people to invite into the current quest room. On load a combo box gets a
 * Friend entry, one entry per guild chat channel and one per group chat channel, and then the
 * friend list is shown. Changing the combo box swaps the list: friends come from the cached friend
 * list, while guild and group entries first request profiles from the user service and drop the
 * own user. Every list leaves out the cids the caller passed in, and each refresh clears the
 * selection. Selection changes update the submit button and push the selected count through the
 * dispatcher; FriendInvite sends the selection to the room and closes the dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Controller.Chat;
using App.Model.Chat;
using App.Model.Friend;
using App.Model.Quest;
using App.Model.Master;
using App.Service;
using App.Util;
using App.View;
using App.View.Quest.SelectHelper;
using BattleClient.Logic;
using BattleServer.Shared.Logic;
using UnityEngine;

namespace App.Controller.Quest
{
    using Stage = App.Model.Master.Stage;
    public class InvitePartyMemberDialogController : DialogController
    {

        [SerializeField]
        private ComboBox comboBox;
        [SerializeField]
        private App.View.Common.ScrollView scrollView;
        [SerializeField]
        private UIButtonAnimation submitButton;
        /// <summary>
        /// Fetched from submitButton on the first load and reused on later loads.
        /// </summary>
        [HideInInspector]
        private App.View.Common.Button.ButtonBase submitButtonBase;
        /// <summary>
        /// Guild channels followed by group channels; OnChangeComboBox looks up the chosen combo
        /// value here by channel id.
        /// </summary>
        private App.Model.Chat.Channel[] channels;
        private App.Model.Chat.Channel[] guild_channels;

        private App.Model.Chat.Channel[] chat_channels;

        /// <summary>
        /// Cids from the caller; any profile whose cid appears here is left out of every list.
        /// </summary>
        private List<int> cids;

        /// <summary>
        /// Combo value of the Friend entry; channel entries use channel ids as values, and any
        /// value equal to this one is handled as the Friend entry.
        /// </summary>
        private string friendTabValue = "0";

        /// <summary>
        /// Cids ticked in the list; the count drives the submit button and the selectedNum value
        /// sent to the dispatcher.
        /// </summary>
        private List<int> selectedCids = new List<int>();

        private const int MaxLength = 8;

        private enum TabType
        {
            Friend,
            GroupA,
            GroupB,
            GroupC,
            GroupD
        }
        public override IEnumerator OnLoad(ControllerRequest request)
        {
            if (submitButtonBase == null)
            {
                submitButtonBase = submitButton.GetComponent<App.View.Common.Button.ButtonBase>();
            }

            this.cids = request.Get<List<int>>("cids");
            // Per-type channel tables from the chat manager; the code checks each one for null
            // before use.
            var chat = SySingleton<PhotonClient.ChatManager>.Instance.ChatInChannelType[ChannelType.group];
            var guild_chat = SySingleton<PhotonClient.ChatManager>.Instance.ChatInChannelType[ChannelType.guild];
            selectedCids.Clear();
            comboBox.Clear();
            comboBox.AddItem(friendTabValue, Localization.Get("InvitePartyMemberTabFriend"));
            if (guild_chat != null)
            {
                this.guild_channels = guild_chat.Keys.ToArray<Model.Chat.Channel>();
                foreach (var channel in guild_channels)
                {
                    // Every guild channel gets the same localized own-guild label rather than its
                    // channel name.
                    comboBox.AddItem(channel.id, Localization.Get("SelfGuild"));
                }
            }
            if (chat != null)
            {
                this.chat_channels = chat.Keys.ToArray<Model.Chat.Channel>();
                foreach (var channel in chat_channels)
                {
                    comboBox.AddItem(channel.id, channel.name);
                }
            }
            this.channels = Enumerable.Concat(guild_channels, chat_channels).ToArray<Model.Chat.Channel>();
            comboBox.Init();
            comboBox.changeEvent = new Func<IEnumerator>(OnChangeComboBox);
            // Starts on the Friend entry; the friend list is then shown by the explicit
            // ShowFriendList call below.
            comboBox.value = friendTabValue;
            // The label is dimmed only when Friend is the only entry, meaning no guild or group
            // channel was added.
            TextToneChange(comboBox.gameObject, "lblSingle", comboBox.GetItemCount() != 1);

            var stageId = Room.Instance.StageId;
            var quest = MasterCacher<StageCacher, Stage>.Instance().FindFromID(stageId);

            Notify();
            yield return CoroutineWrapper.BeginCoroutine(ShowFriendList(), null);
            // Submit starts disabled because nothing is selected yet.
            SetSubmitButtonEnable(false);
        }

        public bool SelectMember(int cid)
        {
            // No duplicate check is made; each call adds another entry, enables submit and
            // notifies.
            selectedCids.Add(cid);
            SetSubmitButtonEnable(true);
            Notify();
            return true;
        }

        public bool RemoveMember(int cid)
        {
            // Returns false only when nothing is selected; removing a cid that is not in the list
            // still notifies and returns true. Submit is disabled once the list becomes empty.
            if (selectedCids.Count == 0) return false;
            selectedCids.Remove(cid);
            if (selectedCids.Count == 0)
            {
                SetSubmitButtonEnable(false);
            }
            Notify();
            return true;
        }

        /// <summary>
        /// Unlike SelectMember and RemoveMember this does not notify; UpdateScrollView notifies
        /// after calling it.
        /// </summary>
        public void ClearMember()
        {
            selectedCids.Clear();
            SetSubmitButtonEnable(false);
        }

        public void Notify()
        {
            dispatcher.Set("selectedNum", selectedCids.Count);
            dispatcher.Notify();

        }

        private IEnumerator ShowFriendList()
        {
            // List<int>.Find returns 0 when no element matches, so a friend is kept only when its
            // cid is not in cids. Example: with cids {12, 40}, a friend with cid 7 is kept and one
            // with cid 40 is dropped.
            var profiles = Array.FindAll(Global.FriendService.responseFriendAllList.friends, a =>
            {
                return cids.Find(cid =>
                {
                    return cid == a.cid;
                }) == 0;
            });
            UpdateScrollView(profiles);
            yield return CoroutineWrapper.BeginCoroutine(this.dispatcher.NotifyAsync(), null);
        }

        private IEnumerator OnChangeComboBox()
        {
            if (comboBox.value == friendTabValue)
            {
                yield return CoroutineWrapper.BeginCoroutine(ShowFriendList(), null);
                yield break;
            }

            var channel = Array.Find(channels, a => a.id == comboBox.value);
            var profiles = new Profile[] { };
            if (channel.type == ChannelType.guild)
            {
                // Each time the guild entry is chosen, profiles for all guild member cids are
                // requested again before UserProfileList is filtered.
                var guild = Global.UserService.OwnGuild;
                //ここでリロードする
                yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestUserProfileList(guild.member_cids), null);
                profiles = Array.FindAll(Global.UserService.UserProfileList, a =>
                {
                    return a.cid != Global.UserService.OwnUser.cid && cids.Find(cid =>
                    {
                        return cid == a.cid;
                    }) == 0;
                });
            }
            else
            {
                // A channel with no cids skips the request and shows an empty list.
                if (channel.cids.Length > 0)
                {
                    yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestUserProfileList(channel.cids), null);
                    profiles = Array.FindAll(Global.UserService.UserProfileList, a =>
                    {
                        return a.cid != Global.UserService.OwnUser.cid && cids.Find(cid =>
                        {
                            return cid == a.cid;
                        }) == 0;
                    });
                }


            }
            // Any channel choice restores the normal label tone.
            TextToneChange(comboBox.gameObject, "lblSingle", true);

            UpdateScrollView(profiles);
            yield return CoroutineWrapper.BeginCoroutine(this.dispatcher.NotifyAsync(), null);
        }

        public IEnumerator FriendInvite()
        {
            var service = new QuestService();
            // Waits for the room invite request to finish before posting the lobby message and
            // closing.
            yield return CoroutineWrapper.BeginCoroutine(service.InviteRoom(selectedCids.ToArray(), Room.Instance.RoomID), null);

            if (Global.SceneManager.CurrentPanelIs<QuestLobbyPanelController>())
            {
                var lobbyPanel = Global.SceneManager.GetCurrentPanel() as QuestLobbyPanelController;
                // The message carries the own nickname and the number of people invited, and it is
                // posted only when the lobby panel is the current panel.
                lobbyPanel.PublishInstantMessage(string.Format(Localization.Get("InviteMarkyMessage"), Global.UserService.OwnUser.nickname, selectedCids.Count));
            }
            this.Close(true);
        }

        private void UpdateScrollView(Profile[] profiles)
        {
            // Replaces the list content, then clears the selection and resets every row's button,
            // so no row stays marked after a tab change.
            scrollView.UpdateView(profiles, false);
            ClearMember();
            foreach (var view in scrollView.GetViews())
            {
                (view as InvitePartyMemberListItemView).SetButtonStatus(false);
            }
            Notify();
        }

        /// <summary>
        /// Walks the hierarchy below obj recursively and recolors every visited Transform named
        /// nodename. Font color index 0 is used when enabled and 5 otherwise, and each matched node
        /// must carry a TextView.
        /// </summary>
        private void TextToneChange(GameObject obj, string nodename, bool enable)
        {
            foreach (Transform ret in obj.transform)
            {
                if (ret.name == nodename)
                {
                    int p = (enable) ? 0 : 5;
                    ret.gameObject.GetComponent<App.View.Common.TextView>().color = App.View.Common.TextViewSetting.GetFontColor((App.View.Common.TextViewSetting.FontColor)p);
                }

                for (int i = 0; i < ret.childCount; i++)
                {
                    TextToneChange(ret.GetChild(i).gameObject, nodename, enable);
                }
            }
        }

        /// <summary>
        /// Dims the Label text and switches off both the animation behaviour and the ButtonBase, so
        /// the button neither animates nor reacts.
        /// </summary>
        private void SetSubmitButtonEnable(bool enable)
        {

            TextToneChange(submitButton.gameObject, "Label", enable);

            (submitButton as Behaviour).enabled = enable;
            submitButtonBase.buttonEnabled = enable;
        }

    }
}
