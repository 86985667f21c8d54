using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using App;
using App.Controller;
using App.Model.Master;
using App.Service;
using App.Util;
using BattleClient.Logic;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Model;
using Newtonsoft.Json.Linq;
using Sy;
using UnityEngine;
using Xunit;

namespace Game.Tests.Quest
{
	/// <summary>
	/// The quest screen's jobs as their controllers run them: the same service requests with the same
	/// arguments, on frames, against the stand-in game server started in-process, after the start's
	/// sign-in, masters and own user.
	/// </summary>
	[Collection("Engine")]
	public class QuestJobsTest
	{
		static JObject Data()
		{
			return JObject.Parse(File.ReadAllText(Path.Combine(Play.Root(), "stubs", "GameServer", "server-data.json")));
		}

		/// <summary>A line typed into host/: it must reach its object; then frames run a while.</summary>
		static void Tap(string line)
		{
			Assert.True(global::Host.Player.Tap(line), line);
			Engine.RunUntil(() => false, 0.5f);
		}

		static void Until(Func<bool> done, float seconds = 30f)
		{
			Assert.True(Engine.RunUntil(done, seconds), global::Host.Player.Screen());
		}

		/// <summary>Taps again each half second, as a player does through a story, until done.</summary>
		static void TapUntil(string line, Func<bool> done)
		{
			for (int i = 0; i < 20 && !done(); i++) Tap(line);
			Assert.True(done(), global::Host.Player.Screen());
		}

		static bool Shows(string text)
		{
			return global::Host.Player.Screen().Contains(text);
		}

		/// <summary>From the main screen: the world map opens the latest world's stage select.</summary>
		static void OpenStageSelect()
		{
			Tap("tap Footer/WorldMap");
			Until(() => Global.SceneManager.FindDialog(SceneManager.Prefabs.StageSelectDialog) is DialogController d && d.gameObject.activeSelf);
		}

		[Fact]
		public void AStoryStagePlaysItsScriptToItsEndAndItsFirstClearRewardGoesToThePlayer()
		{
			// The Fighter at its top level, the Mage its sub job at level 1 with 20 exp.
			using (Play.MainScreen(d =>
			{
				var jobs = (JArray)d["player"]["status"]["jobs"];
				var sub = (JObject)jobs[0].DeepClone();
				jobs[0]["jl"] = 50;
				sub["ji"] = 2;
				sub["jx"] = 20;
				jobs.Add(sub);
				d["player"]["status"]["sub_job_id"] = 2;
			}))
			{
				// The main screen shows the exp the sub job still needs: the masters' Mage level 2 at 50.
				Assert.Equal("30", Play.Label("Header/SubNeedExp"));
				OpenStageSelect();
				var user = Global.UserService.OwnUser;
				int orbs = int.Parse(Play.Label("Header/Orb")), exp = user.CurrentJob.exp;
				// The stages are listed newest first: the story stage (3), then stage 1.
				Tap("tap StageSelectDialog(Clone)/Panel/Stages/Grid/List00000000000/Story/Go");
				Until(() => Shows("A cold wind runs over the plain."));
				TapUntil("tap ScnarioView(Clone)", () => Shows("The ground shakes!"));
				// Its end is /quest/exitscenario: the stage's reward, shown once, and the stage is cleared.
				TapUntil("tap ScnarioView(Clone)", () => !Global.ScenarioManager.IsRunning);
				Until(() => Global.SceneManager.DialogIsActive(SceneManager.Prefabs.FirstClearRewardDialog));
				var data = Data()["stages"].First(st => (int)st["stage_id"] == 3);
				// The dialog shows the exp, lupi and treasure won.
				Assert.Equal((string)data["exp"], Play.Label("FirstClearRewardDialog(Clone)/Panel/Exp"));
				Assert.Equal((string)data["lupi"], Play.Label("FirstClearRewardDialog(Clone)/Panel/Lupi"));
				Assert.Equal("Orb", Play.Label("FirstClearRewardDialog(Clone)/Panel/Items/List/List00000000000/Name"));
				// The header under it shows the orbs won.
				Assert.Equal((orbs + (int)data["first_clear_reward"][0]["content"]["quantity"]).ToString(), Play.Label("Header/Orb"));
				Assert.Equal(exp + (int)data["exp"], Global.UserService.OwnUser.CurrentJob.exp);
				Tap("tap FirstClearRewardDialog(Clone)/Panel/Close");
				// The worlds are asked for again once the reward is closed.
				Until(() => App.Model.Quest.World.IsCleard(3));
				Tap("tap WorldMapDialog(Clone)/Top/Close");
				Until(() => !Global.SceneManager.DialogIsActive(SceneManager.Prefabs.WorldMapDialog));
				Assert.IsType<App.Controller.Quest.QuestTopPanelController>(Global.SceneManager.GetCurrentPanel());
			}
		}

