// The player's console: `[SCENE] [--run DIR] [--server HOST:PORT] [--asset HOST:PORT] [--host NAME=HOST:PORT] [--location LAT,LON]`. Loads "Top", or the debug
// scene of the behaviour SCENE names (e.g. CalcOrbTest), keeps PlayerPrefs in DIR (host/run), points the client at the
// server and the asset server given, resolves the host NAME to HOST:PORT, turns the device's location service on at LAT,LON, runs frames at 30 a second and passes each typed line
// on as a tap.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Host
{
	static class Program
	{
		static void Main(string[] args)
		{
			string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
			string run = Path.Combine(root, "host", "run"), server = null, asset = null, scene = "Top";
			for (int i = 0; i < args.Length; i++)
				if (args[i] == "--run" && i + 1 < args.Length) run = Path.GetFullPath(args[++i]);
				else if (args[i] == "--server" && i + 1 < args.Length) server = args[++i];
				else if (args[i] == "--asset" && i + 1 < args.Length) asset = args[++i];
				else if (args[i] == "--host" && i + 1 < args.Length) Engine.Hosts[args[++i].Split('=')[0]] = args[i].Split('=')[1];
				else if (args[i] == "--location" && i + 1 < args.Length)
				{
					string[] at = args[++i].Split(',');
					Input.location.isEnabledByUser = true;
					Input.location.lastData = new LocationInfo { latitude = float.Parse(at[0], CultureInfo.InvariantCulture), longitude = float.Parse(at[1], CultureInfo.InvariantCulture) };
				}
				else if (i == 0) scene = args[i];
			Player.Start(Path.Combine(root, "src", "Assets"), run, scene);
			if (server != null) Sy.SyPlayerPrefs.SetString("DomainApp", server);
			if (server != null) Sollevik.SdkConfig.Config.Domain = server;
			if (asset != null) Sy.SyPlayerPrefs.SetString("DomainAsset", asset);
			var taps = new BlockingCollection<string>();
			new Thread(() => { string line; while ((line = Console.ReadLine()) != null) taps.Add(line.Trim()); taps.CompleteAdding(); }) { IsBackground = true }.Start();
			while (!Engine.QuitRequested && !taps.IsCompleted)
			{
				Engine.Frame(1f / 30f);
				while (taps.TryTake(out string tap)) if (tap.Length > 0 && !Player.Tap(tap)) Console.WriteLine("host: nothing takes " + tap);
				Thread.Sleep(33);
			}
			Engine.Quit();
		}
	}
}
