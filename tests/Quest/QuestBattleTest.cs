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
	/// local battle server, to its result screens and back, given up from the battle menu, or continued for orbs.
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

		/// <summary>The world map's stage 1, its three helpers, and the quest button: the battle screen.</summary>
		static void EnterStageOne()
		{
			Tap("tap Footer/WorldMap");
			Until(() => Global.SceneManager.DialogIsActive(SceneManager.Prefabs.StageSelectDialog));
			Tap("tap StageSelectDialog(Clone)/Panel/Stages/Grid/List00000000001/Battle/Go");
			Until(() => Global.SceneManager.DialogIsActive(SceneManager.Prefabs.HelperListDialog) && Shows("Wanderer"));
			for (int i = 0; i < 3; i++)
			{
				Tap("tap HelperListDialog(Clone)/Panel/Helpers/Grid/List0000000000" + i + "/Select");
			}
			Tap("tap HelperListDialog(Clone)/Panel/Quest");
			Until(() => Global.SceneManager.GetCurrentPanel() is QuestProcessController && Room.Instance.QuestID != 0, 60f);
		}

		/// <summary>Waits for the quest top again (the world map opens on it after a battle).</summary>
		static void BackOnTheMainScreen()
		{
			Until(() => Global.SceneManager.GetCurrentPanel() is QuestTopPanelController top && top.InLoadingProgress, 60f);
			Assert.Equal(0, Global.UserService.questId);
		}

		[Fact]
		public void ABattleWonByTapsShowsItsRewardAndLevelUpAndGoesBackToTheMainScreen()
		{
			using (Play.MainScreen())
			{
				int exp = User.CurrentJob.exp, level = User.CurrentJob.level;
				EnterStageOne();
				Tap("tap QuestProcessPanel(Clone)/HUD/Commands/AutoAttack");
				// The waves fall; the reward (/quest/reward) shows, then the level reached, then the helpers to befriend.
				Until(() => Shows("dialog Reward (QuestRewardDialogController)"), 60f);
				Tap("tap Reward/Panel/Next");
				Until(() => Shows("dialog Level (CharacterLevelDialogController)"));
				Assert.True(User.CurrentJob.level > level);
				Assert.Contains("Level/TitleBar/Level  \"" + User.CurrentJob.level + "\"", global::Host.Player.Screen());
				Tap("tap Level/Panel/Next");
				Until(() => Shows("dialog Friend (BattleFriendDialogController)"));
				Tap("tap Friend/Panel/Next");
				BackOnTheMainScreen();
				Assert.True(User.CurrentJob.exp > exp);
			}
		}
	}
}
