/*
 * ChatManager keeps chat messages in memory per channel type, connects to the chat service,
 * subscribes to channels, sends outgoing messages and routes incoming ones to events.
 * UpdateChannelList must run first: it builds allChannels (server channels plus a derived invite
 * channel and guild channel), rebuilds ChatInChannelType while keeping each surviving channel's
 * message list, then subscribes or starts the connection. Once connected, OnConnected subscribes,
 * and the service calls OnGetMessages and OnPrivateMessage, which deserialize each payload and
 * pick a handler by command from tables built in Awake. Publish and PublishPersonalMessage send a
 * message as a Hashtable and, when the service rejects words, resend with those words masked by
 * asterisks. The static Enable flag gates most entry points.
 */
namespace PhotonClient
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using Sollevik.ChatSdk;
	using JsonFx;
	using BattleServer.Shared.Util;
	using static App.Global;
	using App.Controller.Chat;
	using App.Service;
	using App.Model.Chat;
	using App.Util;
	using App.Model.Friend;

	public class ChatManager : SySingleton<ChatManager>
	{
		/// <summary>
		/// Used for two things: the cap on masked resends after an NG-word rejection, and the size
		/// of the minute buckets for timestamps (minute 47 becomes 47 / 10 * 10 = 40).
		/// </summary>
		private const int NgFilterLoopMax = 10;
		/// <summary>
		/// Dividing a Unix time by this gives a whole-day index, so two times fall on the same day
		/// when their quotients match.
		/// </summary>
		private const int dayTotalSeconds = 86400;
		private static DateTime UnixTimeEpoch = new DateTime(1970, 1, 1);
		/// <summary>
		/// History count passed to the service on subscribe, looked up by channel type, so every
		/// type that can appear in allChannels needs an entry here. All are 0, so older messages
		/// come from GetChatHistory and GetGuildChatHistory instead.
		/// </summary>
		private Dictionary<ChannelType, int> historyQuantity =
			new Dictionary<ChannelType, int>() 
			{
				{ ChannelType.open, 0}, 
				{ ChannelType.invite, 0}, 
				{ ChannelType.group, 0}, 
				{ ChannelType.personal, 0}, 
				{ ChannelType.feed, 0}, 
				{ ChannelType.instant, 0},
				{ ChannelType.guild, 0}
			};

		/// <summary>
		/// Created in UpdateChannelList on first use and reused after that, so methods that call
		/// the service need UpdateChannelList to have run.
		/// </summary>
		private IChatService service;
		/// <summary>
		/// Replaced wholesale by UpdateChannelList; its Channel objects are the same instances used
		/// as keys in ChatInChannelType, which lets PublishedChannel index with a channel found
		/// here.
		/// </summary>
		private Channel[] allChannels;
		/// <summary>
		/// Keyed by numeric user id; OnStatusUpdate updates only keys already present.
		/// </summary>
		private Dictionary<int, int> friendIdToOnlineStatus;
		/// <summary>
		/// Set when Subscribe runs; OnGetMessages marks messages more than 3 seconds older than
		/// this as read.
		/// </summary>
		private int subscribeTime;
		/// <summary>
		/// Set by the first OnSubscribed callback and cleared before resubscribing on an already
		/// connected service; Subscribe asks for history only while it is false.
		/// </summary>
		private bool loadedHistory;

		/// <summary>
		/// Command-to-handler tables for channel messages and private messages, filled in Awake;
		/// commands missing from a table are ignored.
		/// </summary>
		private Dictionary<ChannelMessageCommand, Action<ChannelMessage>> messageEventDictionary;
		private Dictionary<ChannelMessageCommand, Action<ChannelMessage>> privateMessageEventDictionary;

		/// <summary>
		/// Publish and PublishPersonalMessage both overwrite this field. Their retries keep their
		/// own reference.
		/// </summary>
		private System.Collections.Hashtable hash;

		/// <summary>
		/// Each event is raised by its handler only when it has subscribers; a handler with no
		/// subscribers does nothing.
		/// </summary>
		public event Action OnDisconnect;
		public event Action OnInitialized;
		public event Action<Channel, ChannelMessage> OnPublishedChannel;
		public event Action<Channel> OnRenamedChannel;
		public event Action<Channel> OnCreatedChannel;
		public event Action<Channel> OnDeletedChannel;
		public event Action OnChangeMembers;
		public event Action<ChannelMessage> OnGuildEventUpdate;
		public event Action OnRejectedChannel;
		public event Action OnRemovedChannel;
		public event Action<ChannelMessage> OnRequestFriend;
		public event Action<ChannelMessage> OnAcceptFriend;
		public event Action<ChannelMessage> OnInviteChannel;
		public event Action<ChannelMessage> OnInviteQuest;
		public event Action<ChannelMessage> OnRequestedFeatureFriend;
		public event Action<ChannelMessage> OnAcceptedFeatureFriend;
		public event Action<ChannelMessage> OnGetFriendActivity;
		public event Action<ChannelMessage> OnGetFriendMessage;

		public static int CurrentUnixTime()
		{
			// Uses the server clock, not the device clock. Convert.ToInt32 rounds the fractional
			// seconds to the nearest whole second and throws OverflowException once the count
			// exceeds int.MaxValue.
			return Convert.ToInt32((HttpClient.ServerTimeNow - UnixTimeEpoch).TotalSeconds);
		}
		public bool LoadedHistory { get { return loadedHistory; } }
		/// <summary>
		/// For each channel type, maps each Channel to its message list. Null until
		/// UpdateChannelList runs, and the feed type is never added.
		/// </summary>
		public Dictionary<ChannelType, ChatDictionary> ChatInChannelType { get; protected set; }
		/// <summary>
		/// Keyed by the sender's cid; filled by AddPersonalMessageToDictionary.
		/// </summary>
		public Dictionary<int, List<ChannelMessage>> PersonalChannelDictionary { get; protected set; }
        private static bool enable = true;
		private static bool Enable { get { return ChatManager.enable; } }

		void Awake()
		{
			// When Enable is false the dispatch tables stay null, so nothing can route incoming
			// messages.
			if (!Enable) return;
			PersonalChannelDictionary = new Dictionary<int, List<ChannelMessage>>();
			// P and Publish both go to PublishedChannel.
			messageEventDictionary = new Dictionary<ChannelMessageCommand, Action<ChannelMessage>>()
			{
				{ChannelMessageCommand.Create,CreatedChannel},
				{ChannelMessageCommand.Delete,DeletedChannel},
				{ChannelMessageCommand.Rename,RenamedChannel},
				{ChannelMessageCommand.P,PublishedChannel},
				{ChannelMessageCommand.Publish,PublishedChannel},
				{ChannelMessageCommand.ChangedMembers,ChangeMembers},
				{ChannelMessageCommand.GuildEventUpdate,GuildEventUpdate}
			};
			privateMessageEventDictionary = new Dictionary<ChannelMessageCommand, Action<ChannelMessage>>()
			{
				{ChannelMessageCommand.ChannelInvite,InviteChannel},
				{ChannelMessageCommand.FriendRequest,RequestFriend},
				{ChannelMessageCommand.FriendAccept,AcceptFriend},
				{ChannelMessageCommand.QuestInvite,InviteQuest},
				{ChannelMessageCommand.ChannelReject,RejectedChannel},
				{ChannelMessageCommand.ChannelRemove,RemovedChannel},
				{ChannelMessageCommand.FeatureFriendRequest,RequestedFeatureFriend},
				{ChannelMessageCommand.FeatureFriendAccept,AcceptedFeatureFriend},
				{ChannelMessageCommand.FriendActivity,RecieveFriendActivity},
				{ChannelMessageCommand.FriendMessage,RecieveFriendMesage}
			};
		}

		/// <summary>
		/// Builds a fresh dictionary holding only the channels of the given type, with the new
		/// Channel objects as keys. Each one reuses the message list of an old key with the same
		/// id, so history survives. For example, if the old dictionary holds an "open_3" key with
		/// 20 messages and channels holds a new "open_3" object, the new object becomes the key
		/// with the same 20-message list. Old channels absent from channels are dropped.
		/// </summary>
		static ChatDictionary UpdateChatDictionary(ChatDictionary dict, ChannelType type, Channel[] channels)
		{
			if (!Enable) return new ChatDictionary();
			ChatDictionary newDict = new ChatDictionary();
			Channel[] fillttedChannels = Array.FindAll(channels, a => a.type == type);
			dict = dict ?? new ChatDictionary();

			foreach (Channel channel in fillttedChannels) {
				Channel equalChannel = dict.Keys.FirstOrDefault(a => a.id == channel.id);
				if (equalChannel != null)
				{
					List<ChannelMessage> value = dict[equalChannel];
					newDict.Add(channel, value);
				}
				else
				{
					newDict.Add(channel, new List<ChannelMessage>());
				}
			}

			return newDict;
		}

		/// <summary>
		/// Guild id 42 gives id "guild_42". Requires OwnGuild to be set.
		/// </summary>
		Channel CreateGuildChannle()
		{
			var channel = new Channel();
			channel.id = "guild_" + App.Global.UserService.OwnGuild.id.ToString();
			channel.name = App.Global.UserService.OwnGuild.name;
			channel.type = ChannelType.guild;
			channel.cids = null;
			channel.profile = null;
			return channel;
		}

		Channel CreateInviteChannel(string openChatId)
		{
			// Replaces every occurrence of "open", so "open_7" becomes "invite_7"; the id doubles
			// as the name.
			var id = openChatId.Replace("open", "invite");

			var channel = new Channel();
			channel.id = id;
			channel.name = id;
			channel.type = ChannelType.invite;
			channel.cids = null;
			channel.profile = null;
			return channel;
		}

		/// <summary>
		/// Unsubscribes the previous channel ids before allChannels is overwritten; after that, the
		/// old ids can no longer be found. The rebuilt ChatInChannelType covers every type except
		/// feed, so HasChannel returns false for feed channels.
		/// </summary>
		public void UpdateChannelList(int cid, Channel[] channels, Profile[] friends)
		{
			if (!Enable) return;

			// チャット切り替え時に現在のチャンネルをアンサブライブする
			if (allChannels != null && allChannels.Length > 0) {
				Unsubscribe(allChannels.Select(channel => channel.id).ToArray());
			}

			allChannels = channels;

			Channel inviteChannel = null;

			// When several open channels are present, only the last one gets an invite channel.
			foreach (var channel in allChannels) {
				// 招待タブ用チャンネル作成
				if (channel.type == ChannelType.open) {
					inviteChannel = CreateInviteChannel(channel.id);
				}
			}

			if (inviteChannel != null) {
				allChannels = channels.Concat(new[] { inviteChannel }).ToArray();
			}
			Channel guildChannel = null;


			// A guild id of 0 means the user has no guild, so no guild channel is added and no
			// guild history is fetched.
			if (App.Global.UserService.OwnGuild.id != 0) {
				guildChannel = CreateGuildChannle();
				allChannels = allChannels.Concat(new[] { guildChannel }).ToArray();
			}

			// チャット辞書の作成
			ChatInChannelType = new Dictionary<ChannelType, ChatDictionary>() 
			{
				{ ChannelType.open, UpdateChatDictionary(ChatInChannelType == null ? null : ChatInChannelType[ChannelType.open], ChannelType.open, allChannels)},
				{ ChannelType.group, UpdateChatDictionary(ChatInChannelType == null ? null : ChatInChannelType[ChannelType.group], ChannelType.group, allChannels)},
				{ ChannelType.personal, UpdateChatDictionary(ChatInChannelType == null ? null : ChatInChannelType[ChannelType.personal], ChannelType.personal, allChannels)},
				{ ChannelType.instant, UpdateChatDictionary(ChatInChannelType == null ? null : ChatInChannelType[ChannelType.instant], ChannelType.instant, allChannels)},
				{ ChannelType.invite, UpdateChatDictionary(ChatInChannelType == null ? null : ChatInChannelType[ChannelType.invite], ChannelType.invite, allChannels)},
				{ ChannelType.guild, UpdateChatDictionary(ChatInChannelType == null ? null : ChatInChannelType[ChannelType.guild], ChannelType.guild, allChannels)},
			};


			if (App.Global.UserService.OwnGuild.id != 0) {
				// Started after ChatInChannelType is rebuilt, because the coroutine writes into
				// its guild entry once the request returns.
				CoroutineWrapper.BeginCoroutine(GetGuildChatHistory(guildChannel));
			}

			service = service ?? ChatFactory.GetService();
			service.Region = ChatRegion.ASIA;

			// If already connected, clears loadedHistory and subscribes to the new list right
			// away. Otherwise it connects and OnConnected subscribes later. While a connection is
			// in progress it does nothing, because OnConnected reads allChannels when it fires.
			if (service.isConnected) {
				loadedHistory = false;
				Subscribe();
			}
			else if (!service.isConnecting) {
				service.connect(OnConnected, OnDisconnected, OnPrivateMessage, OnUpdateOnlineStatus, OnError);
			}
		}

		public bool HasChannel(Channel channel)
		{
			if (channel == null) return false;
			// Throws if ChatInChannelType has not been built yet.
			return ChatInChannelType.ContainsKey(channel.type) && ChatInChannelType[channel.type].ContainsKey(channel);
		}

		public IEnumerator GetChatHistory(Channel channel)
		{
			// Only open, invite and group channels have server history here; guild history goes
			// through GetGuildChatHistory.
			if (!HasChannel(channel) || (channel.type != ChannelType.open && channel.type != ChannelType.invite && channel.type != ChannelType.group))
				yield break;
			yield return CoroutineWrapper.BeginCoroutine(App.Global.ChatService.RequestChatHistory(channel.id));
			// The list is cleared only after the request finishes, then refilled from the response
			// with every message marked read; a null response leaves it empty.
			ChatInChannelType[channel.type][channel].Clear();
			if (App.Global.ChatService.responseChannelMessage != null) {
				foreach (string str in App.Global.ChatService.responseChannelMessage) {
					var message = JsonReader.Deserialize<ChannelMessage>(str);
					message.read = true;
					ChatInChannelType[channel.type][channel].Add(message);
				}
			}
		}

		public void InsertDateTimestamp(Channel channel, int index,int day)
		{
			// The text comes from the localized "DaysAgo" format with the day count filled in.
			ChatInChannelType[channel.type][channel].Insert(index, new ChannelMessage{channel = channel, isTimeStamp = true, read = true, text = string.Format(Localization.Get("DaysAgo"), day) });
		}

		public void InsertMinutesTimestamp(Channel channel, int index, DateTime dateTime) 
		{
			// The hour is not padded and the minute is floored to its 10-minute bucket: 9:47
			// becomes "9:40".
			ChatInChannelType[channel.type][channel].Insert(index, new ChannelMessage{ channel = channel, isTimeStamp = true, read = true, text = dateTime.Hour + ":" + (dateTime.Minute / NgFilterLoopMax * NgFilterLoopMax).ToString("00") });
		}

		/// <summary>
		/// Returns a timestamp message for the caller to add but does not insert it. Returns null
		/// for an unknown channel, an empty list, or a list that already ends in a timestamp.
		/// </summary>
		public ChannelMessage TryAddTimestamp(Channel channel)
		{
			var currentTime = CurrentUnixTime();
			if (!HasChannel(channel)) return null;
			var latestMessage = ChatInChannelType[channel.type][channel].LastOrDefault ();
			if (latestMessage == null || latestMessage.isTimeStamp) return null;
			var diff = currentTime - latestMessage.ut;
			// Subtracting the message's age from the server's current time gives the time the
			// latest message was sent.
			var date = HttpClient.ServerTimeNow.AddSeconds(-diff);
			var currentDate = HttpClient.ServerTimeNow;
			// Compares day of month, hour and 10-minute bucket. For example, a last message at
			// 13:38 and now 13:41 fall in buckets 3 and 4, so the result is a "13:40" marker.
			if(date.Day!=currentDate.Day || date.Hour != currentDate.Hour || date.Minute/NgFilterLoopMax != currentDate.Minute / NgFilterLoopMax)
			{
				return new ChannelMessage{ channel = channel, isTimeStamp = true, read = true, text = currentDate.Hour + ":" + (currentDate.Minute / NgFilterLoopMax * NgFilterLoopMax).ToString("00") };
			}
			return null;
		}

		/// <summary>
		/// Walks the list and inserts timestamp markers between messages. Count is read again on
		/// each pass because inserts grow the list, and a marker inserted at i + 1 is skipped on
		/// the next pass by the isTimeStamp check. A list with a single message gets no marker
		/// because the loop never runs.
		/// </summary>
		void InitializeTimeStamps(Channel channel)
		{
			var currentTime = CurrentUnixTime();
			// Day indexes count whole days since the epoch, so today's index minus a message's
			// index gives the "days ago" number.
			var currentDay = currentTime / dayTotalSeconds;
			for (int i = 0; i < ChatInChannelType[channel.type][channel].Count - 1; i++) {
				if (ChatInChannelType[channel.type][channel][i].isTimeStamp)continue;
				var diff	= currentTime - ChatInChannelType[channel.type][channel][i].ut;			
				var diff2   = currentTime - ChatInChannelType[channel.type][channel][i+1].ut;
				var day		= ChatInChannelType[channel.type][channel][i].ut / dayTotalSeconds;
				var day2	= ChatInChannelType[channel.type][channel][i+1].ut / dayTotalSeconds;
				var date  = HttpClient.ServerTimeNow.AddSeconds(-diff);
				var date2 = HttpClient.ServerTimeNow.AddSeconds(-diff2);
				// At index 0 the marker goes in front of the first message, which moves that
				// message to index 1. For example, [m0, m1] becomes [ts, m0, m1], and the next
				// pass compares m0 with m1.
				if (i == 0) {
					if (day != currentDay) {
						InsertDateTimestamp(channel, 0, currentDay - day);
					}
					else {
						InsertMinutesTimestamp(channel, 0, date);
					}
				}
				else {
					// When message i is from an earlier day, a marker goes in only where the next
					// message starts a different day: a days-ago marker if that day is also past,
					// a clock marker if it is today.
					if (day < currentDay) {
						if(day==day2) continue;
						if (day2 < currentDay) {
							InsertDateTimestamp(channel, i + 1, currentDay - day2);
						}
						else {
							InsertMinutesTimestamp(channel, i + 1, date2);
						}
					}else if (date.Hour != date2.Hour || date.Minute/NgFilterLoopMax != date2.Minute/NgFilterLoopMax) {
						InsertMinutesTimestamp(channel, i + 1, date2);
					}
				}
			}
		}

		IEnumerator GetGuildChatHistory(Channel guildChannel)
		{
			yield return CoroutineWrapper.BeginCoroutine(App.Global.ChatService.RequestGuildChatHistory());

			// Adds the key if it is missing, so later writes to the guild entry cannot throw
			// KeyNotFoundException.
			if (ChatInChannelType[ChannelType.guild].ContainsKey(guildChannel)) {
				ChatInChannelType[ChannelType.guild][guildChannel].Clear();
			}
			else {
				ChatInChannelType[ChannelType.guild].Add(guildChannel, new List<ChannelMessage>());
			}

			foreach (string str in App.Global.ChatService.responseGuildChatMessage) {
				var message = JsonReader.Deserialize<ChannelMessage>(str);
				message.read = true;
				ChatInChannelType[ChannelType.guild][guildChannel].Add(message);
			}
			// Markers are added only after the whole history has been loaded, because
			// InitializeTimeStamps compares neighbouring messages.
			InitializeTimeStamps (guildChannel);
		}

		public string GetCurrentOpenChannel()
		{
			if (!Enable) return string.Empty;
			// Returns the first open channel's name without "open_", for example "open_12" gives
			// "12"; if there is none, it logs every channel name and returns an empty string.
			foreach (Channel channel in allChannels) {
				if (channel.type == ChannelType.open) {
					return channel.name.Replace("open_", string.Empty);
				}
			}
			string msg = "購読すべきオープンチャットがありません\n";
			foreach (Channel channel in allChannels) {
				msg += channel.name + "\n";
			}
			BattleServer.Shared.UnityWrap.DebugWrap.LogError(msg);
			return string.Empty;
		}

		private IEnumerator Reconnect()
		{
			if (!Enable) yield break;

			// Waits two seconds before trying and does nothing if the connection has come back
			// meanwhile. If the service reports another disconnect, OnDisconnected schedules this
			// again.
			yield return new WaitForSeconds(2f);
			if (service.isConnected) yield break;
			BattleServer.Shared.UnityWrap.DebugWrap.Log("ChatManager Reconnect");
			service.connect(OnConnected, OnDisconnected, OnPrivateMessage, OnUpdateOnlineStatus, OnError);
		}

		public void Subscribe()
		{
			if (!Enable) return;
			// Recorded before subscribing so that messages delivered during subscription are
			// compared against this time.
			subscribeTime = CurrentUnixTime();
			foreach (var channel in allChannels) {
				service.subscribe(channel.id, loadedHistory ? 0 : historyQuantity[channel.type], OnSubscribed, OnUnsubscribed, OnGetMessages);
			}
		}

		public void Unsubscribe(string[] channelIds)
		{
			if (!Enable) return;
            foreach (var channelId in channelIds) {
				service.unsubscribe(channelId);
			}
		}

		public Channel SubscribeInstantChannel(string roomId, Action<ChatMessage> OnGetMessage)
		{
			if (!Enable) return new Channel { id = "dummy", name = null, type = ChannelType.instant };

			// The enum name forms the prefix, so room "abc" gives "instant_abc". Messages go only
			// to the caller's callback; the channel is not added to allChannels or
			// ChatInChannelType.
			var channelId = string.Format("{0}_{1}", ChannelType.instant, roomId);

			service.subscribe(channelId, historyQuantity[ChannelType.instant], (Sollevik.Model obj) => { }, (Sollevik.Model obj) => { }, (ChatMessage obj) => { OnGetMessage(obj); });

			return new Channel { id = channelId, name = null, type = ChannelType.instant };
		}

		public void UnsubscribeInstantChannel(string roomId)
		{
			if (!Enable) return;
			var channelId = string.Format("{0}_{1}", ChannelType.instant, roomId);
			service.unsubscribe(channelId);
		}

		/// <summary>
		/// Removes null-valued entries from the shared hash but keeps "text" even when it is null.
		/// Keys are collected first because removing from a Hashtable while enumerating it throws
		/// InvalidOperationException.
		/// </summary>
		void RemoveNullValue()
		{
			List<object> nullValueKeyList = new List<object>();
			foreach (var key in hash.Keys) {
				if (hash[key] == null && !"text".Equals(key)) {
					nullValueKeyList.Add(key);
				}
			}
			foreach(var key in nullValueKeyList) {
				hash.Remove(key);
			}
		}

		public void Publish(string channelId, ChannelMessage message, bool isQuestInvite)
		{
			if (!Enable) return;

			// Serializes the message to JSON and reads it back as a Hashtable, giving the
			// key/value form the service sends.
			hash = JsonSerializer.Deserialize<Hashtable>(JsonWriter.Serialize(message));
			RemoveNullValue();
			// The lambdas keep this local reference, so a later call that replaces hash does not
			// change what a pending resend uses.
			var sendHash = hash;

			IChatService chat = ChatFactory.GetService();
			// The service is told which key to check for NG words only when there is text, and it
			// is reset to "text" once the send has been started.
			chat.keyForNgword = string.IsNullOrEmpty(message.text) ? string.Empty : "text";
			Action<string> sendMessage = null;
			var loopLimit = 0;
			// On success, logs the send and reports the message to the game server. On error 30003
			// it masks each rejected word and sends again, up to NgFilterLoopMax times; once the
			// limit is reached, further errors are dropped without logging.
			sendMessage = (text) => {
				chat.sendMessage(channelId, sendHash, (m) => {
					OnSend(m);
					SendMessageToServer(message, isQuestInvite);
				}, (e) => {
					if (loopLimit >= NgFilterLoopMax) {
						return;
					}
					OnError(e);
					if (e.Code == 30003) {
						string[] strings = (string[])e.Payload["ng_words"];
						// Longest words are masked first so that a shorter word cannot break a
						// longer one. With "ab" and "abc" in "abcd", longest first gives "***d";
						// shortest first would give "**cd", and "abc" would no longer match.
						foreach (var ng in strings.OrderByDescending(ng => ng.Length)) {
							text = text.Replace(ng, new string('*', ng.Length));
						}
						loopLimit++;
						sendHash.Remove("text");
						sendHash.Add("text", text);
						// Each resend stores the text as it was before that round's masking in ng,
						// then replaces text, so SendMessageToServer reports the masked text.
						message.ng = message.text;
						message.text = text;
						sendMessage(text);
					}
				});
			};
            // A message with empty text is never sent to the chat service.
            if (!string.IsNullOrEmpty(message.text)) {
                sendMessage(message.text);
			}
			chat.keyForNgword = "text";
			// The quest invite for a group starts whether or not the chat send succeeds.
			if (message.channel != null && message.channel.type == App.Model.Chat.ChannelType.group && isQuestInvite) {
				CoroutineWrapper.BeginCoroutine(App.Global.QuestService.InviteGroup(channelId));
			}
		}

		void SendMessageToServer(ChannelMessage message, bool isQuestInvite)
		{
			// Only P and Publish messages are reported. Guild messages go with the own guild id,
			// others with the channel id, so message.channel must be set.
			if (message.command == ChannelMessageCommand.P || message.command == ChannelMessageCommand.Publish) {
				if (message.channel.type == ChannelType.guild) {
					CoroutineWrapper.BeginCoroutine(App.Global.ChatService.RequestGuildChatSend(new GuildChatProfile {
						guild_id = App.Global.UserService.OwnGuild.id.ToString(),
						param = message
					}, isQuestInvite));
				}
				else {
					CoroutineWrapper.BeginCoroutine(App.Global.ChatService.RequestChatSend(new ChatProfile {
						channel_id = message.channel.id,
						param = message
					}));
				}
			}
		}

		/// <summary>
		/// Coroutine version of Publish for private messages. It strips nulls inline, always checks
		/// "text" for NG words and sends even when the text is empty.
		/// </summary>
		public IEnumerator PublishPersonalMessage(string guid, ChannelMessage message)
		{
			if (!Enable) yield break;

			hash = JsonSerializer.Deserialize<Hashtable>(JsonWriter.Serialize(message));

			List<object> nullValueKeyList = new List<object>();
			foreach (var key in hash.Keys) {
				if (hash[key] == null && !"text".Equals(key)) {
					nullValueKeyList.Add(key);
				}
			}
			foreach(var key in nullValueKeyList) {
				hash.Remove(key);
			}

			service.keyForNgword = "text";
			var sendHash = hash;

			Action<string> sendMessage = null;
			var loopLimit = 0;
			// Set on success and at the end of each error callback that passes the limit check.
			// After a 30003 error it is set right after the resend starts, so the coroutine can
			// finish while that resend is still pending.
			var isSended = false;
			sendMessage = (text) => {
				service.sendPrivate(guid, sendHash, (m) => {
					OnSend(m);
					isSended = true;
				}, (e) => {
					if (loopLimit >= NgFilterLoopMax) {
						return;
					}
					OnError(e);
					if (e.Code == 30003) {
						string[] strings = (string[])e.Payload["ng_words"];
						foreach (var ng in strings.OrderByDescending(ng => ng.Length)) {
							text = text.Replace(ng, new string('*', ng.Length));
						}
						loopLimit++;
						sendHash.Remove("text");
						sendHash.Add("text", text);
						message.ng = message.text;
						message.text = text;
						sendMessage(text);
					}
					isSended = true;
				});
			};
			sendMessage(message.text);

			while(!isSended) yield return 0;
		}

		/// <summary>
		/// Sends the full serialized message with no null stripping and no NG-word resend; errors
		/// are only logged.
		/// </summary>
		public void SendPrivateMessage(string guid, ChannelMessage message)
		{
			if (!Enable) return;

			Hashtable hash = JsonSerializer.Deserialize<Hashtable>(JsonWriter.Serialize(message));

			service.sendPrivate(guid, hash, OnSend, OnError);
		}

		public void SendPrivateSystemMessage(string guid, ChannelMessage message)
		{
			if (!Enable) return;

			Hashtable hash = JsonSerializer.Deserialize<Hashtable>(JsonWriter.Serialize(message));

			service.sendPrivateSystemMessage(guid, hash, OnSend, OnError);
		}

		private void RenamedChannel(ChannelMessage message)
		{
			if (!Enable) return;
			if (OnRenamedChannel == null) return;
			OnRenamedChannel(message.channel);
		}

		private void CreatedChannel(ChannelMessage message)
		{
			if (!Enable) return;
			if (OnCreatedChannel == null) return;
			OnCreatedChannel(message.channel);
		}

		private void DeletedChannel(ChannelMessage message)
		{
			if (!Enable) return;
			if (OnDeletedChannel == null) return;
			OnDeletedChannel(message.channel);
		}

		/// <summary>
		/// Rejected and removed notices raise events with no arguments; the message content is not
		/// passed on.
		/// </summary>
		private void RejectedChannel(ChannelMessage message)
		{
			if (!Enable) return;
			if (OnRejectedChannel == null) return;
			OnRejectedChannel();
		}

		private void RemovedChannel(ChannelMessage message)
		{
			if (!Enable) return;
			if (OnRemovedChannel == null) return;
			OnRemovedChannel();
		}

		/// <summary>
		/// Treats two messages as the same when they have the same sender cid (or both have no
		/// sender), the same text, and another.ut - one.ut below 3. For example, stored ut 1000
		/// matches incoming 1002 but not 1003; a negative difference also passes, so an older
		/// incoming copy counts as a duplicate.
		/// </summary>
		bool CompareMessage(ChannelMessage one, ChannelMessage another)
		{
			if (one.sender != null && another.sender != null && one.sender.cid == another.sender.cid && another.ut - one.ut < 3 && one.text == another.text) {
				return true;
			}
			else if (one.sender == null && another.sender == null && another.ut - one.ut < 3 && one.text == another.text) {
				return true;
			}
			return false;
		}

		private void PublishedChannel(ChannelMessage message)
		{
			if (!Enable) return;
			if (allChannels == null || message.channel == null) return;

			// Looks up the stored Channel instance, because it is the key in ChatInChannelType.
			Channel channel = Array.Find(allChannels, a => a.id == message.channel.id);

			if (channel == null) return;

			// チャンネルタイプに不備があれば、本来送り届けたかったチャンネル以外にメッセージを送ってしまう危険性がある
			if (message.channel != null && message.channel.type != channel.type) {
				return;
			}

			// Skips any message that matches one already stored.
			for (int i = 0; i < this.ChatInChannelType[channel.type][channel].Count; i++) {
				if (CompareMessage(ChatInChannelType[channel.type][channel][i], message)) {
					return;
				}
			}

			ChatInChannelType[channel.type][channel].Add(message);
			// After each add, the oldest message is dropped once the count goes over 150, so a
			// list that starts at 150 or fewer stays at 150.
			if (ChatInChannelType[channel.type][channel].Count > 150) {
				ChatInChannelType[channel.type][channel].RemoveAt(0);
			}

			// Invite messages are still stored, but the event is held back until the user can open
			// the invite tab.
			if (channel.type == ChannelType.invite && !App.Global.UserService.OwnUser.CanOpenInviteTab()) {
				return;
			}

			if (OnPublishedChannel == null) return;
			OnPublishedChannel(channel, message);

		}

		public void AddPersonalMessageToDictionary(ChannelMessage message, int key)
		{
			if (!Enable) return;

			// Creates the list on the first message for a key; the lists are never trimmed.
			if (!PersonalChannelDictionary.ContainsKey(key)) {
				PersonalChannelDictionary.Add(key, new List<ChannelMessage>());
			}
			PersonalChannelDictionary[key].Add(message);
		}

		private void RecieveFriendMesage(ChannelMessage message)
		{
			if (!Enable) return;

			// フレンドじゃないと無理
			if(!App.Global.FriendService.responseFriendAllList.friends.Any(a => a.cid == message.sender.cid))return;

			// Messages are filed under the sender's cid.
			AddPersonalMessageToDictionary(message, message.sender.cid);
			if (OnGetFriendMessage == null) return;
			OnGetFriendMessage(message);
		}

		private void ChangeMembers(ChannelMessage message)
		{
			if (!Enable) return;
			if (OnChangeMembers == null) return;
			OnChangeMembers();
		}

		private void GuildEventUpdate(ChannelMessage message)
		{
			if (!Enable) return;
			if (OnGuildEventUpdate == null) return;
			// Raised only while the guild event top panel is showing; at other times the update is
			// dropped.
			if (!App.Global.SceneManager.CurrentPanelIs<App.Controller.Guild.GuildEventTopPanelController>()) {
				return;
			}
			OnGuildEventUpdate(message);
		}

		private void InviteChannel(ChannelMessage message)
		{
			if (!Enable) return;
			if (OnInviteChannel == null) return;
			OnInviteChannel(message);
		}

		private void RequestFriend(ChannelMessage message)
		{
			if (!Enable) return;
			if (OnRequestFriend == null) return;
			OnRequestFriend(message);
		}

		private void AcceptFriend(ChannelMessage message)
		{
			if (!Enable) return;
			if (OnAcceptFriend == null) return;
			OnAcceptFriend(message);
		}

		private void InviteQuest(ChannelMessage message)
		{
			if (!Enable) return;
			if (OnInviteQuest == null) return;
			OnInviteQuest(message);
		}

		private void RequestedFeatureFriend(ChannelMessage message)
		{
			if (!Enable) return;
			if (OnRequestedFeatureFriend == null) return;
			OnRequestedFeatureFriend(message);
		}

		private void AcceptedFeatureFriend(ChannelMessage message)
		{
			if (!Enable) return;
			if (OnAcceptedFeatureFriend == null) return;
			OnAcceptedFeatureFriend(message);
		}

		private void RecieveFriendActivity(ChannelMessage message)
		{
			if (!Enable) return;
			if (OnGetFriendActivity == null) return;
			OnGetFriendActivity(message);
		}

		public void OnDisconnected(Sollevik.Model model)
		{
			BattleServer.Shared.UnityWrap.DebugWrap.Log("ChatManager OnDisconnected");
			// The reconnect is scheduled before subscribers are told about the disconnect.
			CoroutineWrapper.BeginCoroutine(Reconnect());
			if (OnDisconnect == null) return;
			OnDisconnect();
		}

		public void OnConnected(Sollevik.Model model)
		{
			BattleServer.Shared.UnityWrap.DebugWrap.Log("ChatManager OnConnected");
			// Sets the online status, raises OnInitialized, then subscribes to every channel in
			// allChannels.
			SetOnlineStatus(2);
			if (OnInitialized != null) {
				OnInitialized();
			}
			Subscribe();
		}

		public void SetOnlineStatus(int status, string message = "")
		{
			if (!Enable) return;

			if (service != null) service.setOnlineStatus(status, message);
		}

		public void OnGetMessages(ChatMessage obj)
		{
			try {
				// obj.messages is converted to JSON and read back as a ChannelMessage; a channel
				// id not in allChannels leaves channel null, and PublishedChannel then ignores the
				// message.
				ChannelMessage message = JsonSerializer.Deserialize<ChannelMessage>(JsonWriter.Serialize(obj.messages));
				message.channel = Array.Find(allChannels, c => c.id == obj.channelId);
				// With subscribeTime 5000, a message at ut 4990 (10 seconds older) is marked read,
				// while one at 4998 stays unread.
				if (subscribeTime - message.ut > 3)
					message.read = true;
				if (messageEventDictionary.ContainsKey(message.command) && messageEventDictionary[message.command] != null) {
					messageEventDictionary[message.command](message);
				}
			}
			catch(Exception e) {
				string text = JsonWriter.Serialize(obj.messages);
				// Any failure while parsing or handling is rethrown with the raw JSON attached.
				throw new InvalidOperationException("Chat Message Parse Error:" + Environment.NewLine + text, e);
			}
		}

		public void OnPrivateMessage(ChatMessage obj)
		{
			ChannelMessage message = JsonSerializer.Deserialize<ChannelMessage>(JsonWriter.Serialize(obj.messages));
			message.channel = Array.Find(allChannels, c => c.id == obj.channelId);
			// Unlike OnGetMessages, this has no try/catch and does not check the handler for null.
			if (privateMessageEventDictionary.ContainsKey(message.command)) {
				privateMessageEventDictionary[message.command](message);
			}
		}

		public void OnUpdateOnlineStatus(string guid, int onlineStatus, string message)
		{
			// Updates only guids already in the friend list; others are ignored.
			if (App.Global.FriendService.photonFriendList.ContainsKey(guid)) App.Global.FriendService.photonFriendList[guid] = onlineStatus;
		}

		public void OnError(Sollevik.Error error)
		{
			BattleServer.Shared.UnityWrap.DebugWrap.Log("ChatManager OnError:" + error.Code + " " + error.Message);
		}

		public void OnSend(ChatMessage obj)
		{
			BattleServer.Shared.UnityWrap.DebugWrap.Log("ChatManager OnSend");
		}

		public void OnSubscribed(Sollevik.Model model)
		{
			// Any single channel's subscription sets the flag for all channels.
			loadedHistory = true;
		}

		public void OnUnsubscribed(Sollevik.Model model)
		{
		}

		public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
		{
			// Throws FormatException when user is not a number.
			int key = int.Parse(user);
			if (friendIdToOnlineStatus.ContainsKey(key)) {
				friendIdToOnlineStatus[key] = status;
			}
		}
	}
}
