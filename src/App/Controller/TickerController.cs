/*
 * Turns chat manager events into ticker messages. Each handler picks the text, background colour,
 * sound, up to two buttons and a display time, then hands them to the TickerView. Handlers are
 * subscribed in OnEnable and removed in OnDisable, so events reach the ticker only while the
 * component is enabled. Each button option names a method on this class plus a string argument,
 * which lets a press join a quest, subscribe to a channel, accept a friend or open the chat
 * dialog. The feeds list, seeded by SetNoticeInfo, makes sure each room and request pair raises
 * the quest-top arrival count only once.
 */
using App.Controller.Quest;
using App.Model;
using App.Model.Chat;
using App.Service;
using App.Util;
using App.View.Ticker;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PhotonClient;
using App.Model.Information;
using Quest = App.Controller.Quest;
using App.Controller.Guild;

namespace App.Controller
{
	/// <summary>
	/// テロップコントローラ.
	/// </summary>
	public class TickerController : DialogController
	{
		// Constants
		private const string defaultSoundName = "sys_talk_balloon_b";
		/// <summary>
		/// Sound names for the ticker balloons; handlers choose among these and defaultSoundName
		/// depending on the message kind.
		/// </summary>
		private const string inviteSoundName = "sys_talk_balloon_c";
		private const string relatedSoundName = "sys_talk_balloon_d";
		private const string inviteGroupSoundName = "sys_talk_balloon_e";

		// Pulugin members.
		[SerializeField]
		private TickerView tickerView;

		//テロップの背景色定数.
		private Color32 defaultBGColor = new Color32(0, 0, 0, 130);
		/// <summary>
		/// Background colours for party invites, group or guild chat, friend messages and group
		/// invites. Their alpha of 180 makes them more opaque than the 130 default.
		/// </summary>
		private Color32 invitePartyBGColor = new Color32(210, 79, 0, 180);
		private Color32 groupBGColor = new Color32(11, 129, 28, 180);
		private Color32 friendBGColor = new Color32(19, 11, 104, 180);
		private Color32 inviteGroupBGColor = new Color32(215,147,0,180);

		/// <summary>
		/// Known feeds, identified by their room_id and request_id pair. ArrivalCountsUpdate checks
		/// this list before counting a new notice and then appends to it.
		/// </summary>
		private List<Feed> feeds = new List<Feed>();


		/// <summary>
		///  The the list of ticker duration.
		/// </summary>
		private static Dictionary<TickerType, float> tickerDurationDictionary = new Dictionary<TickerType, float>(){
				{TickerType.Chat, 8f},
				{TickerType.InviteGroup, 8f},
				{TickerType.BecomeFriend, 8f},
				{TickerType.InviteParty, 8f},
				{TickerType.Gacha, 2f},
				{TickerType.News, 2f},
				{TickerType.Event, 2f},
				{TickerType.Activity, 2f}
			};

		/// <summary>
		/// OnEnable is called when the object becomes enabled and active.
		/// </summary>
		private void OnEnable()
		{
			// The same delegates are removed in OnDisable, so each enable and disable cycle leaves
			// exactly one subscription per event.
			SySingleton<ChatManager>.Instance.OnInitialized += OnInitialized;
			SySingleton<ChatManager>.Instance.OnPublishedChannel += OnPublishedChannel;
			SySingleton<ChatManager>.Instance.OnDisconnect += OnDisconnected;
			SySingleton<ChatManager>.Instance.OnInviteChannel += OnInviteChannel;
			SySingleton<ChatManager>.Instance.OnInviteQuest += OnInviteQuest;
			SySingleton<ChatManager>.Instance.OnRequestFriend += OnRequestFriend;
			SySingleton<ChatManager>.Instance.OnAcceptFriend += OnAcceptFriend;
			SySingleton<ChatManager>.Instance.OnGetFriendMessage += OnGetFriendMessage;
			SySingleton<ChatManager>.Instance.OnRequestedFeatureFriend += OnRequestedFeatureFriend;
			SySingleton<ChatManager>.Instance.OnAcceptedFeatureFriend += OnAcceptedFeatureFriend;
			SySingleton<ChatManager>.Instance.OnGetFriendActivity += OnGetFriendActivity;
			// When no view is assigned in the inspector, the first TickerView found among the
			// children is used.
			if (tickerView == null) {
				this.tickerView = GetComponentInChildren<TickerView>();
			}
		}

