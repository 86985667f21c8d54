using System.Linq;
using App;
using UnityEngine;
using Xunit;
using static Host.Player;

namespace Game.Tests.Host
{
	/// <summary>The host's tap lines on the shipped prefabs: a tap on one row of several, the debug menu's gui lines.</summary>
	[Collection("Engine")]
	public class TapTest
	{
		[Fact]
		public void ATapOnOneBannerRowRunsItsHandlerForThatRowAlone()
		{
			// The row's UIButtonAnimation sends itself to QuestTopPanelController.OnClickBanner, whose IEnumerator opens the page.
			using (Play.MainScreen(data => data["features"][0]["banner_url"] = "https://example.com/banner/1"))
			{
				// The banner strip's rows: the feature, and its copies before and after it for the carousel.
				Assert.True(Tap("tap Grid/List00000000000[1]"));
				Engine.RunUntil(() => false, 0.2f);
				Assert.Equal(new[] { "https://example.com/banner/1" }, Engine.OpenedUrls.ToArray());
			}
		}

		[Fact]
		public void TheDebugMenuOpensItsUserItemAndAddOrbAddsAnOrbOnTheServer()
		{
			using (Play.MainScreen())
			{
				int orbs = int.Parse(Play.Label("Header/Orb"));
				Assert.True(Tap("ToggleMenu"));
				Assert.True(Engine.RunUntil(() => Screen().Contains("  gui User\n"), 5f));
				Assert.True(Tap("gui User"));
				Assert.True(Engine.RunUntil(() => Screen().Contains("  gui Add Orb\n"), 5f));
				Assert.True(Tap("gui Add Orb"));
				// The item refetches the player from the server after its /debug/addbonus; the header shows the orb added.
				Assert.True(Engine.RunUntil(() => Play.Label("Header/Orb") == (orbs + 1).ToString(), 10f));
			}
		}
	}
}
