using System;
using System.IO;
using App;
using App.Controller.Quest;
using App.Util;
using Sy;
using UnityEngine;
using Xunit;

namespace Game.Tests.Host
{
	/// <summary>The main screen as host/ builds it from its panel prefab: the footer's and the header's buttons open their dialogs.</summary>
	[Collection("Engine")]
	public class MainScreenTest
	{
		[Fact]
		public void TheFooterAndTheHeaderOpenTheAdventureMapAndTheSnsCamera()
		{
			string root = Play.Root();
			Engine.Reset();
			Engine.DataPath = Path.Combine(root, "src", "Assets");
			AppInitialize.InitializeFields();
			var server = GameServer.Server.Start(Play.FreePort());
			string run = Path.Combine(Path.GetTempPath(), "main-screen-test-" + Guid.NewGuid().ToString("N"));
			try
			{
				global::Host.Player.Start(Path.Combine(root, "src", "Assets"), run);
				SyPlayerPrefs.SetString("DomainApp", "127.0.0.1:" + server.Port);
				Engine.RunUntil(() => false, 0.2f);
				Assert.True(global::Host.Player.Tap("Go"));
				Assert.True(Engine.RunUntil(() => Global.SceneManager.GetCurrentPanel() is QuestTopPanelController top && top.InLoadingProgress, 60f));

				foreach (var (tap, dialog) in new[] { ("ShowAdventureMapDialog", SceneManager.Prefabs.AdventureMapDialog),
					("OnSnsCameraClick", SceneManager.Prefabs.SnsCameraDialog) })
				{
					Assert.True(global::Host.Player.Tap(tap));
					Assert.True(Engine.RunUntil(() => Global.SceneManager.DialogIsActive(dialog) && !Global.SceneManager.GetDialogLoadingStatusNoDoubleRequest(), 10f), tap);
				}
			}
			finally
			{
				SyPlayerPrefs.SetString("DomainApp", null);
				server.Stop();
				Engine.Reset();
				Play.NewBattleServerObjects();
				AppInitialize.InitializeFields();
			}
		}
	}
}
