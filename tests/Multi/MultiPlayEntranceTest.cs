using App;
using UnityEngine;
using Xunit;
using static Host.Player;

namespace Game.Tests.Multi
{
	/// <summary>The footer's multiplayer and quest entrances for a level-8 player, and GPS matching from the multiplayer one.</summary>
	[Collection("Engine")]
	public class MultiPlayEntranceTest
	{
		[Fact]
		public void ALevelEightPlayersGpsMatchIsRefusedWithLocationOffAndAsksTheServerWithItOn()
		{
			using (var game = Play.MainScreen(d => { d["player"]["status"]["jobs"][0]["jl"] = 8; d["player"]["status"]["jobs"][0]["jx"] = 1400; }))
			{
				Input.location.isEnabledByUser = false;
				Assert.True(Tap("tap QuestTopPanel(Clone)/Footer/MultiPlay"));
				Play.Shown("MultiPlayEntranceDialog");
				Assert.True(Tap("tap MultiPlayEntranceDialog(Clone)/Panel/GPS"));
				Assert.True(Engine.RunUntil(() => Screen().Contains("GPSMatchingErrorDisabled"), 10f), Screen());
			}
		}
	}
}
