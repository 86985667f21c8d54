using App;
using App.Controller.Quest;
using UnityEngine;
using Xunit;
using static Host.Player;

namespace Game.Tests.Multi
{
	/// <summary>A level-8 player's party lobby, opened from the multiplayer entrance.</summary>
	[Collection("Engine")]
	public class LobbyTest
	{
		[Fact]
		public void APartyLobbyOpensFromTheMultiplayerEntrance()
		{
			using (var game = Play.MainScreen(d => { d["player"]["status"]["jobs"][0]["jl"] = 8; d["player"]["status"]["jobs"][0]["jx"] = 1400; }))
			{
				// The main screen's own loading (its avatars) ends first; a tap meanwhile loses the lobby to it.
				Engine.RunUntil(() => false, 2f);
				Assert.True(Tap("tap QuestTopPanel(Clone)/Footer/MultiPlay"));
				Play.Shown("MultiPlayEntranceDialog");
				Assert.True(Tap("tap MultiPlayEntranceDialog(Clone)/Panel/Party"));
				Assert.True(Engine.RunUntil(() => Screen().Contains("QuestLobbyPanel(Clone)/UI/QuestTitle/Title  \"QuestLobbyLabelNotSelectedStage\""), 20f), Screen());
			}
		}
	}
}
