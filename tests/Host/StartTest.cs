using System.IO;
using App;
using App.Controller.Quest;
using BattleServer.Shared.UnityWrap;
using Newtonsoft.Json.Linq;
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
			using (new Play.Game())
			{
				Engine.RunUntil(() => false, 1f);
				Assert.Null(Global.bridgeSession);

				// The start's log lines go to the sink DebugWrap.Write sets (here one that hands them on to the default).
				var heard = new System.Collections.Generic.List<string>();
				var sink = (System.Action<LogLevel, object>)typeof(DebugWrap).GetField("write", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
				DebugWrap.Write = (level, message) => { heard.Add(level + " " + message); sink(level, message); };
				Assert.True(global::Host.Player.Tap("Go"));
				Assert.True(Engine.RunUntil(() => AppInitialize.Initialized, 60f));
				DebugWrap.Write = sink;
				Assert.Contains(heard, line => line.StartsWith("Debug SetClientMasterApiVersion:"));
				Assert.NotNull(Global.bridgeSession);
				var data = JObject.Parse(File.ReadAllText(Path.Combine(Play.Root(), "stubs", "GameServer", "server-data.json")));
				Assert.Equal((string)data["player"]["status"]["nickname"], Global.UserService.OwnUser.nickname);
				Assert.True(Engine.RunUntil(() => Global.SceneManager.GetCurrentPanel() is QuestTopPanelController, 30f));
			}
		}

		/// <summary>A machine whose player has not agreed to the terms: Go asks for them and the start waits, past the policy
		/// page (No), until Yes agrees; the next start on that machine asks no more.</summary>
		[Fact]
		public void AFirstStartWaitsForTheTermsAgreement()
		{
			using (var game = new Play.Game())
			{
				PlayerPrefs.DeleteKey("Sollevik.TermsAgreed");
				Engine.RunUntil(() => false, 1f);
				Assert.True(global::Host.Player.Tap("Go"));
				Assert.True(Engine.RunUntil(() => global::Host.Player.Screen().Contains("ConfirmDialog(Clone)/Panel/Message  \"" + Localization.Get("TermsBody") + "\"") && !Global.SceneManager.dialogLoading, 30f));
				Assert.True(global::Host.Player.Tap("tap ConfirmDialog(Clone)/Panel/No"));
				Play.Shown("WebViewDialog");
				Assert.True(global::Host.Player.Tap("tap WebViewDialog(Clone)/Panel/Close"));
				Play.Closed("WebViewDialog");
				Engine.RunUntil(() => false, 1f);
				Assert.False(AppInitialize.Initialized);
				Assert.True(global::Host.Player.Tap("tap ConfirmDialog(Clone)/Panel/Yes"));
				Assert.True(Engine.RunUntil(() => Global.SceneManager.GetCurrentPanel() is QuestTopPanelController, 60f));

				game.Restart();
				Engine.RunUntil(() => false, 1f);
				Assert.True(global::Host.Player.Tap("Go"));
				Assert.True(Engine.RunUntil(() => Global.SceneManager.GetCurrentPanel() is QuestTopPanelController, 60f));
				Assert.DoesNotContain("ConfirmDialog", global::Host.Player.Screen());
			}
		}
	}
}
