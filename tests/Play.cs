using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using App;
using App.Service;
using App.Controller.Quest;
using App.Util;
using Newtonsoft.Json.Linq;
using Sy;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>What the tests share: the checkout's root, a free port for a stand-in server, the host started against an
	/// in-process server (to the main screen), a coroutine run on frames, the start's network part, fresh battle-server objects.</summary>
	static class Play
	{
		public static string Root()
		{
			string root = AppContext.BaseDirectory;
			while (!Directory.Exists(Path.Combine(root, "src", "Assets"))) root = Path.GetDirectoryName(root);
			return root;
		}

		public static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}
	
		/// <summary>The host (Host.Player.Start, PlayerPrefs in a temp folder) against a stand-in server started in-process
		/// (on server-data.json, or a copy that data edits), on the title or the debug scene named; Dispose stops both and leaves
		/// the engine fresh for the next test.</summary>
		public sealed class Game : IDisposable
		{
			public readonly GameServer.Server Server;
			string run = Path.Combine(Path.GetTempPath(), "play-" + Guid.NewGuid().ToString("N"));

			public Game(Action<JObject> data = null, int port = 0, string scene = "Top")
			{
				Engine.Reset();
				// The battle server objects are built once a process; the reset destroyed those a test outside Game built.
				NewBattleServerObjects();
				Engine.DataPath = Path.Combine(Root(), "src", "Assets");
				AppInitialize.InitializeFields();
				// A fresh scene manager, as a new process has: an earlier test's dialog still loading would block the taps.
				typeof(Global).GetProperty(nameof(Global.SceneManager)).SetValue(null, new SceneManager());
				string file = null;
				if (data != null)
				{
					var edited = JObject.Parse(File.ReadAllText(Path.Combine(Root(), "stubs", "GameServer", "server-data.json")));
					data(edited);
					Directory.CreateDirectory(run);
					File.WriteAllText(file = Path.Combine(run, "server-data.json"), edited.ToString());
				}
				Server = GameServer.Server.Start(port == 0 ? FreePort() : port, file);
				// The config file sdkpellarel.GetText fetches comes from the stand-in server, read afresh as a new process reads it.
				Engine.Hosts["testcdn.config-host.example"] = "127.0.0.1:" + Server.Port;
				sdkpellarel.Appconfig.Clear();
				global::Host.Player.Start(Path.Combine(Root(), "src", "Assets"), run, scene);
				SyPlayerPrefs.SetString("DomainApp", "127.0.0.1:" + Server.Port);
				SyPlayerPrefs.SetString("DomainAsset", "127.0.0.1:" + Server.TlsPort);
				Sollevik.SdkConfig.Config.Domain = "127.0.0.1:" + Server.Port;
				// This machine's player agreed to the terms at an earlier start (a first start asks: tests/Host StartTest).
				Sollevik.Service.GetService<Sollevik.ITermsService>().Agree(terms => { }, error => { });
			}

			/// <summary>The host closed and started again on the same server: on this machine's PlayerPrefs, or on a fresh
			/// machine's (another run folder).</summary>
			public void Restart(bool freshMachine = false)
			{
				Engine.Reset();
				NewBattleServerObjects();
				AppInitialize.InitializeFields();
				if (freshMachine) run = Path.Combine(Path.GetTempPath(), "play-" + Guid.NewGuid().ToString("N"));
				sdkpellarel.Appconfig.Clear();
				global::Host.Player.Start(Path.Combine(Root(), "src", "Assets"), run);
				SyPlayerPrefs.SetString("DomainApp", "127.0.0.1:" + Server.Port);
			}

			public void Dispose()
			{
				// A battle left running goes with its room and its local battle server, as the battle screen's exit does.
				BattleClient.Logic.Room.Instance.Dispose();
				var local = UnityEngine.Object.FindObjectOfType<BattleClient.Logic.LocalBattleServer>();
				if (local != null) UnityEngine.Object.Destroy(local.gameObject);
				Engine.RunUntil(() => false, 0.2f);
				SyPlayerPrefs.SetString("DomainApp", null);
				SyPlayerPrefs.SetString("DomainAsset", null);
				Server.Stop();
				Engine.Reset();
				BattleServer.Shared.Util.Random.SetMock(null);
				// The battle server objects live across scenes and are built once a process; Reset destroyed them.
				NewBattleServerObjects();
				AppInitialize.InitializeFields();
				try { Directory.Delete(run, true); } catch (IOException) { }
			}
		}

		/// <summary>The host started as in Game, then `Go` tapped until the quest top has loaded; the dialogs the start opens
		/// on the way (the day's bonuses) are closed by their Close buttons, as a user taps through them. A server port may be
		/// given, and what runs before `Go` (another player's start).</summary>
		public static Game MainScreen(Action<JObject> data = null, int port = 0, Action beforeGo = null)
		{
			var game = new Game(data, port);
			Engine.RunUntil(() => false, 0.2f);
			beforeGo?.Invoke();
			Assert.True(global::Host.Player.Tap("Go"));
			Assert.True(Engine.RunUntil(() =>
			{
				if (Global.SceneManager.GetCurrentPanel() is QuestTopPanelController top && top.InLoadingProgress) return true;
				string close = global::Host.Player.Screen().Split('\n').Select(l => l.Trim().Split("  ")[0]).FirstOrDefault(l => l.StartsWith("tap ") && l.EndsWith("/Close"));
				if (close != null && !Global.SceneManager.dialogLoading) global::Host.Player.Tap(close);
				return false;
			}, 60f));
			return game;
		}

		/// <summary>The header's option menu, then its button that opens the named dialog.</summary>
		public static void Option(string button)
		{
			Assert.True(global::Host.Player.Tap("tap Header/SideMenu/Table/Option"));
			Shown("OptionDialog");
			Assert.True(global::Host.Player.Tap("tap OptionDialog(Clone)/Panel/" + button));
			Assert.True(Engine.RunUntil(() => Global.SceneManager.CurrentDialog.name != "OptionDialog(Clone)" && !Global.SceneManager.dialogLoading, 10f));
			Engine.RunUntil(() => false, 0.3f);
		}

		/// <summary>The text of the label at that path on the screen ("" when none shows).</summary>
		public static string Label(string path)
		{
			return System.Text.RegularExpressions.Regex.Match(global::Host.Player.Screen(), System.Text.RegularExpressions.Regex.Escape(path) + "  \"(.*)\"").Groups[1].Value;
		}

		/// <summary>Waits until the dialog is on the screen and no dialog loads.</summary>
		public static void Shown(string dialog)
		{
			Assert.True(Engine.RunUntil(() => global::Host.Player.Screen().Contains("dialog " + dialog + "(Clone)") && !Global.SceneManager.dialogLoading, 10f));
		}

		/// <summary>Waits until the dialog has left the screen.</summary>
		public static void Closed(string dialog)
		{
			Assert.True(Engine.RunUntil(() => !global::Host.Player.Screen().Contains("dialog " + dialog + "(Clone)"), 10f));
		}

		/// <summary>Runs a coroutine of the game on frames to its end.</summary>
		public static void Run(IEnumerator routine, float seconds = 30f)
		{
			bool done = false;
			IEnumerator Wrap()
			{
				yield return CoroutineWrapper.BeginCoroutine(routine);
				done = true;
			}
			CoroutineWrapper.BeginCoroutine(Wrap());
			Assert.True(Engine.RunUntil(() => done, seconds));
		}

		/// <summary>The start's network part as AppInitialize runs it: setting, device sign-in, masters, cert, user, worlds.</summary>
		public static IEnumerator StartNetwork()
		{
			yield return CoroutineWrapper.BeginCoroutine(AppInitialize.Setting());
			yield return CoroutineWrapper.BeginCoroutine(App.Service.SollevikBridge.AuthorizationService.RequestAutorizeWithDevice());
			yield return CoroutineWrapper.BeginCoroutine(MasterAssetService.Initialize());
			yield return AppInitialize.InitializeNetwork();
		}

		/// <summary>BattleServerConnectionHandler makes its server objects once a process; the engine's reset between
		/// tests destroys them, so the next Init makes them again.</summary>
		public static void NewBattleServerObjects()
		{
			((IDictionary)typeof(BattleServerConnectionHandler).GetField("dictServer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
		}
	}
}
