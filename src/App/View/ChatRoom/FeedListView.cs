/*
 * One row of the feed list. UpdateWidget fills the sender's avatar, message, guild invite text,
 * time and button labels from a Feed. It also decides which buttons show and whether submit is
 * enabled. Submit and ignore clicks hand the feed to FeedTabController coroutines. For guild
 * invites the detail button reads guild_id from the feed URL's query, requests that guild and
 * opens the other guild's top dialog.
 */
using System;
using System.Collections;
using App.Controller.Guild;
using App.Model.Information;
using BattleClient.Logic;
using UnityEngine;

namespace App.View.ChatRoom
{
    public class FeedListView : ListViewBase
    {
        private const string SPRITE_SUBMIT = "btn_010";

        [SerializeField]
        private App.View.Common.AvatarIconView avatarIcon;

        [SerializeField]
        private App.View.Common.TextView message;

        [SerializeField]
        private App.View.Common.TextView time;

        [SerializeField]
        private App.View.Common.TextView buttonText;

        [SerializeField]
        private App.View.Common.TextView ignoreText;

        [SerializeField]
        private App.View.Common.TextView guildInviteMessage;

        [SerializeField]
        private UIButtonAnimation submitButton;

        [SerializeField]
        private UIButtonAnimation ignoreButton;

        [SerializeField]
        private UIButtonAnimation detailButton;

        private Feed feed;

        public override void UpdateWidget(App.Model.ModelBase model)
        {
            if (model == null)
            {
                return;
            }
            base.UpdateWidget(model);
            this.feed = model as Feed;

            // お知らせビューでは退出したパーティ、フレンド申請されたフレンドアイコンが表示される
            this.avatarIcon.UpdateWidget(this.feed.sender.avatarInfo);
            this.message.text = this.feed.message;
            this.guildInviteMessage.text = this.feed.guild_message;
            // The guild invite text's parent object is shown only when the feed carries a guild
            // message.
            this.guildInviteMessage.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(this.feed.guild_message));
            this.time.text = this.feed.GetTimeText();
            this.buttonText.text = this.feed.GetButtonText();
            this.ignoreText.text = this.feed.GetIgnoreButtonText();
            this.submitButton.normalSprite = SPRITE_SUBMIT;
            submitButton.GetComponent<App.View.Common.Button.ButtonBase>().buttonEnabled = true;
            // The detail button shows only for guild invite feeds.
            detailButton.gameObject.SetActive(this.feed.type == FeedType.guild_invite);

            // Console invites get a disabled submit button on the quest lobby or quest process
            // panel, and on the guild event top panel while Room.Instance is connected.
            if ((((this.feed.type == FeedType.console_invite))))
            {
                if (Global.SceneManager.CurrentPanelIs<Controller.Quest.QuestLobbyPanelController>() ||
                    Global.SceneManager.GetCurrentPanel() is Controller.Quest.QuestProcessController)
                {
                    // This only disables the button. It is turned back on at the start of each
                    // update, so a reused row starts enabled.
                    submitButton.GetComponent<App.View.Common.Button.ButtonBase>().buttonEnabled = false;
                }
                else if (Global.SceneManager.GetCurrentPanel() is GuildEventTopPanelController && Room.Instance.IsConnected)
                {
                    submitButton.GetComponent<App.View.Common.Button.ButtonBase>().buttonEnabled = false;
                }
            }
        }

        public void OnClickSubmitButton()
        {
            var controller = this.GetController() as App.Controller.Chat.FeedTabController;
            App.Util.CoroutineWrapper.BeginCoroutine(controller.OnClickSubmitButton(this.feed), null);
        }

        public void OnClickIgnoreButton()
        {
            var controller = this.GetController() as App.Controller.Chat.FeedTabController;
            App.Util.CoroutineWrapper.BeginCoroutine(controller.OnClickIgnoreButton(this.feed), null);
        }

        /// <summary>
        /// Returns the unescaped value of the first query parameter starting with searchKey, or an
        /// empty string when the URL has not exactly one '?' or nothing matches;
        /// a?b=1&amp;guild_id=42 with guild_id gives 42.
        /// </summary>
        private string GetQueryValue(string url, string searchKey)
        {
            // ?以降が対象
            var queryList = url.Split('?');
            if (queryList.Length != 2)
            {
                return string.Empty;
            }
            // &で分ける
            var targetValues = queryList[1].Split('&');
            var value = string.Empty;
            foreach (var v in targetValues)
            {
                if (v.StartsWith(searchKey))
                {
                    // Replace strips the key= part and Uri.UnescapeDataString decodes percent
                    // escapes, so a%20b becomes "a b".
                    value = Uri.UnescapeDataString(v.Replace(searchKey + "=", string.Empty));
                    break;
                }
            }
            return value;
        }

        public IEnumerator OnClickDetailButton()
        {
            // OtherGuild is read only after RequestOtherGuild has finished; the dialog also gets
            // requestDisable set to true.
            yield return App.Util.CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestOtherGuild(int.Parse(this.GetQueryValue(feed.url.OriginalString, "guild_id"))), null);
            yield return App.Util.CoroutineWrapper.BeginCoroutine(
                Global.SceneManager.ShowDialog(
                    App.Util.SceneManager.Prefabs.GuildOtherUserTopDialog,
                    App.Controller.ControllerRequest.Create(
                        "guild", Global.UserService.OtherGuild,
                        "requestDisable", true),
                     true), null);

        }
    }
}