		/// <summary>
		/// This function is called when the behaviour becomes disabled or inactive.
		/// </summary>
		private void OnDisable()
		{
			SySingleton<ChatManager>.Instance.OnInitialized -= OnInitialized;
			SySingleton<ChatManager>.Instance.OnPublishedChannel -= OnPublishedChannel;
			SySingleton<ChatManager>.Instance.OnDisconnect -= OnDisconnected;
			SySingleton<ChatManager>.Instance.OnInviteChannel -= OnInviteChannel;
			SySingleton<ChatManager>.Instance.OnInviteQuest -= OnInviteQuest;
			SySingleton<ChatManager>.Instance.OnRequestFriend -= OnRequestFriend;
			SySingleton<ChatManager>.Instance.OnAcceptFriend -= OnAcceptFriend;
			SySingleton<ChatManager>.Instance.OnGetFriendMessage -= OnGetFriendMessage;
			SySingleton<ChatManager>.Instance.OnRequestedFeatureFriend -= OnRequestedFeatureFriend;
			SySingleton<ChatManager>.Instance.OnAcceptedFeatureFriend -= OnAcceptedFeatureFriend;
			SySingleton<ChatManager>.Instance.OnGetFriendActivity -= OnGetFriendActivity;
		}

		/// <summary>
		/// Props to call it the parents object of a TickerView to be located in activated panel the Ticker.
		/// </summary>
		/// <value>The name of the view anchor.</value>
		public string viewAnchorName {
			set {
				// Reparents the ticker view under the child with the given name and zeroes its
				// local position, so it sits at that anchor's origin.
				this.tickerView.transform.parent = this.transform.FindChild(value);
				this.tickerView.transform.localPosition = Vector3.zero;
			}
		}

		//! Setter for Ticker chat button.
		public bool canShowButton {
			set { tickerView.canShowButton = value; }
		}

		/// <summary>
		/// Raises the channel initialized event.
		/// </summary>
		protected void OnInitialized()
		{
			// A ticker is shown only when the chat manager reports an open channel. It has no
			// buttons and lasts 2 seconds.
			string openChannel = SySingleton<ChatManager>.Instance.GetCurrentOpenChannel();

			if (!string.IsNullOrEmpty(openChannel)) {
				this.tickerView.AddMessage(
					string.Format(Localization.Get("TickerMessageInitialized"), openChannel), // 「チャンネルに入室しました：「{0}」」
					null, // Button Option
					null, // Second Button Option
					2f);
			}
		}


		public void SetNoticeInfo(FeedService feedService)
		{
			// Appends rather than replaces, so notices from earlier calls are kept.
			feeds.AddRange(feedService.Notices);
		}

		/// <summary>
		/// Raises the disconnect event.
		/// </summary>
		protected void OnDisconnected()
		{
		}


		/// <summary>
		/// Initializes the invite text.
		/// </summary>
		/// <returns>The invite text.</returns>
		/// <param name="message">Message.</param>
		private string  InitializeInviteText(ChannelMessage message)
		{
			string limitMessage = string.Empty;
			string totalInviteText = string.Empty;

			// The limit line depends on the message. With stage_id "s1" and no limit it becomes
			// "(s1)". With a limit it is the limit's own format, given the stage id when one
			// exists. With neither a stage nor a limit it stays empty.
			if (false == string.IsNullOrEmpty(message.stage_id)) {
				if (null == message.limit) {
					limitMessage += string.Format("({0})",message.stage_id);
				} else {
					limitMessage += message.limit.LimitMessageFormat(message.stage_id);
				}
			}else if (null != message.limit)
			{
				limitMessage += message.limit.LimitMessageFormat();
			}


			// The newline is added only when there is a limit line. For example, text "Go" with
			// stage "s1" becomes "Go\n(s1)", while a message with no stage and no limit stays as
			// "Go".
			if (false == string.IsNullOrEmpty(limitMessage)) {
				totalInviteText += message.text +"\n" + limitMessage;
			}else {
				totalInviteText = message.text;
			}

			return totalInviteText;
		}

