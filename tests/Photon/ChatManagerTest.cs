using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using App;
using App.Model.Chat;
using App.Util;
using PhotonClient;
using Sollevik;
using Sy;
using UnityEngine;
using Xunit;

namespace Game.Tests.Photon
{
	/// <summary>ChatManager as the game starts it (AppInitialize: friends, channel list, SubscribeChannels)
	/// over the chat SDK and the Photon Chat stand-in, with the stand-in server behind both.</summary>
	[Collection("Engine")]
	public class ChatManagerTest : IDisposable
	{
		readonly GameServer.Server server;

		public ChatManagerTest()
		{
			string root = Play.Root();
			Engine.Reset();
			Engine.DataPath = Path.Combine(root, "src", "Assets");
			Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "photon-test-" + Guid.NewGuid().ToString("N"));
			int port = Play.FreePort();
			server = GameServer.Server.Start(port);
			SyPlayerPrefs.SetString("DomainApp", "127.0.0.1:" + port);
			SdkConfig.Config.Domain = "127.0.0.1:" + port;
			Service.GetService<IAuthorizationService>().AuthorizeWithDevice("ja", session => { }, null, null);
		}

		public void Dispose()
		{
			SyPlayerPrefs.SetString("DomainApp", null);
			server.Stop();
			if (Directory.Exists(Engine.PersistentDataPath)) Directory.Delete(Engine.PersistentDataPath, true);
		}

		/// <summary>The chat's start as AppInitialize makes it, up to the channels subscribed.</summary>
		static ChatManager StartChat()
		{
			Play.Run(Global.UserService.RequestOwnUser(false));
			Play.Run(Global.FriendService.RequestFriendAllList(true));
			Play.Run(Global.ChatService.RequestChatList(true));
			var chat = ChatManager.Instance;
			bool initialized = false;
			chat.OnInitialized += () => initialized = true;
			Global.SubscribeChannels();
			Assert.True(Engine.RunUntil(() => initialized && chat.LoadedHistory, 10f));
			return chat;
		}

		static ChannelMessage Said(Channel channel, string text)
		{
			var me = Global.UserService.OwnUser;
			return new ChannelMessage(channel) { command = ChannelMessageCommand.P, text = text, ut = ChatManager.CurrentUnixTime(), sender = new Sender { cid = me.cid, name = me.nickname } };
		}

		[Fact]
		public void PublishedMessageComesBackToTheChatScreensAndAPrivateOneReachesTheNamedUser()
		{
			var chat = StartChat();
			var published = new List<ChannelMessage>();
			chat.OnPublishedChannel += (channel, message) => published.Add(message);
			var open = chat.ChatInChannelType[ChannelType.open].Keys.Single();
			var me = Global.UserService.OwnUser;
			var sender = new Sender { cid = me.cid, name = me.nickname };
			chat.Publish(open.id, Said(open, "hello"), false);
			Assert.True(Engine.RunUntil(() => published.Count > 0, 10f));
			Assert.Equal("hello", published[0].text);
			Assert.Equal(me.cid, published[0].sender.cid);
			Assert.Same(open, published[0].channel);
			Assert.Contains(published[0], chat.ChatInChannelType[ChannelType.open][open]);

			var invites = new List<ChannelMessage>();
			chat.OnInviteChannel += invites.Add;
			chat.SendPrivateMessage(Service.GetService<IPlatform>().GetGuid(), new ChannelMessage { command = ChannelMessageCommand.ChannelInvite, text = "join us", request_id = "7", sender = sender });
			Assert.True(Engine.RunUntil(() => invites.Count > 0, 10f));
			Assert.Equal("7", invites[0].request_id);
			Assert.Equal(me.cid, invites[0].sender.cid);
		}

		/// <summary>OpenChatTabController's switch (SwitchOpenChatChannel, then UpdateChannelList) while
		/// connected: the old open channel is left, the new one subscribed at once.</summary>
		[Fact]
		public void SwitchingTheOpenChannelHearsOnlyTheNewOne()
		{
			var chat = StartChat();
			var old = chat.ChatInChannelType[ChannelType.open].Keys.Single();
			Play.Run(Global.ChatService.SwitchOpenChatChannel(2));
			Play.Run(Global.UpdateChannelList(true));
			Assert.False(chat.LoadedHistory);
			Assert.True(Engine.RunUntil(() => chat.LoadedHistory, 5f));
			var open = chat.ChatInChannelType[ChannelType.open].Keys.Single();
			Assert.Equal("open_2", open.id);
			Assert.Equal("invite_2", chat.ChatInChannelType[ChannelType.invite].Keys.Single().id);

			var heard = new List<string>();
			chat.OnPublishedChannel += (channel, message) => heard.Add(channel.id + ":" + message.text);
			chat.Publish(old.id, Said(old, "old"), false);
			chat.Publish(open.id, Said(open, "new"), false);
			Assert.True(Engine.RunUntil(() => heard.Count > 0, 5f));
			Assert.Equal(new[] { "open_2:new" }, heard);
		}
	}
}
