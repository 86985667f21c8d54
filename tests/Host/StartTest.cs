using System.IO;
using App;
using App.Controller.Quest;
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

				Assert.True(global::Host.Player.Tap("Go"));
				Assert.True(Engine.RunUntil(() => AppInitialize.Initialized, 60f));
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
