using System.Linq;
using App;
using BattleClient.Logic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Host.Player;

namespace Game.Tests.Events
{
	/// <summary>The event, the labyrinth and the guild raid, from the main screen by taps.</summary>
	[Collection("Engine")]
	public class EventsTest
	{
		static void Until(System.Func<bool> done, float seconds = 15f)
		{
			Assert.True(Engine.RunUntil(done, seconds), Screen());
		}

		/// <summary>Three helpers chosen on the open helper list, then its Quest: the battle screen, in the quest.</summary>
		static void HelpersAndQuest()
		{
			Play.Shown("HelperListDialog");
			for (int i = 0; i < 3; i++) Assert.True(Tap("tap HelperListDialog(Clone)/Panel/Helpers/Grid/List0000000000" + i + "/Select"));
			Assert.True(Tap("tap HelperListDialog(Clone)/Panel/Quest"));
			InBattle();
		}

		static void InBattle()
		{
			Until(() => Global.SceneManager.GetCurrentPanel() is App.Controller.Quest.QuestProcessController && Room.Instance.IsInQuest, 60f);
		}

		static void FirstWave()
		{
			Until(() => Screen().Contains("QuestProcessPanel(Clone)/HUD/BattleStart(Clone)/Count  \"1/2\""), 30f);
		}

		/// <summary>The battle's auto attack once its first wave has begun, then each result dialog's Next as it shows, until done.</summary>
		static void WinUntil(System.Func<bool> done)
		{
			FirstWave();
			Assert.True(Tap("tap QuestProcessPanel(Clone)/HUD/Commands/AutoAttack"));
			Until(() =>
			{
				string next = Screen().Split('\n').Select(l => l.Trim().Split("  ")[0]).FirstOrDefault(l => l.StartsWith("tap ") && l.EndsWith("/Panel/Next"));
				if (next != null) Tap(next);
				return done();
			}, 60f);
		}

		[Fact]
		public void TheHeadersEventIconOpensTheEventWhoseRewardAndFriendMaxStepsLeadToItsPage()
		{
			using (var game = Play.MainScreen())
			{
				Assert.True(Tap("tap Header/SideMenu/Table/Event"));
				Until(() => Screen().Contains("EventPanel(Clone)/View/RewardDialog/Item/Label  \"500Lupi\""));
				Assert.True(Tap("tap EventPanel(Clone)/View/RewardDialog"));
				Play.Shown("EventConfirmDialog");
				Assert.Contains("EventFriendMaxTitle", Screen());
				Assert.True(Tap("tap EventConfirmDialog(Clone)/Panel/Close"));
				Until(() => Screen().Contains("tap EventPanel(Clone)/Return"));
				Assert.NotNull(Object.FindObjectOfType<UniWebView>());
				Assert.True(Tap("tap EventPanel(Clone)/Return"));
				Until(() => Screen().Contains("panel QuestTopPanel(Clone)"));
			}
		}

		[Fact]
		public void ALabyrinthFloorsBattleFromTheQuestEntranceStartsOnTheLocalBattleServerAndItsWinClearsTheFloor()
		{
			using (var game = Play.MainScreen())
			{
				// The main screen's loading ends first: a panel asked for while it loads is not loaded.
				Engine.RunUntil(() => false, 2f);
				Assert.True(Tap("tap Footer/Quest"));
				Play.Shown("QuestEntranceDialog");
				Assert.True(Tap("tap QuestEntranceDialog(Clone)/Panel/Labyrinth/Enabled"));
				Until(() => Screen().Contains("tap LabyrinthTopPanel(Clone)/Canvas/Floors/Content/LabyrinthFloor(Clone)/Open") && Screen().Contains("tap LabyrinthTopPanel(Clone)/Canvas/Area/Stages/Stage0"));
				Assert.True(Tap("tap Canvas/Area/Stages/Stage0"));
				HelpersAndQuest();
				Assert.Equal(5000001, Room.Instance.StageId);
				// The floor's battle fought to its win, the result's dialogs tapped through: back on the labyrinth, the
				// floor's stage cleared and with it the floor.
				WinUntil(() => Global.SceneManager.GetCurrentPanel() is App.Controller.Quest.LabyrinthTopPanelController && Screen().Contains("tap LabyrinthTopPanel(Clone)/Canvas/Area/Stages/Stage0"));
				Assert.Equal(App.Model.Quest.LabyrinthStage.Status.cleared, Global.QuestService.labyrinth.areas[0].stages[0].status);
				Assert.Equal(App.Model.Quest.LabyrinthArea.Status.clear, Global.QuestService.labyrinth.areas[0].status);
			}
		}

