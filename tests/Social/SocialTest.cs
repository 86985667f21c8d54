using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using App;
using App.Model.Chat;
using App.Model.Information;
using App.Service;
using App.Util;
using Sollevik;
using Sy;
using UnityEngine;
using Xunit;

namespace Game.Tests.Social
{
	/// <summary>
	/// The social and option jobs as their controllers run them (the same service calls, then the
	/// same refresh), on frames, against the stand-in server; each change is read back from the
	/// server through a fresh request.
	/// </summary>
	[Collection("Engine")]
	public class SocialTest : IDisposable
	{
		readonly GameServer.Server server;
		static readonly List<string> thrown = new List<string>();

		static void Caught(string condition, string stackTrace, LogType type)
		{
			if (type == LogType.Exception) thrown.Add(condition);
		}

		public SocialTest()
		{
			string root = Play.Root();
			Engine.Reset();
			thrown.Clear();
			Application.logMessageReceived += Caught;
			Engine.DataPath = Path.Combine(root, "src", "Assets");
			Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "social-test-" + Guid.NewGuid().ToString("N"));
			int port = Play.FreePort();
			server = GameServer.Server.Start(port);
			SyPlayerPrefs.SetString("DomainApp", "127.0.0.1:" + port);
			SdkConfig.Config.Domain = "127.0.0.1:" + port;
			// What the start has done before any of these screens opens: sign-in, config, own user, lists.
			Run(App.Service.SollevikBridge.AuthorizationService.RequestAutorizeWithDevice());
			Run(MasterAssetService.Initialize());
			Run(Global.MasterService.RequestConfig());
			BattleServer.Shared.Logic.ConfigCacher.Instance().Reset(Global.MasterService.config);
			Run(Global.UserService.RequestOwnUser(false));
			Run(Global.FriendService.RequestFriendAllList(false));
			Run(Global.ChatService.RequestChatList(false));
		}

		public void Dispose()
		{
			Application.logMessageReceived -= Caught;
			SyPlayerPrefs.SetString("DomainApp", null);
			server.Stop();
			if (Directory.Exists(Engine.PersistentDataPath)) Directory.Delete(Engine.PersistentDataPath, true);
		}

		static void Run(IEnumerator routine)
		{
			Play.Run(routine);
			Assert.Empty(thrown);
		}

		/// <summary>Create (CreateGroupChatDialog), rename (ChangeGroupChatNameDialog), invite
		/// (SelectGroupChatDialog) and delete a group chat.</summary>
		[Fact]
		public void GroupChatIsCreatedRenamedJoinedAndDeleted()
		{
			var chat = Global.ChatService;
			Run(chat.RequestCreate("Party", ChannelType.group));
			Run(Global.UpdateChannelList(true));
			string id = chat.channel.id;
			int.Parse(id); // the dialog's close callback hands the new id on as a number
			var created = chat.GetChannelById(id);
			Assert.Equal("Party", created.name);
			Assert.Equal(ChannelType.group, created.type);
			Assert.Equal(new[] { Global.UserService.OwnUser.cid }, created.cids);

			Run(chat.RequestChange(id, "Raid"));
			Run(Global.UpdateChannelList(true));
			Assert.Equal("Raid", chat.GetChannelById(id).name);

			Run(chat.RequestInvite(id, 1002));
			Run(Global.UpdateChannelList(false));
			Assert.Contains(1002, chat.GetChannelById(id).cids);

			Run(chat.RequestDelete(id));
			Run(Global.UpdateChannelList(true));
			Assert.Null(chat.GetChannelById(id));
		}

		/// <summary>PlayerInfoDialog's friend button in each relation: accept a pending request,
		/// then, from the friend tab, remove a friend and ask them again.</summary>
		[Fact]
		public void FriendRequestIsAcceptedRemovedAndSent()
		{
			var friends = Global.FriendService;
			Assert.Equal(FriendService.FriendRelation.Pending, friends.GetFriendRelation(1003));
			Run(friends.RequestFriendAccept(1003));
			Assert.Null(FriendManager.GetFriendRequestError());
			Run(Global.UpdateFriendList(false));
			Assert.True(FriendManager.IsFriend(1003));
			Assert.Equal(0, friends.news);

			Run(friends.RequestFriendRemove(1002));
			Run(Global.UpdateFriendList(false));
			Assert.Equal(FriendService.FriendRelation.None, friends.GetFriendRelation(1002));

			Assert.True(FriendManager.CheckRequesting());
			Run(friends.RequestFriendRequest(1002));
			Run(Global.UpdateFriendList(false));
			Assert.Equal(FriendService.FriendRelation.Request, friends.GetFriendRelation(1002));
			Assert.Equal(new[] { 1003 }, friends.responseFriendAllList.friends.Select(a => a.cid));
		}

