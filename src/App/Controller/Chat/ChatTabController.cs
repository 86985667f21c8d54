/*
 * Base controller for one chat tab. On load it picks a channel of its ChannelType, fetches that
 * channel's history through ChatManager, marks the stored messages read, fills the scroll view and
 * animates to the latest message. UpdateMessage is then called for each incoming message. It
 * appends the message and decides whether to scroll, based on whether the view is already at the
 * bottom, whether the sender is the own user, and how long the tab has been open. The scroll tween
 * from ShowLastPosition is kept in currentTween so a later message can kill it before changing the
 * scroll state.
 */
using App.Model.Chat;
using App.NGUI;
using App.Util;
using App.View.Common;
using Holoville.HOTween;
using PhotonClient;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace App.Controller.Chat
{
    /// <summary>
    /// チャットタブの基底クラスです。
    /// </summary>
    public class ChatTabController : TabController
    {
        /// <summary>
        /// Offset taken off the vertical scroll bar value, on its 0-to-1 scale, after a message is
        /// appended in UpdateMessage.
        /// </summary>
        protected const float perMessageScrollValue = 0.092f;

        [SerializeField]
        protected ChannelType type;
        [SerializeField]
        protected ScrollView scrollView;
        [SerializeField]
        protected NGUIUIScrollView nguiScrollView;

        public Model.Chat.Channel currentChannel { get; protected set; }
        public ChannelType ChannelType { get { return type; } }

        /// <summary>
        /// Real time at which OnLoad ran. UpdateMessage treats messages arriving within 5 seconds
        /// of this differently from later ones.
        /// </summary>
        private float openTime;
        /// <summary>
        /// Tween started by ShowLastPosition. Its completion handler sets it back to null, and
        /// UpdateMessage kills it if it is still set.
        /// </summary>
        private Tweener currentTween;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            // change chat view
            openTime = Time.realtimeSinceStartup;
            scrollView.MarkAsDirty();
            ChatDictionary chat = GetChatDictionary(type);
            // GetChatDictionary never returns null (a channel type with no dictionary throws there),
            // so no tab stops here.
            if (chat == null) yield break;
            // Stays null only when this type has no channels and no channel was selected before.
            // History, read marking and Init are then skipped.
            currentChannel = GetDefaultChannel(type, request);

            if (currentChannel != null)
            {
                // get chat history
                yield return CoroutineWrapper.BeginCoroutine(SySingleton<ChatManager>.Instance.GetChatHistory(currentChannel));
            }

            // set read
            if (currentChannel != null
                && SySingleton<ChatManager>.Instance.ChatInChannelType.ContainsKey(type)
                && SySingleton<ChatManager>.Instance.ChatInChannelType[type].ContainsKey(currentChannel))
            {
                // Setting read here matters later, because UpdateMessage always scrolls for a
                // message whose read flag is set.
                foreach (var message in SySingleton<ChatManager>.Instance.ChatInChannelType[type][currentChannel])
                {
                    message.read = true;
                }
            }

            if (currentChannel != null)
            {
                // view new chat
                yield return CoroutineWrapper.BeginCoroutine(Init());
            }

            // Runs after Init so that bound views pick up the "channel" value Init put on the
            // dispatcher.
            yield return CoroutineWrapper.BeginCoroutine(dispatcher.NotifyAsync());

            ShowLastPosition();
            (GetParentController() as ChatDialogController).ChangeInvitePartyButtonStatus(true, true);
        }

        protected ChatDictionary GetChatDictionary(ChannelType type)
        {
            // The indexer throws if the type has no entry, so every caller relies on
            // the type already being registered.
            return SySingleton<ChatManager>.Instance.ChatInChannelType[type];
        }

        /// <summary>
        /// Precedence: a requested channelId found among this type's channels wins. Otherwise the
        /// current channel is kept while the dictionary still holds it, else the first key. For
        /// example, with keys "3" and "7" and current "7": a request for 3 gives "3"; no request
        /// gives "7"; if "7" was removed, it gives "3". A channelId of 0 means no request.
        /// </summary>
        protected virtual Channel GetDefaultChannel(ChannelType type, ControllerRequest request)
        {
            var channels = GetChatDictionary(type).Keys.ToArray();
            var channelId = 0;

            if (request != null)
            {
                channelId = request.Get<int>("channelId");
            }

            var defaultChannel = currentChannel;
            if (channels.Length > 0)
            {
                if (currentChannel == null || !GetChatDictionary(type).ContainsKey(currentChannel))
                    defaultChannel = channels[0];
            }

            if (channelId != 0)
            {
                // Channel ids are strings, so the requested int is compared through ToString.
                var foundChannel = channels.FirstOrDefault(a => a.id == channelId.ToString());
                if (foundChannel != null)
                    defaultChannel = foundChannel;
            }

            return defaultChannel;
        }

        protected virtual IEnumerator Init()
        {
            // Matches by id rather than by reference. If no key matches, FirstOrDefault returns a
            // default pair with a null Value, so "channel" is set to null and the view is given a
            // null list.
            var pair = GetChatDictionary(type).FirstOrDefault(a => a.Key.id == currentChannel.id);
            var messageList = pair.Value;
            var channel = messageList == null ? null : currentChannel;
            dispatcher.Set("channel", channel);
            scrollView.UpdateView(messageList, true);
            yield break;
        }

        public virtual void UpdateMessage(Channel channel, ChannelMessage message)
        {
            // Messages for any channel other than the one shown are ignored.
            if (channel == null || currentChannel.id != channel.id)
                return;

            var models = scrollView.GetModels();
            var isUpdate = true;
            // A running scroll tween is killed and its completion work (jump to the last page, or
            // reset to the top) is done at once, so the insert below starts from a settled
            // position.
            if (currentTween != null)
            {
                currentTween.Kill();
                if (scrollView.GetViews().Length > 4)
                {
                    CoroutineWrapper.BeginCoroutine(scrollView.ShowLastPage());
                }
                else
                {
                    nguiScrollView.ForceUpdateVerticalScrollBar(0f);
                    nguiScrollView.ResetPosition();
                }
            }

            // A message with a sender scrolls when the view is already at the bottom or the
            // sender's cid is the own user's. A message without a sender scrolls only when the
            // view is at the bottom.
            if (message.sender != null)
            {
                isUpdate = nguiScrollView.IsShowLastPosition() || Global.UserService.OwnUser.cid == message.sender.cid;
            }
            else
            {
                isUpdate = nguiScrollView.IsShowLastPosition();
            }

            if (message.read) isUpdate = true;
            if (isUpdate)
            {
                var beforeSize = nguiScrollView.verticalScrollBar.value;
                // After 5 seconds, an unread message arriving while the view is full and at the
                // bottom is inserted without a redraw and the views are rotated. Otherwise the
                // view is redrawn from all models. In the first 5 seconds the insert takes its
                // third flag as true instead.
                if (Time.realtimeSinceStartup - openTime > 5f)
                {
                    if (scrollView.GetViews().Length >= scrollView.GetMaxNum() && nguiScrollView.IsShowLastPosition() && !message.read)
                    {
                        scrollView.Insert(message, models.Count, false, false);
                        scrollView.Rotate(true);
                    }
                    else
                    {
                        scrollView.Insert(message, models.Count);
                        scrollView.UpdateView(scrollView.GetModels(), true);
                    }
                }
                else
                {
                    scrollView.Insert(message, models.Count, true);
                }

                // Pulls the bar back by perMessageScrollValue (for example 1.0 becomes 0.908) so
                // the tween in ShowLastPosition starts just short of its target.
                nguiScrollView.ForceUpdateVerticalScrollBar(beforeSize - perMessageScrollValue);
                ShowLastPosition();
            }
            else
            {
                // Messages that do not scroll are still stored. The view is redrawn only within 5
                // seconds of opening or while fewer than 10 models exist: 9 models always redraw,
                // while 12 models after 6 seconds do not.
                scrollView.Insert(message, models.Count, false, false);
                if (Time.realtimeSinceStartup - openTime <= 5f || scrollView.GetModels().Count < 10)
                    scrollView.UpdateView(scrollView.GetModels(), false);
            }
        }

        protected void ShowLastPosition()
        {
            if (nguiScrollView != null && nguiScrollView.verticalScrollBar != null)
            {
                // The target is 1 when more than 4 views exist, otherwise 0. The completion
                // handler uses the same split to choose between ShowLastPage and a reset.
                float value = scrollView.GetViews().Length > 4 ? 1f : 0f;
                currentTween = HOTween.To(nguiScrollView.verticalScrollBar, 0.3f, new TweenParms().Prop("value", value).Ease(EaseType.EaseOutCirc)
                     .OnComplete(() =>
                     {
                         currentTween = null;
                         // The Unity null check skips the follow-up if the scroll view was
                         // destroyed before the tween finished.
                         if (nguiScrollView != null)
                         {
                             if (scrollView.GetViews().Length > 4)
                             {
                                 CoroutineWrapper.BeginCoroutine(scrollView.ShowLastPage());
                             }
                             else
                             {
                                 nguiScrollView.ForceUpdateVerticalScrollBar(0f);
                                 nguiScrollView.ResetPosition();
                             }
                         }
                     }));
            }
        }

        public void ResetMessage()
        {
            scrollView.ClearModels();
            scrollView.UpdateView();
        }
        /// <summary>
        /// Base tabs always report a channel. The method is virtual so subclasses can answer
        /// otherwise.
        /// </summary>
        public virtual bool HasAnyChannel()
        {
            return true;
        }
    }
}