		/// <summary>
		/// Raises the published channel event.
		/// </summary>
		/// <param name="channel">Channel. 投稿されたチャンネル</param>
		/// <param name="message">Message. 投稿されたメッセージ</param>
		protected void OnPublishedChannel(Channel channel, ChannelMessage message)
		{
			// The Confirmation button carries the channel type name, which
			// OnPublishedChannelButton parses back into a ChannelType.
			TickerButtonOption option = new TickerButtonOption(
				"Confirmation", // Label text to display
				"OnPublishedChannelButton", // Method name
				channel.type.ToString()); // Argument

			var senderName = (message.sender == null) ? Localization.Get("News") : message.sender.name;
			var tickerMessageText = string.Format(Localization.Get("TickerMessagePublished"), senderName, message.text); // 「{0}さんからメッセージがありました：「{1}」」

			// Age of the message in seconds. Only messages younger than 30 seconds are shown: a ut
			// of 100 seen at time 135 gives 35, and nothing is displayed.
			int sendTime = ChatManager.CurrentUnixTime() - message.ut;

			// Group and guild channels get the stronger colours and sounds; other channels use the
			// defaults.
			bool isOurGroupOrGuild = ChannelIsGourpOrGuild(channel);

			//30秒以内ならテロップに表示する.
			if (sendTime < 30) {

				//ユーザーを誘う機能.
				if (!string.IsNullOrEmpty(message.room_id)
					&& !Global.SceneManager.CurrentPanelIs<QuestProcessController>()
					&& !Global.SceneManager.CurrentPanelIs<QuestLobbyPanelController>()
					&& message.channel.type != ChannelType.invite)
				{
					// 参加制限に引っかからなかったら
					if (null == message.limit || message.limit.EnableJoin(Global.UserService.OwnUser))
					{
						// This is shown only when there is a room_id, the current panel is neither
						// quest process nor quest lobby, the channel is not invite-type, and
						// either there is no limit or the own user passes EnableJoin. The Attend
						// button passes room_id to OnInviteQuestButton, and the return skips the
						// plain message below.
						tickerView.AddMessage(this.InitializeInviteText(message),
							isOurGroupOrGuild?invitePartyBGColor: defaultBGColor,
							isOurGroupOrGuild?inviteSoundName:defaultSoundName,
							new TickerButtonOption("TickerButtonTextAttend", "OnInviteQuestButton", message.room_id),
							null,
							tickerDurationDictionary[TickerType.InviteParty]);
						return;
					}
				}

				//送信したのがユーザならば無視する.
				if (message.sender != null && message.sender.cid == Global.UserService.OwnUser.cid)
				{
					// This check comes after the invite branch, so the user's own invites still
					// reach the ticker. Only the user's own plain messages are dropped.
					return ;
				}

				//メッセージが他人からのものであればテロップ表示する.
				tickerView.AddMessage(this.InitializeInviteText(message),
					isOurGroupOrGuild ? groupBGColor:defaultBGColor, //! 引数:テロップの背景色.
					isOurGroupOrGuild ? relatedSoundName : defaultSoundName, //! 引数:テロップの音.
					option,
					null,
					tickerDurationDictionary[TickerType.Chat] // 通常メッセージ時は表示期間短め
				);
			}
		}

		/// <summary>
		/// Determines whether <param name="channel"> is group or guild.
		/// </summary>
		/// <returns><c>true</c> if channel is group or guild; else,<c>false</c>.</returns>
		private bool ChannelIsGourpOrGuild (Channel channel)
		{
			return (channel.type == ChannelType.group || channel.type == ChannelType.guild);
		}

		/// <summary>
		/// Follows the same flow as OnPublishedChannel for personal messages. It always uses the
		/// friend or party colours with the related sound, and its Reply button opens the personal
		/// channel.
		/// </summary>
		private void OnGetFriendMessage(ChannelMessage message)
		{
			// Set Dialog Button.
			TickerButtonOption option = new TickerButtonOption(
				"TickerButtonTextReply", // Label txt to display.
				"OnPublishedChannelButton", // Method name.
				ChannelType.personal.ToString()); // Argument.

			var senderName = (message.sender == null) ? Localization.Get("News") : message.sender.name;
			var tickerMessageText = string.Format(Localization.Get("TickerMessagePublished"), senderName, message.text); // 「{0}さんからメッセージがありました：「{1}」」

			int sendTime = ChatManager.CurrentUnixTime() - message.ut;

			//30秒以内ならテロップに表示する.
			if (sendTime < 30) {

				//ユーザーを誘う機能.
				if (!string.IsNullOrEmpty(message.room_id)
					&& !Global.SceneManager.CurrentPanelIs<QuestProcessController>()
					&& !Global.SceneManager.CurrentPanelIs<QuestLobbyPanelController>()) {
					// Unlike the channel handler, this does not exclude invite-type channels.
					if (null == message.limit || message.limit.EnableJoin(Global.UserService.OwnUser)) {
						tickerView.AddMessage(
							this.InitializeInviteText(message),
							invitePartyBGColor,
							relatedSoundName,
							new TickerButtonOption("TickerButtonTextAttend", "OnInviteQuestButton", message.room_id),
							null,
							tickerDurationDictionary[TickerType.InviteParty]);
						return;
					}
				}

				//送信したのがユーザならば無視する.
				if (message.sender != null && message.sender.cid == Global.UserService.OwnUser.cid) {
					return ;
				}

				//メッセージが他人からのものであればテロップ表示する.
				tickerView.AddMessage(this.InitializeInviteText(message),
					friendBGColor, relatedSoundName, option,
					null,
					tickerDurationDictionary[TickerType.Chat] // 通常メッセージ時は表示期間短め
				);
			}
		}

