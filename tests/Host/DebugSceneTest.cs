using System.Linq;
using App;
using App.Model.Chat;
using UnityEngine;
using Xunit;
using static Host.Player;

namespace Game.Tests.Host
{
	/// <summary>A dialog preview as host/ starts it (its scene prefab under Resources/DebugScenes holds the shipped dialog).</summary>
	[Collection("Engine")]
	public class DebugSceneTest
	{
		[Fact]
		public void SelectGroupChatDialogTestsLoadOpensTheDialogOnTheGroupItsStartMade()
		{
			using (new Play.Game(scene: "SelectGroupChatDialogTest"))
			{
				// Its start signs in and, with no group chat yet, makes the group "test".
				Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<SelectGroupChatDialogTest>().InLoadingProgress, 60f));
				Assert.True(Tap("gui Load"));
				Assert.True(Engine.RunUntil(() => Screen().Contains("dialog SelectGroupChatDialog (") && !Global.SceneManager.dialogLoading, 10f));
				Assert.True(Tap("tap SelectGroupChatDialog/Panel/Groups/Title"));
				Engine.RunUntil(() => false, 0.3f);
				Assert.Equal("test", Play.Label("SelectGroupChatDialog/Panel/Groups/DropList/Scroll/Grid/List00000000000/Right"));

				Play.Run(Global.ChatService.RequestChatList(true));
				Assert.Contains(Global.ChatService.channels, c => c.type == ChannelType.group && c.name == "test");
			}
		}

		[Fact]
		public void QuestResultTestsShowFillsItsRewardRowsFromTheMastersAndItsFriendRowWithThePlayer()
		{
			using (new Play.Game(scene: "QuestResultTest"))
			{
				// Its show lists six artifact rewards (Master/ArtifactAsset 100010) and a first-clear item (Master/ItemAsset 1001).
				Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<App.Controller.SceneController>().InLoadingProgress, 60f));
				Assert.True(Tap("gui show"));
				Assert.True(Engine.RunUntil(() => Screen().Contains("dialog Reward (") && !Global.SceneManager.dialogLoading, 10f));
				Assert.Equal("Short Sword", Play.Label("Reward/WaveReward/Items/List/List00000000005/Name"));
				Assert.Equal("Iron Ore", Play.Label("Reward/ClearReward/Items/List/List00000000000/Name"));
				// After the rewards pop in, Next goes on to the level dialog, whose second Next opens the friend dialog the scene holds,
				// its one row the player the scene passes.
				Engine.RunUntil(() => false, 3f);
				Assert.True(Tap("tap Reward/Panel/Next"));
				Assert.True(Engine.RunUntil(() => Screen().Contains("dialog Level (") && !Global.SceneManager.dialogLoading, 10f));
				Assert.True(Tap("tap Level/Panel/Next"));
				Engine.RunUntil(() => false, 1f);
				Assert.True(Tap("tap Level/Panel/Next"));
				Assert.True(Engine.RunUntil(() => Screen().Contains("dialog Friend (") && !Global.SceneManager.dialogLoading, 10f), Screen());
				Assert.Equal(Global.UserService.OwnUser.status.nickname, Play.Label("Friend/Panel/User1/Name"));
				Assert.DoesNotContain("Friend/Panel/User2/", Screen());
			}
		}

		[Fact]
		public void DynamicFontTestLogsItsFontsAtlasSizeAfterTenLabels()
		{
			// The eleventh label comes only after the first ten's atlas size is logged (the shipped font's blank texture).
			using (new Play.Game(scene: "DynamicFontTest"))
				Assert.True(Engine.RunUntil(() => GameObject.Find("Label00000011") != null, 30f, 0.5f));
		}
	}
}
