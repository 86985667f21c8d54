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


		/// <summary>The checks before a group chat is named: a name that is blank, broken, too long
		/// for the config or holds surrogates.</summary>
		[Fact]
		public void BadGroupNamesAreRefused()
		{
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

	}
}
