using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using App;
using App.Service;
using App.Controller.Quest;
using App.Util;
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
	
		/// <summary>The host (Host.Player.Start, PlayerPrefs in a temp folder) against a stand-in server started in-process;
		/// Dispose stops both and leaves the engine fresh for the next test.</summary>
		public sealed class Game : IDisposable
		{
			public readonly GameServer.Server Server;
			readonly string run = Path.Combine(Path.GetTempPath(), "play-" + Guid.NewGuid().ToString("N"));

			public Game()
			{
				Engine.Reset();
				Engine.DataPath = Path.Combine(Root(), "src", "Assets");
				AppInitialize.InitializeFields();
				Server = GameServer.Server.Start(FreePort());
				global::Host.Player.Start(Path.Combine(Root(), "src", "Assets"), run);
				SyPlayerPrefs.SetString("DomainApp", "127.0.0.1:" + Server.Port);
			}

			public void Dispose()
			{
				SyPlayerPrefs.SetString("DomainApp", null);
				Server.Stop();
				Engine.Reset();
				// The battle server objects live across scenes and are built once a process; Reset destroyed them.
				NewBattleServerObjects();
				AppInitialize.InitializeFields();
				try { Directory.Delete(run, true); } catch (IOException) { }
			}
		}

		/// <summary>The host started as in Game, then `Go` tapped until the quest top is the current panel.</summary>
		public static Game MainScreen()
		{
			var game = new Game();
			Engine.RunUntil(() => false, 0.2f);
			Assert.True(global::Host.Player.Tap("Go"));
			Assert.True(Engine.RunUntil(() => Global.SceneManager.GetCurrentPanel() is QuestTopPanelController, 60f));
			return game;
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
