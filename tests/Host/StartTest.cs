using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using App;
using App.Controller.Quest;
using Newtonsoft.Json.Linq;
using Sy;
using UnityEngine;
using Xunit;

namespace Game.Tests.Host
{
	/// <summary>The start as host/ plays it: Top loads, a tap on Go signs in, AppInitialize runs to its end, the next panel loads.</summary>
	[Collection("Engine")]
	public class StartTest
	{
		[Fact]
		public void GoSignsInInitializesAndLoadsTheQuestTop()
		{
			string root = Play.Root();
			Engine.Reset();
			Engine.DataPath = Path.Combine(root, "src", "Assets");
			AppInitialize.InitializeFields();
			int port = Play.FreePort();
			var server = GameServer.Server.Start(port);
			string run = Path.Combine(Path.GetTempPath(), "start-test-" + Guid.NewGuid().ToString("N"));
			try
			{
				global::Host.Player.Start(Path.Combine(root, "src", "Assets"), run);
				SyPlayerPrefs.SetString("DomainApp", "127.0.0.1:" + port);
				Engine.RunUntil(() => false, 1f);
				Assert.Null(Global.bridgeSession);

				Assert.True(global::Host.Player.Tap("Go"));
				Assert.True(Engine.RunUntil(() => AppInitialize.Initialized, 60f));
				Assert.NotNull(Global.bridgeSession);
				var data = JObject.Parse(File.ReadAllText(Path.Combine(root, "stubs", "GameServer", "server-data.json")));
				Assert.Equal((string)data["player"]["status"]["nickname"], Global.UserService.OwnUser.nickname);
				Assert.True(Engine.RunUntil(() => Global.SceneManager.GetCurrentPanel() is QuestTopPanelController, 30f));
			}
			finally
			{
				SyPlayerPrefs.SetString("DomainApp", null);
				server.Stop();
				Engine.Reset();
				// The battle server objects live across scenes and are built once a process; Reset destroyed them.
				Play.NewBattleServerObjects();
				AppInitialize.InitializeFields();
			}
		}
	}
}
