/*
 * Notice tab. It loads notices through FeedService, shows them, zeroes the own user's notice
 * arrival count, pushes the user to the current panel's dispatcher and reports the notice count as
 * the feed tab's unread count. The submit and ignore buttons first mark a feed read, except guild
 * invite and guild request feeds. They then act by feed type: join a chat, accept a friend, join a
 * quest room, accept or reject a guild invite, show a guild, or cancel a join request. Guild
 * actions read the guild id from the feed URL's query string and remove the feed from the view
 * rather than reloading the list.
 */
using App.Model.Chat;
using App.Model.Information;
using App.Service;
using App.Util;
using App.View.Common;
using PhotonClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace App.Controller.Chat
{
    public class FeedTabController : ChatTabController
    {
        [SerializeField]
        private ScrollView feedScrollView;
        [SerializeField]
        private GameObject noticeNotFoundText;
        [SerializeField]
        private NGUI.NGUIUIScrollView nguiScrollView;

        private FeedService feedService = new FeedService();

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            yield return CoroutineWrapper.BeginCoroutine(feedService.RequestFeeds());
            // The empty-state text is shown only when there are no notices.
            noticeNotFoundText.SetActive(feedService.Notices.Length == 0);
            // The count is reset locally and pushed to the current panel through its dispatcher;
            // it is not refetched here.
            Global.UserService.OwnUser.arrival_counts.notices = 0;
            var panelController = Global.SceneManager.GetCurrentPanel();
            panelController.Dispatcher.Set("user", Global.UserService.OwnUser);
            panelController.Dispatcher.Notify();
            var noticeList = new List<Feed>(feedService.Notices);
            feedScrollView.UpdateView(noticeList.ToArray(), false);

            var chat = GetParentController() as ChatDialogController;

            if (chat != null)
            {
                chat.InitializeUnreadCountByChannelType(ChannelType.feed, noticeList.Count);
            }
            nguiScrollView.ForceUpdateVerticalScrollBar(0f);
        }

        /// <summary>
        /// Takes the text after a single '?' and returns the first '&amp;' pair that starts with
        /// searchKey, with "key=" removed and the rest unescaped. For example, a URL ending
        /// "?guild_id=12&amp;a=b" with key "guild_id" gives "12". The result is empty when the URL
        /// has no '?' or more than one, or when no pair matches.
        /// </summary>
        private string GetQueryValue(string url, string searchKey)
        {
            var searchList = url.Split('?');
            if (searchList.Length != 2) return string.Empty;

            var split = searchList[1].Split('&');

            var result = string.Empty;

            foreach (var query in split)
            {
                if (query.StartsWith(searchKey))
                {
                    result = Uri.UnescapeDataString(query.Replace(searchKey + "=", string.Empty));
                    break;
                }
            }

            return result;
        }

        private IEnumerator ReadFeed(Feed feed)
        {
            var feedList = new Feed[] { feed };
            // Guild invite and guild request feeds are not sent as read; they leave the list
            // through RemoveGuildFeed instead.
            if (feed.type == FeedType.guild_invite || feed.type == FeedType.guild_requesting)
            {
                yield break;
            }

            yield return CoroutineWrapper.BeginCoroutine(ReadFeed(feedList));
        }

        /// <summary>
        /// Sends one read request for all ids, then reloads the whole feed list.
        /// </summary>
        private IEnumerator ReadFeed(Feed[] feedList)
        {
            var ids = new List<int>();
            foreach (var feed in feedList)
            {
                ids.Add(feed.id);
            }

            yield return CoroutineWrapper.BeginCoroutine(feedService.RequestRead(ids.ToArray()), this);
            yield return CoroutineWrapper.BeginCoroutine(UpdateFeedList());
        }

        /// <summary>
        /// Reloads notices, redraws them, refetches the own user for the panel, and resets the feed
        /// unread count to the new notice count.
        /// </summary>
        private IEnumerator UpdateFeedList()
        {
            yield return CoroutineWrapper.BeginCoroutine(feedService.RequestFeeds(), this);
            var notices = new List<Feed>(feedService.Notices);
            feedScrollView.UpdateView(notices, false);
            yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true));
            var controller = Global.SceneManager.GetCurrentPanel();
            controller.Dispatcher.Set("user", Global.UserService.OwnUser);
            controller.Dispatcher.Notify();
            var chat = GetParentController() as ChatDialogController;
            if (chat != null) chat.InitializeUnreadCountByChannelType(ChannelType.feed, notices.Count);
        }

        private IEnumerator AcceptFriendRequest(Feed feed)
        {
            var service = Global.FriendService;
            yield return CoroutineWrapper.BeginCoroutine(service.RequestFriendAccept(feed.sender.cid));
            // The error is read from FriendManager after the accept request. The dialog is started
            // without waiting for it.
            var errorMessage = FriendManager.GetFriendRequestError();
            if (!string.IsNullOrEmpty(errorMessage))
            {
                CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(errorMessage, "OK", null, true, false));
            }
        }

        /// <summary>
        /// After accepting, an open guild top dialog is refreshed with the own guild before the
        /// feed is removed and the user and channel list are refetched.
        /// </summary>
        private IEnumerator AcceptJoinGuild(Feed feed)
        {
            yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestInviteAccept(GetQueryValue(feed.url.OriginalString, "guild_id")));
            var dialog = Global.SceneManager.FindDialog(SceneManager.Prefabs.GuildTopDialog) as Guild.GuildTopDialogController;
            if (dialog != null)
            {
                dialog.InitializeGuildStatus(Global.UserService.OwnGuild, false);
            }
            RemoveGuildFeed(feed);

            yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(false));
            yield return CoroutineWrapper.BeginCoroutine(Global.UpdateChannelList(true));
        }

        private IEnumerator RejectInvite(Feed feed)
        {
            yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestInviteReject(GetQueryValue(feed.url.OriginalString, "guild_id")));
            RemoveGuildFeed(feed);
        }

        /// <summary>
        /// Removes the feed from the view only and sets the unread count to the number of models
        /// left.
        /// </summary>
        private void RemoveGuildFeed(Feed feed)
        {
            feedScrollView.Remove(feed);
            feedScrollView.ResetPosition();
            var chat = GetParentController() as ChatDialogController;
            if (chat != null)
            {
                chat.InitializeUnreadCountByChannelType(ChannelType.feed, feedScrollView.GetModels().Count);
            }
        }

        private IEnumerator ShowGuildDetail(Feed feed)
        {
            yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestOtherGuild(int.Parse(GetQueryValue(feed.url.OriginalString, "guild_id"))));
            yield return CoroutineWrapper.BeginCoroutine(
                Global.SceneManager.ShowDialog(SceneManager.Prefabs.GuildOtherUserTopDialog,
                ControllerRequest.Create("guild", Global.UserService.OtherGuild), true));
        }
        /// <summary>
        /// ギルド参加リクエスト取消
        /// </summary>
        /// <param name="feed"></param>
        /// <returns></returns>
        private IEnumerator CancelRequestInviteGuild(Feed feed)
        {
            yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestJoinRequestCancel(int.Parse(GetQueryValue(feed.url.OriginalString, "guild_id"))));
            RemoveGuildFeed(feed);
        }

        private IEnumerator JoinChat(Feed feed)
        {
            var request_id = GetQueryValue(feed.url.OriginalString, "id");
            // The channel count is recorded before subscribing, so an unchanged count afterwards
            // means the subscription added no channel.
            var channelCount = Global.ChatService.channels.Length;

            yield return CoroutineWrapper.BeginCoroutine(Global.ChatService.RequestSubscribe(request_id));
            yield return CoroutineWrapper.BeginCoroutine(Global.UpdateChannelList(true));

            // If the group dictionary already holds the channel id, the user was already a member:
            // the dialog is shown and the tab still opens. Otherwise the group was deleted, and
            // the method stops after the dialog.
            if (channelCount == Global.ChatService.channels.Length)
            {
                // 削除済みだった場合
                var alreadyJoin = SySingleton<ChatManager>.Instance.ChatInChannelType[ChannelType.group].Any(a => a.Key.id == Global.ChatService.channelId.ToString());
                yield return CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(Localization.Get(alreadyJoin ? "AlreadyJoinMessage" : "DeletedGroupMessage"), "OK", null, true, true));
                if (!alreadyJoin) yield break;
            }

            // 変更通知
            var channelId = Global.ChatService.channelId;
            // Publishes a ChangedMembers command to the joined channel through ChatManager.
            var message = new ChannelMessage() { command = ChannelMessageCommand.ChangedMembers };
            SySingleton<ChatManager>.Instance.Publish(channelId.ToString(), message, false);

            // main ui
            var chat = GetParentController() as ChatDialogController;
            // The channel is looked up again after the refresh to get its type. The tab change
            // then passes channelId, which GetDefaultChannel uses to select it.
            var channel = Array.Find(Global.ChatService.channels, a => a.id == Global.ChatService.channelId.ToString());

            yield return CoroutineWrapper.BeginCoroutine(chat.ChangeTab(channel.type, ControllerRequest.Create("channelId", channelId)));

            // close bottom
            chat.Channel = channel.type;
        }

        /// <summary>
        /// Acts only when the current panel is one of the three quest-style panels; on any other
        /// panel the invite is ignored.
        /// </summary>
        private void JoinQuest(Feed feed)
        {
            var roomId = GetQueryValue(feed.url.OriginalString, "room_id");

            if (Global.SceneManager.CurrentPanelIs<Quest.QuestTopPanelController>())
            {
                var panel = Global.SceneManager.GetCurrentPanel() as Quest.QuestTopPanelController;
                panel.InviteQuestConnectRoom(roomId);
            }
            else if (Global.SceneManager.CurrentPanelIs<Guild.GuildEventTopPanelController>())
            {
                var panel = Global.SceneManager.GetCurrentPanel() as Guild.GuildEventTopPanelController;
                panel.InviteQuestConnectRoom(roomId);
            }
            else if (Global.SceneManager.CurrentPanelIs<Quest.LabyrinthTopPanelController>())
            {
                var panel = Global.SceneManager.GetCurrentPanel() as Quest.LabyrinthTopPanelController;
                panel.InviteQuestConnectRoom(roomId);
            }
        }

        /// <summary>
        /// The feed is marked read before acting. Types not listed in the switch get nothing beyond
        /// that.
        /// </summary>
        public IEnumerator OnClickSubmitButton(Feed feed)
        {
            yield return CoroutineWrapper.BeginCoroutine(ReadFeed(feed));

            switch (feed.type)
            {
                case FeedType.chat_invite:
                    yield return CoroutineWrapper.BeginCoroutine(JoinChat(feed));
                    break;
                case FeedType.friend_request:
                    yield return CoroutineWrapper.BeginCoroutine(AcceptFriendRequest(feed));
                    break;
                case FeedType.quest_invite:
                    JoinQuest(feed);
                    break;
                case FeedType.guild_invite:
                    yield return CoroutineWrapper.BeginCoroutine(AcceptJoinGuild(feed));
                    break;
                case FeedType.guild_requesting:
                    yield return CoroutineWrapper.BeginCoroutine(ShowGuildDetail(feed));
                    break;
            }
        }

        /// <summary>
        /// Only the two guild types act here. Because ReadFeed skips those types, ignoring any
        /// other feed only marks it read.
        /// </summary>
        public IEnumerator OnClickIgnoreButton(Feed feed)
        {
            yield return CoroutineWrapper.BeginCoroutine(ReadFeed(feed));

            switch (feed.type)
            {
                case FeedType.guild_invite:
                    yield return CoroutineWrapper.BeginCoroutine(RejectInvite(feed));
                    break;
                case FeedType.guild_requesting:
                    yield return CoroutineWrapper.BeginCoroutine(CancelRequestInviteGuild(feed));
                    break;
            }
        }
    }
}
