using App;
using UnityEngine;
using Xunit;
using static Host.Player;

namespace Game.Tests.Multi
{
	/// <summary>GPS matching from the footer's multiplayer entrance for a level-8 player, with the location service off (PartyTest has it on).</summary>
	[Collection("Engine")]
	public class MultiPlayEntranceTest
	{
		[Fact]
		public void ALevelEightPlayersGpsMatchIsRefusedWithLocationOff()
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