		/// <summary>
		/// Raises the published channel button event : Pushed ticker button.
		/// </summary>
		protected void OnPublishedChannelButton(string typeString)
		{
			// Enum.Parse throws for a name that is not a ChannelType member. The strings come from
			// the button options built in this class.
			object type = System.Enum.Parse(typeof(ChannelType), typeString);

			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(
				SceneManager.Prefabs.ChatDialog,
				ControllerRequest.Create(new object[] {
					"channel", // チャネルボタンタイプ.
					type }),
				true), null);
		}

		/// <summary>
		/// Raises the invite channel event.
		/// </summary>
		protected void OnInviteChannel(ChannelMessage message)
		{
			// Group invitations get two buttons. Attend passes request_id to
			// OnInviteChannelButton, and Absent closes the ticker through OnClickButtonCancel.
			tickerView.AddMessage(this.InitializeInviteText(message),
				// テロップ背景色.
				this.inviteGroupBGColor,
				// テロップの音.
				inviteGroupSoundName,
				// 参加ボタン
				new TickerButtonOption(
					"TickerButtonTextAttend", //「参加する」
					"OnInviteChannelButton",
					message.request_id),
				new TickerButtonOption(
					"TickerButtonTextAbsent", //「参加しない」
					"OnClickButtonCancel"),
				tickerDurationDictionary[TickerType.InviteGroup]);
		}

