using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using App;
using App.Service;
using App.Util;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>What the tests share: the checkout's root, a free port for a stand-in server, a coroutine run on frames,
	/// the start's network part, fresh battle-server objects.</summary>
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
