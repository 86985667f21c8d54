using System;
using System.Linq;
using App;
using App.Controller.Quest;
using App.Util;
using BattleClient.Logic;
using UnityEngine;
using Xunit;

namespace Game.Tests.Quest
{
	/// <summary>
	/// A battle played from the main screen by the host's tap lines: stage 1 with three helpers, fought on the
	/// local battle server, to its result screens and back, given up from the battle menu, or continued for orbs after
	/// the menu's revive item has brought back a fallen helper.
	/// </summary>
	[Collection("Engine")]
	public class QuestBattleTest
	{
		static App.Model.User User { get { return Global.UserService.OwnUser; } }

		static void Tap(string line)
		{
			Assert.True(global::Host.Player.Tap(line), line);
			Engine.RunUntil(() => false, 0.5f);
		}

		static void Until(Func<bool> done, float seconds = 30f)
		{
			Assert.True(Engine.RunUntil(done, seconds), global::Host.Player.Screen());
		}

		static bool Shows(string text)
		{
			return global::Host.Player.Screen().Contains(text);
		}

		/// <summary>A result dialog's Next: on the reward a first tap in its pop-in only skips it, and a second goes on; the
		/// friend dialog takes it once its Next has faded in.</summary>
		static void Next(string dialog)
		{
			if (dialog == "Friend")
			{
				Engine.RunUntil(() => false, 0.5f);
			}
			Tap("tap " + dialog + "/Panel/Next");
			Engine.RunUntil(() => false, 1f);
			if (dialog == "Reward" && Shows("dialog Reward "))
			{
				Tap("tap Reward/Panel/Next");
			}
		}

		/// <summary>The world map's stage 1 (row is its place on the stage list, newest first), its three helpers, and the
		/// quest button: the battle screen.</summary>
		static void EnterStageOne(string row = "List00000000001")
		{
			Tap("tap Footer/WorldMap");
			Until(() => Shows("Stages/Grid/" + row + "/Battle/Title  \"Meadow Path\""));
			Engine.RunUntil(() => false, 1f);
			Tap("tap StageSelectDialog(Clone)/Panel/Stages/Grid/" + row + "/Battle/Go");
			Until(() => Global.SceneManager.DialogIsActive(SceneManager.Prefabs.HelperListDialog) && Shows("Wanderer"));
			for (int i = 0; i < 3; i++)
			{
				Tap("tap HelperListDialog(Clone)/Panel/Helpers/Grid/List0000000000" + i + "/Select");
			}
			Tap("tap HelperListDialog(Clone)/Panel/Quest");
			// The first wave has begun.
			Until(() => Global.SceneManager.GetCurrentPanel() is QuestProcessController && Room.Instance.PlayerBattleCharacter != null, 60f);
		}

		/// <summary>Waits for the quest top again (the world map opens on it after a battle).</summary>
		static void BackOnTheMainScreen()
		{
			Until(() => Global.SceneManager.GetCurrentPanel() is QuestTopPanelController top && top.InLoadingProgress, 60f);
			Assert.Equal(0, Global.UserService.questId);
		}

