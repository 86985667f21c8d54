// The player's console: loads "Top", runs frames at 30 a second and passes each typed line on as a tap.
using System;
using System.Collections.Concurrent;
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
			Player.Start(Path.Combine(root, "src", "Assets"), Path.Combine(root, "host", "run"));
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