		/// <summary>GuildTopDialog's join, then GuildOptionDialog's quit.</summary>
		[Fact]
		public void GuildIsJoinedAndLeft()
		{
			var guilds = Global.GuildService;
			var user = Global.UserService;
			Assert.Equal(0, user.OwnGuild.id);
			Run(guilds.RequestJoin(1));
			Run(guilds.RequestOtherGuild(1));
			Assert.Equal(1, user.OwnGuild.id);
			Assert.Contains(user.OwnUser.cid, user.OtherGuild.member_cids);
			Assert.Equal(2, user.OtherGuild.member_count);
			Run(Global.UpdateChannelList(true));

			Run(guilds.RequestQuitGuild());
			Run(user.RequestOwnUser(false));
			Run(guilds.RequestOtherGuild(1));
			Assert.Equal(0, user.OwnGuild.id);
			Assert.DoesNotContain(user.OwnUser.cid, user.OtherGuild.member_cids);
			Assert.Equal(1, user.OtherGuild.member_count);
		}


		/// <summary>BulletinBoardDialog's post on a stage board, a like from the message bubble, then
		/// its delete.</summary>
		[Fact]
		public void BoardPostIsLikedAndDeleted()
		{
			var board = Global.BulletinBoardService;
			Run(board.RequestDigest("stage", 1106108));
			Assert.Empty(board.list);
			Run(board.RequestPost("stage", 1106108, "Bring fire"));
			var post = Assert.Single(board.list);
			Assert.Equal("Bring fire", post.text);
			Assert.Equal(Global.UserService.OwnUser.cid, post.sender.cid);

			Run(board.RequestLike(post.id, post.type.ToString(), post.targetId));
			Run(board.RequestDigest("stage", 1106108));
			Assert.Equal(1, board.list[0].like_count);
			Assert.True(board.list[0].like);

			Run(board.RequestDelete(post.id, post.type.ToString(), post.targetId));
			Run(board.RequestDigest("stage", 1106108));
			Assert.Empty(board.list);
		}

		/// <summary>The friend-invite campaign: a friend comes in through an invite link
		/// (QuestTopPanel's FriendInvitation), leaves the candidates for the invited list, and the SNS
		/// tab shares the player's own link.</summary>
		[Fact]
		public void InvitedFriendMovesToTheInvitedList()
		{
			var invitation = Global.InvitationService;
			Run(invitation.RequestCandidate());
			Assert.Equal(new[] { 1002 }, invitation.candidates.Select(a => a.cid));
			Run(invitation.RequestProcess("1002"));
			Run(invitation.RequestList());
			Run(invitation.RequestCandidate());
			Assert.Equal(new[] { 1002 }, invitation.friends.Select(a => a.cid));
			Assert.Empty(invitation.candidates);

			// Kept inactive: its Start would run the app's start again.
			var holder = new GameObject("FriendInviteSnsTab");
			holder.SetActive(false);
			var tab = holder.AddComponent<App.Controller.Friend.FriendInviteSnsTabController>();
			Run(tab.InviteSnsFriend());
			Assert.EndsWith("/invite/" + Global.UserService.OwnUser.privacyData.friend_invite_code, invitation.snsInvite.url);
		}

		/// <summary>The guild entrance's organise path: the creation condition, OrganizeDetailView's
		/// create, then InitializeGuildInfoDialog's settings; later the leader's edit and dismissal.</summary>
		[Fact]
		public void GuildIsFoundedEditedAndDismissed()
		{
			var guilds = Global.GuildService;
			var user = Global.UserService;
			int lupi = user.OwnUser.privacyData.lupi;
			Run(guilds.RequestCreateCondition());
			Assert.Equal("open", guilds.responseGuildCreateCondition.status);
			Run(guilds.RequestCreate());
			Run(user.RequestOwnUser(false));
			Assert.Equal("init", user.OwnGuild.status);
			Run(guilds.RequestInitializeGuild("Dawn", "We explore", "Onward", "1", "2", new[] { "1" }, new[] { "2", "3" }, "0", "True"));
			var own = user.OwnGuild;
			Assert.Equal("Dawn", own.name);
			Assert.Equal(user.OwnUser.cid, own.leader_cid);
			Assert.Equal(new[] { 2, 3 }, own.characteristic);

			Run(user.RequestOwnUser(false));
			Run(guilds.RequestNameSearch("Dawn"));
			Assert.Equal(own.id, user.OwnGuild.id);
			Assert.Equal(lupi - guilds.responseGuildCreateCondition.lupi, user.OwnUser.privacyData.lupi);
			Assert.Equal(new[] { own.id }, guilds.responseGuildSearchList.Select(a => a.guild.id));

			// The leader's later edit (the same dialog) and GuildOptionDialog's dismissal.
			Run(guilds.RequestSettingGuild("We rest", "Onward", "1", "2", new[] { "1" }, new[] { "2" }, "1", "False"));
			Run(guilds.RequestOtherGuild(own.id));
			Assert.Equal("We rest", user.OtherGuild.description);
			Assert.Equal(1, user.OtherGuild.join_condition);
			Run(guilds.RequestDismissGuild());
			Run(user.RequestOwnUser(false));
			Run(guilds.RequestNameSearch("Dawn"));
			Assert.Equal(0, user.OwnGuild.id);
			Assert.Empty(guilds.responseGuildSearchList);
		}