		[Fact]
		public void ABattleWonByTapsShowsItsRewardAndLevelUpAndTheHelpersToBefriendAndGoesBackToTheMainScreenWhereTheNextQuestsEnterAtOnceAndOfferOnlyTheHelpersNotRequested()
		{
			// The first wave's two slimes are big ones, which the helpers don't fell before the player's commands open.
			using (Play.MainScreen(BigFirstWave))
			{
				int exp = User.CurrentJob.exp, level = User.CurrentJob.level;
				// The header shows the lupi and AP held.
				int lupi = int.Parse(Play.Label("Header/Lupi")), ap = int.Parse(Play.Label("Header/Ap"));
				EnterStageOne();
				// Once the commands open, a monster tapped as target takes the first command skill, which costs its MP.
				var battle = (QuestProcessController)Global.SceneManager.GetCurrentPanel();
				Until(() => battle.CommandMenuView.CanUseSkill);
				var player = Room.Instance.PlayerBattleCharacter;
				var skill = player.SkillList[0];
				var before = player.TargetingCharacter;
				BattleServer.Shared.Message.SkillModuleMessage used = null;
				Room.Instance.OnExecuteSkill += (msg, done) => { if (msg.UserID == player.Model.Param.UserID && msg.SkillID == skill.Model.Data.id) used = msg; };
				int mp = int.Parse(Play.Label("HUD/Players/Main/Status/MpNumber/Label"));
				Assert.True(global::Host.Player.Tap("tap QuestProcessPanel(Clone)/HUD/Monsters/MonsterUI(Clone)[1]"));
				var target = player.TargetingCharacter;
				Assert.NotSame(before, target);
				Tap("tap QuestProcessPanel(Clone)/HUD/Commands/Command0");
				Until(() => used != null, 10f);
				Assert.Equal(target.Model.Param.UserID, used.TargetUid);
				Assert.NotEmpty(used.HpDamages);
				Assert.Equal(mp - skill.Model.Data.mp, used.Mp);
				Tap("tap QuestProcessPanel(Clone)/HUD/Commands/AutoAttack");
				// The waves fall; the reward (/quest/reward) shows, then the level reached, then the helpers to befriend.
				Until(() => Shows("dialog Reward (QuestRewardDialogController)"), 60f);
				// Its rows: the waves' bonuses (lupi, an artifact) and the first clear's item.
				Assert.Equal("Lupi", Play.Label("Reward/WaveReward/Items/List/List00000000000/Name"));
				Assert.NotEqual("", Play.Label("Reward/ClearReward/Items/List/List00000000000/Name"));
				int wonExp = int.Parse(Play.Label("Reward/WaveReward/Exp")) + int.Parse(Play.Label("Reward/ClearReward/Exp"));
				int wonLupi = int.Parse(Play.Label("Reward/WaveReward/Lupi")) + int.Parse(Play.Label("Reward/ClearReward/Lupi"));
				Next("Reward");
				Until(() => Shows("dialog Level (CharacterLevelDialogController)"));
				Assert.True(User.CurrentJob.level > level);
				Assert.Contains("Level/TitleBar/Level  \"" + User.CurrentJob.level + "\"", global::Host.Player.Screen());
				Assert.Equal(level.ToString(), Play.Label("Level/nextLevel/From"));
				Assert.Equal(User.CurrentJob.level.ToString(), Play.Label("Level/nextLevel/To"));
				Tap("tap Level/Panel/Next");
				Until(() => Shows("dialog Friend (BattleFriendDialogController)") && !Global.SceneManager.dialogLoading);
				// A row per helper to befriend: Friend, a friend already, is not offered, and the row left over is hidden.
				Assert.Equal("Stranger", Play.Label("Friend/Panel/User1/Name"));
				Assert.Equal("Fighter Lv.2", Play.Label("Friend/Panel/User1/Job"));
				Assert.Equal("Wanderer", Play.Label("Friend/Panel/User2/Name"));
				Assert.Equal("Fighter Lv.2", Play.Label("Friend/Panel/User2/Job"));
				Assert.False(Shows("Friend/Panel/User3/"));
				// Wanderer's request (/friend/request): its row shows requested, and the push permission is asked (once a day).
				Tap("tap Friend/Panel/User2/Request/Enabled");
				Play.Shown("ConfirmDialog");
				Tap("tap ConfirmDialog(Clone)/Panel/No");
				Assert.False(Shows("tap Friend/Panel/User2/Request/Enabled"));
				Assert.True(Shows("tap Friend/Panel/User1/Request/Enabled"));
				Play.Run(Global.FriendService.RequestFriendAllList(false));
				Assert.Equal(new[] { "Wanderer" }, Global.FriendService.responseFriendAllList.requesting.Select(p => p.name));
				Next("Friend");
				BackOnTheMainScreen();
				Assert.Equal(exp + wonExp, User.CurrentJob.exp);
				// The header shows the lupi won (the reward's, and the bonus row's lupi) and the stage's AP spent.
				var data = Newtonsoft.Json.Linq.JObject.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(Play.Root(), "stubs", "GameServer", "server-data.json")));
				wonLupi += data["stages"][0]["waves"].SelectMany(w => w["monsters"]).Select(m => m["bonus"]).Where(b => b.HasValues && (string)b["content"]["type"] == "lupi").Sum(b => (int)b["content"]["quantity"]);
				Until(() => Play.Label("Header/Lupi") == (lupi + wonLupi).ToString() && Play.Label("Header/Ap") == (ap - BattleServer.Shared.Logic.StageCacher.Instance().FindFromID(1).ap).ToString());
				// The local battle server's room ended with its quest: the next quests enter at the first Quest tap (stage 2 is
				// listed first now). The second offers Stranger alone; its request leaves no row unrequested, so the dialog
				// goes on by itself. The third offers nobody: no friend dialog opens.
				for (int quest = 2; quest <= 3; quest++)
				{
					EnterStageOne("List00000000002");
					Tap("tap QuestProcessPanel(Clone)/HUD/Commands/AutoAttack");
					Until(() => Shows("dialog Reward "), 60f);
					Next("Reward");
					bool offered = false;
					Until(() =>
					{
						offered = Shows("dialog Friend ") && !Global.SceneManager.dialogLoading;
						return offered || Global.SceneManager.GetCurrentPanel() is QuestTopPanelController top && top.InLoadingProgress;
					}, 60f);
					Assert.Equal(quest == 2, offered);
					if (offered)
					{
						Assert.Equal("Stranger", Play.Label("Friend/Panel/User1/Name"));
						Assert.False(Shows("Friend/Panel/User2/"));
						Tap("tap Friend/Panel/User1/Request/Enabled");
					}
					BackOnTheMainScreen();
				}
				Play.Run(Global.FriendService.RequestFriendAllList(false));
				Assert.Equal(new[] { "Stranger", "Wanderer" }, Global.FriendService.responseFriendAllList.requesting.Select(p => p.name));
			}
		}

		/// <summary>Stage 1's first wave is two big slimes (the masters' monster level 102).</summary>
		static void BigFirstWave(Newtonsoft.Json.Linq.JObject data)
		{
			foreach (var monster in data["stages"][0]["waves"][0]["monsters"]) monster["monster_level_id"] = 102;
		}

		/// <summary>Stage 1's first wave is a level 99 big slime (the masters' monster level 103), which the party cannot stand against.</summary>
		static void StrongFirstWave(Newtonsoft.Json.Linq.JObject data)
		{
			var level = data["monster_levels"].First(l => (int)l["monster_level_id"] == 102).DeepClone();
			level["monster_level_id"] = 103;
			((Newtonsoft.Json.Linq.JArray)data["monster_levels"]).Add(level);
			data["stages"][0]["waves"][0]["monsters"][0]["monster_level_id"] = 103;
		}

		[Fact]
		public void GivingUpFromTheBattleMenuEndsTheQuestWithoutItsRewardAndGoesBackToTheMainScreenWhereTheNextQuestEntersAndIsWon()
		{
			// Ten points stored a little over one recovery ago: client and server count eleven. The first wave's slimes
			// are big ones, which stand until the give-up. The job holds the potion's skill, and no potion is held.
			using (Play.MainScreen(d =>
			{
				BigFirstWave(d);
				((Newtonsoft.Json.Linq.JArray)d["player"]["status"]["jobs"][0]["sl"]).Add(new Newtonsoft.Json.Linq.JObject { ["id"] = 300 });
				d["player"]["status"]["items"].First(i => (int)i["i"] == 2001).Remove();
				d["player"]["privacy"]["ap"] = 10;
				d["player"]["privacy"]["last_ap_date"] = DateTime.Now.AddSeconds(-(int)d["orb_price"]["recover_ap_seconds"] - 10).ToString("yyyy-MM-ddTHH:mm:ss");
			}))
			{
				int exp = User.CurrentJob.exp;
				Assert.Equal(11, User.GetCurrentAp(App.Service.HttpClient.ServerTimeNow));
				EnterStageOne();
				// The menu's give-up and its confirmation, before the monster has felled the party.
				Assert.True(global::Host.Player.Tap("tap BattleMenu/Open"));
				Assert.True(global::Host.Player.Tap("tap BattleMenu/Window/GiveUp/Enabled"));
				Until(() => Global.SceneManager.DialogIsActive(SceneManager.Prefabs.ConfirmDialog));
				Tap("tap ConfirmDialog(Clone)/Panel/Yes");
				BackOnTheMainScreen();
				Assert.Equal(exp, User.CurrentJob.exp);
				// Entering spent the stage's AP from the recovered count.
				Assert.Equal(11 - 5, User.GetCurrentAp(App.Service.HttpClient.ServerTimeNow));
				// The next quest enters at the first Quest tap and is won.
				EnterStageOne();
				Tap("tap QuestProcessPanel(Clone)/HUD/Commands/AutoAttack");
				foreach (var dialog in new[] { "Reward", "Level", "Friend" })
				{
					Until(() => Shows("dialog " + dialog + " "), 60f);
					Next(dialog);
				}
				BackOnTheMainScreen();
				Assert.True(App.Model.Quest.World.IsCleard(1));
			}
		}

		[Fact]
		public void AFallenPartyIsContinuedForOrbsThenGivenUpOnTheContinuePrompt()
		{
			using (Play.MainScreen(StrongFirstWave))
			{
				int orbs = User.orb, continues = User.privacyData.quest_continue_num;
				int feathers = User.status.items.First(i => i.id == 1050).quantity;
				// The battle's random picks the last of a list, so the monsters strike the party's last, a helper, first (its
				// other draws stay random).
				var draws = new System.Random();
				BattleServer.Shared.Util.Random.SetMock(new BattleServer.Shared.Util.MockRandom { NextDoubleFunc = draws.NextDouble, NextFunc = (min, max) => max - 1 });
				EnterStageOne();
				BattleServer.Shared.Message.SkillModuleMessage revive = null;
				Room.Instance.OnExecuteSkill += (msg, done) => { if (msg.SkillID == 10050) revive = msg; };
				// A helper has fallen and the player stands: the menu's revive item, no ally picked, is cast on the fallen helper
				// (the revive skill's AutoTarget rule) and brings it back (the big slime may strike it down again at once).
				Until(() => System.Text.RegularExpressions.Regex.IsMatch(global::Host.Player.Screen(), "Sub\\d/Status/HpNumber/Label  \"0\""), 60f);
				Assert.NotEqual("0", Play.Label("HUD/Players/Main/Status/HpNumber/Label"));
				Assert.True(global::Host.Player.Tap("tap BattleMenu/Open"));
				Tap("tap BattleMenu/Window/ReviveItem/Enabled");
				Until(() => revive != null, 10f);
				Assert.NotSame(Room.Instance.PlayerBattleCharacter, Room.Instance.FindFromUserID(revive.TargetUid));
				Assert.True(revive.HpHeals.Single().IsRivive && revive.HpHeals.Single().HP > 0);
				// The party falls: the continue prompt offers a revive at the stage's orb cost.
				Until(() => Shows("tap QuestProcessPanel(Clone)/HUD/Continue/Root/Continue/Enabled"), 120f);
				string cost = System.Text.RegularExpressions.Regex.Match(global::Host.Player.Screen(), "HUD/Continue/Root/Orb  \"(\\d+)\"").Groups[1].Value;
				Tap("tap QuestProcessPanel(Clone)/HUD/Continue/Root/Continue/Enabled");
				// /quest/continue takes the orbs, then the battle server revives the party.
				Until(() => Room.Instance.ContinueCount == 1);
				Play.Run(Global.UserService.RequestOwnUser(true));
				Assert.Equal(orbs - int.Parse(cost), User.orb);
				Assert.Equal(continues + 1, User.privacyData.quest_continue_num);
				// The revived party falls again; this time the prompt's give-up ends the quest, failed.
				Until(() => Shows("tap QuestProcessPanel(Clone)/HUD/Continue/Root/GiveUp"), 120f);
				Tap("tap QuestProcessPanel(Clone)/HUD/Continue/Root/GiveUp");
				BackOnTheMainScreen();
				Assert.False(App.Model.Quest.World.IsCleard(1));
				// The quest's result took the one revive item from the server's count, and the revive count with it.
				Play.Run(Global.UserService.RequestOwnUser(true));
				Assert.Equal(feathers - 1, User.status.items.First(i => i.id == 1050).quantity);
				Assert.Equal(feathers - 1, User.status.reviveSkillCount);
				// The next quest: a revive item again, then the menu's give-up (/battle/quest/leaveroom with the player's own
				// result) takes it too.
				EnterStageOne();
				revive = null;
				Room.Instance.OnExecuteSkill += (msg, done) => { if (msg.SkillID == 10050) revive = msg; };
				Until(() => System.Text.RegularExpressions.Regex.IsMatch(global::Host.Player.Screen(), "Sub\\d/Status/HpNumber/Label  \"0\""), 60f);
				Assert.True(global::Host.Player.Tap("tap BattleMenu/Open"));
				Tap("tap BattleMenu/Window/ReviveItem/Enabled");
				Until(() => revive != null, 10f);
				Assert.True(global::Host.Player.Tap("tap BattleMenu/Window/GiveUp/Enabled"));
				Until(() => Global.SceneManager.DialogIsActive(SceneManager.Prefabs.ConfirmDialog));
				Tap("tap ConfirmDialog(Clone)/Panel/Yes");
				BackOnTheMainScreen();
				Play.Run(Global.UserService.RequestOwnUser(true));
				Assert.Equal(feathers - 2, User.status.items.First(i => i.id == 1050).quantity);
				Assert.Equal(feathers - 2, User.status.reviveSkillCount);
			}
		}
	}
}
