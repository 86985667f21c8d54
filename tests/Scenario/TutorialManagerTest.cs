using System.Collections.Generic;
using System.IO;
using System.Linq;
using App;
using App.Model.Master;
using App.Service;
using App.Util;
using App.View.Tutorial;
using BattleServer.Shared.Logic;
using Newtonsoft.Json.Linq;
using Sy;
using UnityEngine;
using Xunit;
using static Game.Tests.Play;
using static Game.Tests.Scenario.StoryScriptTest;

namespace Game.Tests.Scenario
{
	/// <summary>
	/// A player whose character is not made yet (the server still lists the first tutorial step in
	/// meta.progress_ids): TutorialManager starts the chara-make tutorial script from Resources
	/// Scenario/Data/Tutorial in its message window and completes the step at its end.
	/// </summary>
	[Collection("Engine")]
	public class TutorialManagerTest
	{
		[Fact]
		public void NewPlayersCharaMakeTutorialRunsToItsEndAndCompletesItsStep()
		{
			Engine.Reset();
			Engine.DataPath = Path.Combine(Play.Root(), "src", "Assets");
			var data = JObject.Parse(File.ReadAllText(Path.Combine(Play.Root(), "stubs", "GameServer", "server-data.json")));
			data["player"]["progress_ids"] = new JArray(HttpProgress.ProgressName.PLAYER_CREATE);
			string file = Path.GetTempFileName();
			File.WriteAllText(file, data.ToString());
			var server = GameServer.Server.Start(Play.FreePort(), file);
			try
			{
				SyPlayerPrefs.SetString("DomainApp", "127.0.0.1:" + server.Port);
				Run(MasterAssetService.Initialize());
				Run(Global.MasterService.RequestTutorialMaster());
				MasterCacher<TutorialCacher, Tutorial>.Instance().Reset(Global.MasterService.tutorials.ToDictionary(t => t.progress_id));
				Run(Global.UserService.RequestOwnUser(false));
				var manager = TutorialManager.Instance;
				Assert.False(manager.IsCharaMaked);

				bool finished = false;
				manager.OnFinish = () => finished = true;
				CoroutineWrapper.BeginCoroutine(manager.StartCharaMakeScene());
				var pages = new List<string>();
				while (!finished)
				{
					Assert.True(Engine.RunUntil(() => finished || Object.FindObjectsOfType<TutorialMessageWindowView>().Any(w => w.keyWaitCursor.activeSelf), 20f));
					if (finished) break;
					var window = Object.FindObjectsOfType<TutorialMessageWindowView>().Single(w => w.keyWaitCursor.activeSelf);
					pages.Add(window.nameText.text + ": " + window.messageText.text);
					Object.FindObjectOfType<TutorialMessageWindow>().evTouch();
					Engine.Frame(1f / 30f);
				}

				Assert.Equal(new[] { "[2d1e0a]Guide: [2d1e0a]Welcome, Player.", "[2d1e0a]Guide: [2d1e0a]First, make your character." }, pages);
				Assert.Equal(HttpProgress.ProgressName.PLAYER_CREATE, manager.CurrentProgressId);
				Assert.True(HttpProgress.IsCompletedProgress(HttpProgress.ProgressName.PLAYER_CREATE));
				Assert.True(manager.IsCharaMaked);
				Assert.False(manager.IsTutorialRunning);
				// The next request reports the step done, and the server lists it no more.
				Run(Global.UserService.RequestOwnUser(false));
				Assert.True(manager.IsCharaMaked);
			}
			finally
			{
				HttpProgress.InitProgressIds();
				SyPlayerPrefs.SetString("DomainApp", null);
				server.Stop();
				File.Delete(file);
			}
		}
	}
}
