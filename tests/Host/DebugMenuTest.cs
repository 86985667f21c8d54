using App;
using UnityEngine;
using Xunit;
using static Host.Player;

namespace Game.Tests.Host
{
	/// <summary>The debug menu (DebugGUI, made by the title) through the host's GUI lines, against the stand-in server.</summary>
	[Collection("Engine")]
	public class DebugMenuTest
	{
		[Fact]
		public void TheMenuOpensItsUserItemAndAddOrbAddsAnOrbOnTheServer()
		{
			using (Play.MainScreen())
			{
				int orbs = Global.UserService.OwnUser.orb;
				Assert.True(Tap("ToggleMenu"));
				Assert.True(Engine.RunUntil(() => Screen().Contains("  gui User\n"), 5f));
				Assert.True(Tap("gui User"));
				Assert.True(Engine.RunUntil(() => Screen().Contains("  gui Add Orb\n"), 5f));
				Assert.True(Tap("gui Add Orb"));
				// The item refetches the player from the server after its /debug/addbonus.
				Assert.True(Engine.RunUntil(() => Global.UserService.OwnUser.orb == orbs + 1, 10f));
			}
		}
	}
}