		/// <summary>The world map's guild event button, the raid's area and its Enter: the area's battle, on the local battle server.</summary>
		static void EnterTheRaid()
		{
			Assert.True(Tap("tap Footer/WorldMap"));
			Play.Shown("StageSelectDialog");
			// The map takes taps once its own loading has ended.
			Engine.RunUntil(() => false, 1f);
			Assert.True(Tap("tap WorldMapDialog(Clone)/Left/GuildEvent"));
			Until(() => Screen().Contains("tap GuildEventTopPanel(Clone)/Areas/Area(Clone)/Button"));
			Assert.Equal("Raid Cave", Object.FindObjectOfType<GuildEventAreaController>().area_info.name);
			Assert.True(Tap("tap GuildEventTopPanel(Clone)/Areas/Area(Clone)/Button"));
			Assert.Contains("tap GuildEventTopPanel(Clone)/Popup/Enter", Screen());
			Assert.True(Tap("tap GuildEventTopPanel(Clone)/Popup/Enter"));
			InBattle();
			Assert.Equal(4000001, Room.Instance.StageId);
		}

		/// <summary>The main screen loaded as after the start, its offerwall closed.</summary>
		static void Home()
		{
			Until(() =>
			{
				if (!Global.SceneManager.dialogLoading) Tap("tap OfferwallDialog(Clone)/Panel/Close");
				return Global.SceneManager.GetCurrentPanel() is App.Controller.Quest.QuestTopPanelController top && top.InLoadingProgress;
			}, 30f);
		}

		/// <summary>Stage 1 (row is its place on the stage list) with three helpers: the battle screen, in the quest.</summary>
		static void EnterStageOne(string row)
		{
			Assert.True(Tap("tap Footer/WorldMap"));
			Until(() => Screen().Contains("tap StageSelectDialog(Clone)/Panel/Stages/Grid/" + row + "/Battle/Go"));
			Engine.RunUntil(() => false, 1f);
			Assert.True(Tap("tap StageSelectDialog(Clone)/Panel/Stages/Grid/" + row + "/Battle/Go"));
			HelpersAndQuest();
			Assert.Equal(1, Room.Instance.StageId);
		}

		[Fact]
		public void AGuildMemberGivesUpTheGuildRaidsBattleThenWinsTheNextQuestThenWinsTheRaidsBattleAndFromItsLobbyGoesHomeWhereTheNextQuestEnters()
		{
			using (var game = Play.MainScreen(d =>
			{
				// A guild raid (a maze event) in session, and the player a member of the first guild.
				var raid = (JObject)d["features"][1].DeepClone();
				raid["id"] = 4;
				raid["sub_type"] = "maze";
				((JArray)d["features"]).Add(raid);
				d["guild"] = d["guilds"][0].DeepClone();
			}))
			{
				Engine.RunUntil(() => false, 2f);
				EnterTheRaid();
				// Once the first wave has begun, the battle menu's give-up and its confirmation go home, the room disposed.
				FirstWave();
				Assert.True(Tap("tap BattleMenu/Open"));
				Assert.True(Tap("tap BattleMenu/Window/GiveUp/Enabled"));
				Play.Shown("ConfirmDialog");
				Assert.True(Tap("tap ConfirmDialog(Clone)/Panel/Yes"));
				Home();
				// The next single quest, stage 1 with three helpers, enters at its first Quest tap and is won.
				EnterStageOne("List00000000001");
				WinUntil(() => Global.SceneManager.GetCurrentPanel() is App.Controller.Quest.QuestTopPanelController top && top.InLoadingProgress);
				Assert.True(App.Model.Quest.World.IsCleard(1));
				// The server counts it, and the raid's give-up not, as /user/get reads back.
				Play.Run(Global.UserService.RequestOwnUser(true));
				Assert.Equal(1, Global.UserService.OwnUser.privacyData.quest_clear_num);
				// The raid again: the battle won, its result's dialogs tapped through: back in the raid's lobby, whose BackToMyPage goes home.
				EnterTheRaid();
				WinUntil(() => Global.SceneManager.GetCurrentPanel() is App.Controller.Quest.QuestLobbyPanelController lobby && lobby.InLoadingProgress);
				Assert.True(Tap("tap QuestLobbyPanel(Clone)/UI/Buttons/BackToMyPage/Enabled"));
				Home();
				// The next single quest, stage 1 (cleared, now the list's second row), enters at its first Quest tap.
				EnterStageOne("List00000000002");
			}
		}
	}
}