		[Fact]
		public void AWorldAStageAndThreeHelpersPickedStartTheBattleWithThemAndSpendTheStagesAp()
		{
			using (Play.MainScreen())
			{
				OpenStageSelect();
				// The stage's info lists the monsters of its waves, each once.
				Tap("tap StageSelectDialog(Clone)/Panel/Stages/Grid/List00000000001/Battle/Info");
				Until(() => Shows("1-1 Meadow Path"));
				var data = Data();
				var monsters = data["stages"][0]["waves"].SelectMany(w => w["monsters"])
					.Select(m => (int)data["monster_levels"].First(l => (int)l["monster_level_id"] == (int)m["monster_level_id"])["monster_id"]).Distinct();
				Assert.Equal(monsters.OrderBy(id => id), Global.QuestService.stageInfo.monsterIds.OrderBy(id => id));
				Tap("tap StageInfoDialog(Clone)/Panel/Close");
				int ap = Global.UserService.OwnUser.GetCurrentAp(HttpClient.ServerTimeNow);
				Tap("tap StageSelectDialog(Clone)/Panel/Stages/Grid/List00000000001/Battle/Go");
				Until(() => Global.SceneManager.DialogIsActive(SceneManager.Prefabs.HelperListDialog) && Shows("Wanderer"));
				// The helper rows are the other users in the server's order; the stage has three slots.
				var helpers = data["others"].Select(o => (int)o["status"]["cid"]).Take(3).ToArray();
				for (int i = 0; i < helpers.Length; i++)
				{
					Tap("tap HelperListDialog(Clone)/Panel/Helpers/Grid/List0000000000" + i + "/Select");
				}
				Tap("tap HelperListDialog(Clone)/Panel/Quest");
				// The local battle server enters the quest on the server; the battle screen shows the party.
				Until(() => Global.SceneManager.GetCurrentPanel() is App.Controller.Quest.QuestProcessController && Shows("1-1 Meadow Path"), 60f);
				Assert.Equal(helpers.OrderBy(c => c), Room.Instance.Users.Values.Select(u => u.status.cid).Where(c => c != Global.UserService.OwnUser.cid).OrderBy(c => c));
				Until(() => Shows("Wanderer"));
				Play.Run(Global.UserService.RequestOwnUser(true));
				var stage = MasterCacher<StageCacher, Stage>.Instance().FindFromID(1);
				Assert.Equal(ap - stage.ap, Global.UserService.OwnUser.GetCurrentAp(HttpClient.ServerTimeNow));
			}
		}

		[Fact]
		public void ANewPlayersMainScreenTutorialBattleIsEnteredThroughTheTutorialAndFoughtToItsReward()
		{
			// A player whose character is made: the main screen's tutorial step (2) is left.
			using (Play.MainScreen(d => d["player"]["progress_ids"] = new JArray(2)))
			{
				Until(() => Shows("Your first battle."));
				// The header shows the orbs held.
				int orbs = int.Parse(Play.Label("Header/Orb"));
				Assert.Equal(2, App.Util.TutorialManager.Instance.CurrentProgressId);
				// <gototutorialbattle 1> selects stage 1: its helpers, then the battle entered by /tutorial/enter.
				TapUntil("tap TutorialMessageWindow(Clone)", () => Global.SceneManager.DialogIsActive(SceneManager.Prefabs.HelperListDialog) && Shows("Wanderer"));
				for (int i = 0; i < 3; i++)
				{
					Tap("tap HelperListDialog(Clone)/Panel/Helpers/Grid/List0000000000" + i + "/Select");
				}
				Tap("tap HelperListDialog(Clone)/Panel/Quest");
				Until(() => Global.SceneManager.GetCurrentPanel() is App.Controller.Quest.QuestProcessController && Room.Instance.QuestID != 0, 60f);
				Assert.True(App.Util.TutorialManager.Instance.BattleTutorialEnabled);
				Assert.True(BattleServerConnectionHandler.LocalBattleServer.TutorialEnabled);
				Assert.Equal(1, Room.Instance.StageId);
				// The battle is fought; its win ends the tutorial step and asks /tutorial/reward, whose orbs the reward shows.
				for (int i = 0; i < 60 && !Shows("dialog Reward (QuestRewardDialogController)"); i++)
				{
					// Each tap is one attack of the player's.
					Tap("tap QuestProcessPanel(Clone)/HUD/Commands/AutoAttack");
				}
				Until(() => Shows("dialog Reward (QuestRewardDialogController)"));
				Assert.False(App.Util.TutorialManager.Instance.BattleTutorialEnabled);
				Assert.Equal("Orb", Play.Label("Reward/ClearReward/Items/List/List00000000000/Name"));
				TapUntil("tap Reward/Panel/Next", () => !Shows("dialog Reward "));
				Until(() => Global.SceneManager.GetCurrentPanel() is App.Controller.Quest.QuestTopPanelController, 60f);
				// Back on the main screen, the header shows them.
				Until(() => Play.Label("Header/Orb") == (orbs + (int)Data()["tutorials"].First(t => (int)t["progress_id"] == 2)["rewards"][0]["content"]["quantity"]).ToString());
				Assert.Equal(0, Global.UserService.questId);
				App.Util.TutorialManager.Instance.InitCurrentTutorial();
			}
		}
	}
}
