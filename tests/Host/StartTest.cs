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
	}
}
