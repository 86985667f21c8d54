using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

namespace Game.Tests.Multi
{
	/// <summary>Player B: a host process of its own (`dotnet Host.dll --run DIR --server ... --location ...`, PlayerPrefs that
	/// take rooms to the relay and hold the terms agreed at an earlier start) against the test's server, fed tap lines on its standard input. While the test waits on it,
	/// player A's frames (this process) run.</summary>
	sealed class SecondPlayer : IDisposable
	{
		readonly Process process;
		readonly StringBuilder output = new StringBuilder();
		readonly string run = Path.Combine(Path.GetTempPath(), "play-" + Guid.NewGuid().ToString("N"));

		public SecondPlayer(int port)
		{
			Directory.CreateDirectory(run);
			File.WriteAllText(Path.Combine(run, "PlayerPrefs.json"), "{\"SyPlayerPrefs\":\"{\\\"BattleServer\\\":\\\"relay\\\"}\",\"Sollevik.TermsAgreed\":1}");
			var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
			foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Host.dll"), "--run", run, "--server", "127.0.0.1:" + port, "--location", "35.6,139.7" })
				start.ArgumentList.Add(arg);
			process = Process.Start(start);
			process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
			process.BeginOutputReadLine();
		}

		public void Tap(string line)
		{
			process.StandardInput.WriteLine(line);
		}

		/// <summary>Asks for B's screen each half second until a screen holds the text; meanwhile each button on it whose line
		/// ends so is tapped (the results' Next).</summary>
		public void Until(string text, float seconds = 30f, string tapping = null)
		{
			Assert.True(Engine.RunUntil(() =>
			{
				if (!(Screen() is string screen)) return false;
				if (tapping != null && Array.Find(screen.Split('\n'), l => l.Trim().StartsWith("tap ") && l.EndsWith(tapping)) is string line) Tap(line.Trim());
				return screen.Contains(text);
			}, seconds), "B: " + text + "\n" + last);
		}

		string last = "";
		int mark;
		DateTime asked = DateTime.Now;

		/// <summary>Each half second B's screen (what it printed since the last `screen` line sent), asked for again; else null.</summary>
		string Screen()
		{
			if (DateTime.Now - asked < TimeSpan.FromSeconds(0.5)) return null;
			lock (output)
			{
				last = output.ToString(mark, output.Length - mark);
				mark = output.Length;
			}
			asked = DateTime.Now;
			Tap("screen");
			return last;
		}

		/// <summary>`Go` once the title stands (some seconds after the start), then B's start dialogs closed by their Close
		/// buttons, until its quest top stands alone.</summary>
		public void MainScreen()
		{
			var started = DateTime.Now;
			int calm = 0;
			Assert.True(Engine.RunUntil(() =>
			{
				if (!(Screen() is string screen)) return false;
				if (screen.Contains("tap TopPanel/Panel/Go") && DateTime.Now - started > TimeSpan.FromSeconds(4)) Tap("Go");
				var close = screen.Split('\n').Select(l => l.Trim().Split("  ")[0]).FirstOrDefault(l => l.StartsWith("tap ") && l.EndsWith("/Close"));
				if (close != null) Tap(close);
				// The start's dialogs open one after another: the quest top stands alone on three screens running.
				calm = screen.Contains("panel QuestTopPanel") && close == null ? calm + 1 : 0;
				return calm == 3;
			}, 60f), "B: " + last);
		}

		public void Dispose()
		{
			try { process.StandardInput.Close(); } catch (IOException) { }
			if (!process.WaitForExit(3000)) process.Kill();
			try { Directory.Delete(run, true); } catch (IOException) { }
		}
	}
}