		/// <summary>The checks before a request is sent: a friend request past the friend limit,
		/// where requests already sent count, and a group chat name that is blank, broken, too long
		/// for the config or holds surrogates.</summary>
		[Fact]
		public void FriendRequestsPastTheLimitAndBadGroupNamesAreRefused()
		{
			Run(Global.FriendService.RequestFriendRemove(1002));
			Run(Global.FriendService.RequestFriendRequest(1002));
			Global.UserService.OwnUser.status.max_friend_num = 1;
			Assert.False(FriendManager.UpperLimitFriends());
			Assert.False(FriendManager.CanRequesting());
			Assert.False(FriendManager.CheckRequesting());
			Global.UserService.OwnUser.status.max_friend_num = 2;
			Assert.True(FriendManager.CheckRequesting());

			string error;
			Assert.True(Channel.ValidateChannelName("Party", out error));
			Assert.False(Channel.ValidateChannelName("  ", out error));
			Assert.Equal(Channel.CHANNELNAME_EMPTY_ERROR, error);
			Assert.False(Channel.ValidateChannelName("a\nb", out error));
			Assert.Equal(Channel.CHANNELNAME_HASNEWLINE_ERROR, error);
			Assert.False(Channel.ValidateChannelName(new string('a', 17), out error));
			Assert.Equal(Channel.CHANNELNAME_LENGTH_ERROR, error);
			Assert.False(Channel.ValidateChannelName("a\ud83d\ude00", out error));
			Assert.Equal(Channel.CHANNELNAME_SURROGATE_ERROR, error);
		}

		/// <summary>The chat's feed tab: a friend request's notice, read by its id as
		/// FeedTabController's ReadFeed does, leaves the list.</summary>
		[Fact]
		public void ReadNoticeLeavesTheFeed()
		{
			var feeds = new FeedService();
			Run(feeds.RequestFeeds());
			var notice = feeds.Notices.Single(a => a.type == FeedType.friend_request);
			Assert.Equal(1003, notice.sender.cid);
			Run(feeds.RequestRead(new[] { notice.id }));
			Run(feeds.RequestFeeds());
			Assert.DoesNotContain(feeds.Notices, a => a.id == notice.id);
		}

		/// <summary>The friend tab's SNS share: the text and the player's own invite link.</summary>
		[Fact]
		public void SnsShareCarriesThePlayersInviteLink()
		{
			var sns = new SnsService();
			Run(sns.RequestSnsInvite());
			Assert.False(string.IsNullOrEmpty(sns.snsInvite.message));
			Assert.EndsWith("/invite/" + Global.UserService.OwnUser.privacyData.invite_code, sns.snsInvite.url);
		}


		/// <summary>A guild that asks for approval: GuildRequestDialog's request, the guilds read
		/// again as its top dialog does, then GuildTopDialog's cancel.</summary>
		[Fact]
		public void GuildJoinRequestIsSentAndCancelled()
		{
			var guilds = Global.GuildService;
			var user = Global.UserService;
			Run(guilds.RequestOtherGuild(2));
			Assert.Equal(1, user.OtherGuild.join_condition);
			Assert.Equal("open", user.OtherGuild.status);
			Run(guilds.RequestJoinRequest(2, "Let me in"));
			Run(guilds.RequestOtherGuild(2));
			Assert.Equal("request", user.OtherGuild.status);
			Run(guilds.RequestOtherGuild(1));
			Assert.Equal("other_request", user.OtherGuild.status);

			Run(guilds.RequestJoinRequestCancel(2));
			Run(guilds.RequestOtherGuild(2));
			Assert.Equal("open", user.OtherGuild.status);
			Assert.Equal(0, user.OwnGuild.id);
		}


