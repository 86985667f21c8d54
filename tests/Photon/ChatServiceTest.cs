using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Sollevik;
using Sollevik.ChatSdk;
using UnityEngine;
using Xunit;

namespace Game.Tests.Photon
{
	/// <summary>The chat SDK's service (ChatFactory's ChatService) over the Photon Chat stand-in, with its
	/// word lists from the stand-in server.</summary>
	[Collection("Engine")]
	public class ChatServiceTest : IDisposable
	{
		readonly GameServer.Server server;
		readonly string dataFile;
		readonly IChatService chat;
		readonly List<Error> errors = new List<Error>();
		readonly List<ChatMessage> privateMessages = new List<ChatMessage>();

		public ChatServiceTest()
		{
			string root = Play.Root();
			Engine.Reset();
			Engine.DataPath = Path.Combine(root, "src", "Assets");
			Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "photon-test-" + Guid.NewGuid().ToString("N"));

			var data = JObject.Parse(File.ReadAllText(Path.Combine(root, "stubs", "GameServer", "server-data.json")));
			data["ngwords"] = new JArray("bad");
			dataFile = Path.Combine(Path.GetTempPath(), "photon-test-data-" + Guid.NewGuid().ToString("N") + ".json");
			File.WriteAllText(dataFile, data.ToString());
			int port = Play.FreePort();
			server = GameServer.Server.Start(port, dataFile);
			SdkConfig.Config.Domain = "127.0.0.1:" + port;

			Service.GetService<IAuthorizationService>().AuthorizeWithDevice("ja", session => { }, null, null);
			chat = ChatFactory.GetService();
			chat.connect(model => { }, model => { }, privateMessages.Add, (guid, status, message) => { }, errors.Add);
			Assert.True(Engine.RunUntil(() => chat.isConnected, 10f));
		}

		public void Dispose()
		{
			server.Stop();
			File.Delete(dataFile);
			if (Directory.Exists(Engine.PersistentDataPath)) Directory.Delete(Engine.PersistentDataPath, true);
		}

		[Fact]
		public void MessageSentToASubscribedChannelComesBack()
		{
			bool subscribed = false;
			var received = new List<ChatMessage>();
			chat.subscribe("open_1", 0, model => subscribed = true, model => { }, received.Add);
			Assert.True(Engine.RunUntil(() => subscribed, 5f));

			chat.sendMessage("open_1", new Hashtable { { "text", "hello" } }, sent => { }, errors.Add);
			Assert.True(Engine.RunUntil(() => received.Count > 0, 5f));

			Assert.Empty(errors);
			Assert.Equal("open_1", received[0].channelId);
			Assert.Equal("hello", received[0].messages["text"]);
			Assert.StartsWith(Service.GetService<IPlatform>().GetGuid() + "_", received[0].messageId);
		}

		[Fact]
		public void BannedWordIsRefusedWithTheWordsAndPrivateMessageReachesTheNamedPlayer()
		{
			chat.keyForNgword = "text";
			chat.sendMessage("open_1", new Hashtable { { "text", "so bad" } }, sent => { }, errors.Add);
			Assert.True(Engine.RunUntil(() => errors.Count > 0, 5f));
			Assert.Equal(30003, errors[0].Code);
			Assert.Equal(new[] { "bad" }, (string[])errors[0].Payload["ng_words"]);

			chat.sendPrivate(Service.GetService<IPlatform>().GetGuid(), new Hashtable { { "text", "hi" } }, sent => { }, errors.Add);
			Assert.True(Engine.RunUntil(() => privateMessages.Count > 0, 5f));
			Assert.Equal("hi", privateMessages[0].messages["text"]);
		}
	}
}
