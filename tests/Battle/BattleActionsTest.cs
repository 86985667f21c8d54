using System;
using System.Linq;
using App;
using App.Controller.Quest;
using BattleClient.Logic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Host.Player;

namespace Game.Tests.Battle
{
	/// <summary>
	/// What the player does in a running battle, by taps on the battle screen's HUD (QuestProcessPanel) from the main
	/// screen, in the guild raid's area battle: the player fights alone in a closed room on the local battle server
	/// (stage 1 takes three helpers, who fell its first wave before the player's commands open, and a single quest shows
	/// no speed button).
	/// </summary>
	[Collection("Engine")]
	public class BattleActionsTest
	{
		/// <summary>A level-8 guild member with the guild raid in session, on the main screen.</summary>
		static Play.Game RaidMember(Action<JObject> more = null)
		{
			return Play.MainScreen(d =>
			{
				more?.Invoke(d);
				var raid = (JObject)d["features"][1].DeepClone();
				raid["id"] = 4;
				raid["sub_type"] = "maze";
				((JArray)d["features"]).Add(raid);
				d["guild"] = d["guilds"][0].DeepClone();
				d["player"]["status"]["jobs"][0]["jl"] = 8;
				d["player"]["status"]["jobs"][0]["jx"] = 1400;
			});
		}

		/// <summary>The world map's guild event, its area and Enter, until the player's commands open in the first wave.</summary>
		static void EnterRaidBattle()
		{
			Engine.RunUntil(() => false, 2f);
			Assert.True(Tap("tap Footer/WorldMap"));
			Play.Shown("StageSelectDialog");
			Engine.RunUntil(() => false, 1f);
			Assert.True(Tap("tap WorldMapDialog(Clone)/Left/GuildEvent"));
			Assert.True(Engine.RunUntil(() => Screen().Contains("tap GuildEventTopPanel(Clone)/Areas/Area(Clone)/Button"), 30f), Screen());
			Assert.True(Tap("tap GuildEventTopPanel(Clone)/Areas/Area(Clone)/Button"));
			Assert.True(Tap("tap GuildEventTopPanel(Clone)/Popup/Enter"));
			QuestProcessController battle = null;
			Assert.True(Engine.RunUntil(() => (battle = Global.SceneManager.GetCurrentPanel() as QuestProcessController) != null && Room.Instance.PlayerBattleCharacter != null && battle.CommandMenuView.CanUseSkill, 60f), Screen());
		}

		[Fact]
		public void TheSpeedButtonSetsTheClientsTimeScaleAndTheServerRoomsSpeed()
		{
			using (RaidMember())
			{
				EnterRaidBattle();
				Assert.True(Tap("tap QuestProcessPanel(Clone)/HUD/Speed"));
				Assert.True(Engine.RunUntil(() => Time.timeScale == 1.5f, 10f));

				var serverRoom = UnityEngine.Object.FindObjectOfType<LocalBattleServer>().ServerRoom;
				var speed = typeof(BattleServer.Logic.Room).GetField("timeScale", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				Assert.Equal(1.5f, (float)speed.GetValue(serverRoom));
			}
		}

		[Fact]
		public void AMultiLinkPointTheAttacksBirthIsSwipedOnAndReachesItsTaker()
		{
			using (RaidMember(d =>
			{
				// Two more waves of two slimes before the boss: the fight lasts past the point's birth.
				var waves = (JArray)d["stages"].First(s => (int)s["stage_id"] == 4000001)["waves"];
				waves.Insert(1, waves[0].DeepClone());
				waves.Insert(1, waves[0].DeepClone());
				for (int i = 0; i < waves.Count; i++) waves[i]["wave_id"] = i + 1;
			}))
			{
				EnterRaidBattle();
				var room = Room.Instance;
				int uid = room.PlayerBattleCharacter.Model.Param.UserID;
				bool passed = false;
				room.OnPassPlasma += (from, to, isAnimation, skillIds) => passed = from.Model.Param.UserID == uid;
				// After a tap on the attack icon the player's attacks go on; they charge the multi-link gauge.
				Assert.True(Tap("tap QuestProcessPanel(Clone)/HUD/Commands/AutoAttack"));
				Assert.True(Engine.RunUntil(() => room.PlayerBattleCharacter.Model.MyPlasma != null, 20f), Screen());
				var plasma = room.PlayerBattleCharacter.Model.MyPlasma;

				// Alone in the party, the point goes to the player.
				Assert.True(Tap("swipe QuestProcessPanel(Clone)/HUD/MultiLinkPass up"));
				Assert.True(Engine.RunUntil(() => passed, 10f));
				Assert.Contains(plasma, room.FindFromUserID(uid).Model.PlasmaList);
			}
		}
	}
}
