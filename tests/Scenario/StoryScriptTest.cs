using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using App;
using App.Controller;
using App.View.Actor;
using App.View.Scenario;
using App.Service;
using BattleServer.Shared.Logic;
using Sy;
using UnityEngine;
using Xunit;

namespace Game.Tests.Scenario
{
	/// <summary>
	/// A story script from Resources Scenario/Data/Story played by the scenario view the start
	/// loads (Prefabs/ScnarioView), for the player the stand-in server sends.
	/// </summary>
	[Collection("Engine")]
	public class StoryScriptTest
	{
		/// <summary>A scene of the started program (its start has run: it starts no initialize of its own).</summary>
		internal class StartedScene : SceneController
		{
			public StartedScene()
			{
				runInitialize = false;
			}
		}

		/// <summary>The scene that is current when a story starts (the story hides it and shows it again).</summary>
		internal static GameObject Scene()
		{
			var root = new GameObject("Main");
			root.SetActive(false);
			var scene = root.AddComponent<StartedScene>();
			scene.panelPrefabs = new List<GameObject>();
			scene.assetBundlePanels = new List<string>();
			root.SetActive(true);
			return root;
		}

		[Fact]
		public void StoryRunsToItsEndShowingItsPagesAndRunningItsCommands()
		{
			Engine.Reset();
			Engine.DataPath = Path.Combine(Play.Root(), "src", "Assets");
			var server = GameServer.Server.Start(Play.FreePort());
			try
			{
				SyPlayerPrefs.SetString("DomainApp", "127.0.0.1:" + server.Port);
				Play.Run(Global.UserService.RequestOwnUser(false));
				Play.Run(MasterAssetService.Initialize());
				Play.Run(Global.MasterService.RequestConfig());
				ConfigCacher.Instance().Reset(Global.MasterService.config);
				var scene = Scene();
				Global.ScenarioManager = (UnityEngine.Object.Instantiate(Resources.Load("Prefabs/ScnarioView")) as GameObject).GetComponent<ScenarioScriptView>();
				var view = Global.ScenarioManager;
				bool ended = false;
				IEnumerator OnEnd()
				{
					ended = true;
					yield break;
				}

				view.ExecuteScript("story_001", OnEnd);
				var pages = new List<string>();
				Transform camera = view.transform.Find("Camera");
				var shakes = new List<bool>();
				var turns = new List<float>();
				while (!ended)
				{
					Assert.True(Engine.RunUntil(() => ended || view.GetComponentsInChildren<ScenarioMessageWindowView>().Any(w => w.keyWaitCursor.activeSelf), 20f));
					if (ended) break;
					var window = view.GetComponentsInChildren<ScenarioMessageWindowView>().Last(w => w.keyWaitCursor.activeSelf);
					pages.Add(window.messageText.text);
					shakes.Add(camera.localPosition != Vector3.zero);
					turns.Add(SySingleton<AvatarCache>.Instance.GetAvatar(Global.UserService.OwnUser.uid).transform.localEulerAngles.y);
					view.evTouch();
					Engine.Frame(1f / 30f);
				}

				Assert.Equal(new[] { "[2d1e0a]A cold wind runs over the plain.", "[2d1e0a]The ground shakes!" }, pages);
				// <rotate user 0 30 0 0.5> turned the player's avatar to 180 + 30 before the first key wait.
				Assert.Equal(210f, turns[0], 3);
				Assert.Equal(new[] { false, true }, shakes);
				Assert.Equal(Vector3.zero, camera.localPosition);
				Assert.False(view.IsRunning);
				Assert.True(scene.activeSelf);
			}
			finally
			{
				SyPlayerPrefs.SetString("DomainApp", null);
				server.Stop();
			}
		}
	}
}