		/// <summary>A guild's invitation in the feed: FeedTabController's AcceptJoinGuild (the guild
		/// id from the feed's url, then the own user and channels), then the guild top's member list.</summary>
		[Fact]
		public void GuildInvitationFromTheFeedIsAccepted()
		{
			var feeds = new FeedService();
			Run(feeds.RequestFeeds());
			var invite = feeds.Notices.Single(a => a.type == FeedType.guild_invite);
			string guildId = invite.url.OriginalString.Split(new[] { "guild_id=" }, StringSplitOptions.None)[1];
			Run(Global.GuildService.RequestInviteAccept(guildId));
			Run(Global.UserService.RequestOwnUser(false));
			Run(Global.UpdateChannelList(true));
			Assert.Equal(int.Parse(guildId), Global.UserService.OwnGuild.id);

			Run(Global.GuildService.RequestOwnMemberList(false));
			var own = Global.GuildService.responseOwnGuildMemberList;
			Assert.Equal(new[] { Global.UserService.OwnUser.cid, invite.sender.cid }, own.members.Select(a => a.cid).OrderBy(a => a));
			Assert.Empty(own.pending);
		}

		/// <summary>Chat history: what ChatManager posts to the server on publishing in the open
		/// channel and in the guild's channel comes back as their history, loaded as the chat tab
		/// (GetChatHistory) and the channel list's refresh (Global.UpdateChannelList) load it.</summary>
		[Fact]
		public void PublishedChatComesBackAsHistory()
		{
			Run(Global.GuildService.RequestJoin(1));
			var chat = PhotonClient.ChatManager.Instance;
			bool initialized = false;
			chat.OnInitialized += () => initialized = true;
			Global.SubscribeChannels();
			Assert.True(Engine.RunUntil(() => initialized && chat.LoadedHistory, 10f));
			var me = Global.UserService.OwnUser;
			int published = 0;
			chat.OnPublishedChannel += (channel, message) => published++;
			foreach (var type in new[] { ChannelType.open, ChannelType.guild })
			{
				var channel = chat.ChatInChannelType[type].Keys.Single();
				chat.Publish(channel.id, new ChannelMessage(channel) { command = ChannelMessageCommand.P, text = "hello " + type, ut = PhotonClient.ChatManager.CurrentUnixTime(), sender = new Sender { cid = me.cid, name = me.nickname } }, false);
			}
			Assert.True(Engine.RunUntil(() => published == 2, 10f));
			// Each post follows its confirmed send: wait until the server holds both.
			var service = Global.ChatService;
			for (int tries = 0; service.responseChannelMessage == null || service.responseChannelMessage.Length == 0 || service.responseGuildChatMessage.Length == 0; tries++)
			{
				Assert.True(tries < 100);
				Run(service.RequestChatHistory(chat.ChatInChannelType[ChannelType.open].Keys.Single().id));
				Run(service.RequestGuildChatHistory());
			}
			foreach (var heard in chat.ChatInChannelType.Values.SelectMany(a => a.Values)) heard.Clear();

			Func<ChannelType, string[]> history = type => chat.ChatInChannelType[type].Values.Single().Select(a => a.text).ToArray();
			Run(chat.GetChatHistory(chat.ChatInChannelType[ChannelType.open].Keys.Single()));
			Assert.Equal(new[] { "hello open" }, history(ChannelType.open));
			Run(Global.UpdateChannelList(true));
			Assert.True(Engine.RunUntil(() => history(ChannelType.guild).Contains("hello guild"), 10f));
		}

		/// <summary>The friend tab's search: a number searches by cid, other text by name, each row
		/// with the player's relation to that user.</summary>
		[Fact]
		public void FriendSearchFindsByCidOrName()
		{
			var friends = Global.FriendService;
			Run(friends.RequestFriendSearch(1003));
			var found = Assert.Single(friends.responseFriendSearchList);
			Assert.Equal(1003, found.user.cid);
			Assert.Equal(App.Model.Friend.FriendStatusType.waiting, found.friendStatus);
			Run(friends.RequestNameSearch("Frie"));
			found = Assert.Single(friends.responseFriendSearchList);
			Assert.Equal(1002, found.user.cid);
			Assert.Equal(App.Model.Friend.FriendStatusType.friend, found.friendStatus);
		}
	}
}