		/// <summary>
		/// Raises the invite channel button event.
		/// </summary>
		/// <returns>The invite channel button.</returns>
		/// <param name="requestId">Request identifier.</param>
		protected IEnumerator OnInviteChannelButton(string requestId)
		{
			// The order matters. Subscribe with the request id first, then refresh the channel
			// list, so the lookup below can find the newly joined channel and read its type.
			yield return CoroutineWrapper.BeginCoroutine(Global.ChatService.RequestSubscribe(requestId), null);

			yield return CoroutineWrapper.BeginCoroutine(Global.UpdateChannelList(true), null);

			// Channel ids are strings, so the current channelId is converted with ToString before
			// the comparison.
			var channel = System.Array.Find(
				Global.ChatService.channels,
				a => (a.id == Global.ChatService.channelId.ToString())
			);

			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(
				SceneManager.Prefabs.ChatDialog,
				ControllerRequest.Create(new object[] {
					"channel", channel.type,
					"channelId", Global.ChatService.channelId}),
				true), null);
		}

		/// <summary>
		/// Raises the invite quest event.
		/// </summary>
		protected void OnInviteQuest(ChannelMessage message)
		{
			// The Attend button stays null on the quest process or lobby panel, so the invite is
			// shown there without a join option.
			TickerButtonOption buttonOption = null;

			if (!Global.SceneManager.CurrentPanelIs<QuestProcessController>()
				&& !Global.SceneManager.CurrentPanelIs<QuestLobbyPanelController>()) {
				buttonOption = new TickerButtonOption(
					"TickerButtonTextAttend", // Label text to display
					"OnInviteQuestButton", 	 // Method name
					message.room_id);	 // Argument
			}
			//! テロップを表示.
			if (null != message.channel)
			{
				// Invite-type channels use the default look. Other channels, and messages with no
				// channel, use the party invite colour and sound.
				tickerView.AddMessage(this.InitializeInviteText(message),
					message.channel.type == ChannelType.invite ? defaultBGColor : invitePartyBGColor, //! 引数:テロップの背景色.
					message.channel.type == ChannelType.invite ? defaultSoundName : inviteSoundName, //! 引数:テロップの音.
					buttonOption,
					null,
					tickerDurationDictionary[TickerType.InviteParty]);
			}else
			{
				tickerView.AddMessage(this.InitializeInviteText(message),
					invitePartyBGColor, //! 引数:テロップの背景色.
					inviteSoundName, //! 引数:テロップの音.
					buttonOption,
					null,
					tickerDurationDictionary[TickerType.InviteParty]);
			}

			// The feed cache is cleared before the arrival count is updated for this invite.
			FeedService.ClearApiCache<FeedService>();

			this.ArrivalCountsUpdate(message);
		}

		protected void OnRequestedFeatureFriend(ChannelMessage message)
		{
			// Accept passes the sender cid to OnRequestEventFriendButton, and Ignore closes the
			// ticker.
			TickerButtonOption option = new TickerButtonOption(
				"TickerButtonTextAccept", // 「承認する」
				"OnRequestEventFriendButton",
				message.sender.cid.ToString());

			TickerButtonOption denyOption = new TickerButtonOption(
				"TickerButtonTextIgnore", // 「無視する」
				"OnClickButtonCancel");

			tickerView.AddMessage(
				string.Format(
					Localization.Get("TickerMessageRequestedFeatureFriend"), // 「{0}さんから「学習パートナーになってください」と申請が届きました。」
					message.sender.name),
				inviteGroupBGColor,
				inviteGroupSoundName,
				option,
				denyOption,
				tickerDurationDictionary[TickerType.BecomeFriend]);
		}

		protected void OnAcceptedFeatureFriend(ChannelMessage message)
		{
			// This overload shows a ticker with no buttons for the 2-second Activity duration.
			tickerView.AddMessage(
				string.Format(
					Localization.Get("TickerMessageAcceptFeatureFriend"), // 「{0}さんが「学習パートナーになってください」を承認しました。」
					message.sender.name),
				null,
				null,
				tickerDurationDictionary[TickerType.Activity]);
		}

		protected void OnGetFriendActivity(ChannelMessage message)
		{
			tickerView.AddMessage(
				message.text,
				null,
				null,
				tickerDurationDictionary[TickerType.Activity]);
		}

		/// <summary>
		/// Raises the invite quest button event.
		/// </summary>
		/// <param name="args">Arguments.</param>
		protected void OnInviteQuestButton(string args)
		{
			// The invite button acts only on the quest top panel, which connects to the room id
			// carried by the button. A press on any other panel does nothing.
			if (Global.SceneManager.CurrentPanelIs<QuestTopPanelController>()) {
				var top = (Global.SceneManager.GetCurrentPanel() as QuestTopPanelController);
				top.InviteQuestConnectRoom(args);
			}
		}

		/// <summary>
		/// On Request Friend
		/// </summary>
		/// <param name="message">Message.</param>
		protected void OnRequestFriend(ChannelMessage message)
		{
			// The sender cid is passed as a string and parsed back into an int by
			// OnRequestFriendButton.
			TickerButtonOption option = new TickerButtonOption(
				"TickerButtonTextAccept", // 「承認する」
				"OnRequestFriendButton", // Method name
				message.sender.cid.ToString());

			TickerButtonOption denyOption = new TickerButtonOption(
				"TickerButtonTextIgnore", // 「無視する」
				"OnClickButtonCancel");

			tickerView.AddMessage(
				message.text,
				inviteGroupBGColor,
				inviteGroupSoundName,
				option,
				denyOption,
				tickerDurationDictionary[TickerType.BecomeFriend]);

			// Both caches are cleared and news is incremented before ArrivalCountsUpdate runs, so
			// later fetches and the published friendNews include this request.
			FriendService.ClearApiCache<FriendService>();
			FeedService.ClearApiCache<FeedService>();

			// 友達申請受信数を1増やす.
			Global.FriendService.news ++;
			this.ArrivalCountsUpdate(message);
		}

		/// <summary>
		/// Raises the request friend button event.
		/// </summary>
		protected IEnumerator OnRequestFriendButton(string cid)
		{
			FriendService service = Global.FriendService;
			int id = 0;
			// A cid that does not parse as an int is logged, and no request is sent.
			if (int.TryParse(cid, out id)) {
				yield return CoroutineWrapper.BeginCoroutine(service.RequestFriendAccept(new int [] { id }), null);
				// The error is read only after the accept request finishes. Any non-empty error
				// shows an OK dialog and stops there, so the friend dialog is not opened.
				var errorMessage = FriendManager.GetFriendRequestError();
				
				if (!string.IsNullOrEmpty(errorMessage)) {
					CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(errorMessage, "OK"), null);
					yield break;
				}

				CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.FriendDialog), null);
			}
			else {
				BattleServer.Shared.UnityWrap.DebugWrap.LogError("Invalid cid Detected=" + cid);
			}
		}

		/// <summary>
		/// Raises the request friend button event.
		/// </summary>
		protected IEnumerator OnRequestEventFriendButton(string cid)
		{
			yield return 0;
		}


		/// <summary>
		/// Raises the accept friend event.
		/// </summary>
		/// <param name="message">Message.</param>
		protected void OnAcceptFriend(ChannelMessage message)
		{
			// Clears the friend cache, shows a 2-second acceptance ticker, then publishes the
			// raised friend news on the current panel.
			FriendService.ClearApiCache<FriendService>();

			tickerView.AddMessage(string.Format(Localization.Get("TickerMessageAcceptFriend"), message.sender.name),
				null,
				null,
				tickerDurationDictionary[TickerType.Activity]);

			// 友達一覧更新.
			var panel = Global.SceneManager.GetCurrentPanel ();
			// news is incremented before it is published as friendNews.
			Global.FriendService.news ++;
			panel.Dispatcher.Set("friendNews", Global.FriendService.news);
			panel.Dispatcher.Notify ();
		}

		/// <summary>
		/// クエストから呼ばれた時のみ、お届け物表示を更新.
		/// </summary>
		/// <param name="message">Message.</param>
		private void ArrivalCountsUpdate(ChannelMessage message) {
			// Only the quest top panel is updated. A null panel, any other panel, or a user
			// without arrival_counts returns early. notices rises by one only for a request_id and
			// room_id pair that is not already in feeds, and that pair is then recorded. For
			// example, two invites with the same pair raise the count once, yet user and
			// friendNews are republished both times.
			var panel = Global.SceneManager.GetCurrentPanel ();
			if(panel == null) {
				return;
			}
			// 友達申請のやつはクエストトップから操作をされないので更新しない
			if (!(panel is QuestTopPanelController)) {
				return;
			}

			// ArrivalCounts は ユーザ情報に含まれているので、 panel.Dispatcher を利用する。
			App.Model.User user = Global.UserService.OwnUser;
			int friendNews = Global.FriendService.news;
			if (user == null || user.arrival_counts == null) {
				return;
			}
			if (!this.feeds.Exists(a => (a.request_id == message.request_id && a.room_id == message.room_id)))
			{
				user.arrival_counts.notices++;
				this.feeds.Add(new Feed(){ room_id = message.room_id, request_id = message.request_id});
			}

			panel.Dispatcher.Set("user", user);
			panel.Dispatcher.Set("friendNews", friendNews);
			panel.Dispatcher.Notify ();

		}

		/// <summary>
		/// On Click Button Chat
		/// </summary>
		private void OnClickButtonChat() {
			// Nothing happens while a dialog is loading or while the battle tutorial is enabled.
			if (Global.SceneManager.dialogLoading) {
				//! バグ回避
				return;
			}

			if (TutorialManager.Instance.BattleTutorialEnabled) {
				return;
			}

			bool refreshOwnData = true;
			// During a quest, the side menu is closed and refreshOwnData becomes false, which is
			// passed through to ShowDialog.
			if (Global.SceneManager.GetCurrentPanel () is QuestProcessController) {
				var controller = Global.SceneManager.GetCurrentPanel () as QuestProcessController;
				controller.CloseSideMenu ();
				refreshOwnData = false;
			}

			// From the guild top dialog, chat opens on the guild channel with isguild set.
			// Otherwise it opens with no request.
			if (Global.SceneManager.CurrentDialogIs<GuildTopDialogController> ()) {
				CoroutineWrapper.BeginCoroutine (Global.SceneManager.ShowDialog (
					SceneManager.Prefabs.ChatDialog,
					ControllerRequest.Create (new object[] {
					"channel",
					ChannelType.guild,
					"isguild",
					true
				}), refreshOwnData), null);
			} else {
				CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(
					SceneManager.Prefabs.ChatDialog,
					null,
					refreshOwnData), null);
			}
		}

		/// <summary>
		/// On Click Button Cancel
		/// </summary>
		private void OnClickButtonCancel()
		{
			// Used as the target method of the Ignore and Absent buttons.
			tickerView.Close();
		}
	}
}
