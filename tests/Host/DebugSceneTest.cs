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
		public void DynamicFontTestLogsItsFontsAtlasSizeAfterTenLabels()
		{
			// The eleventh label comes only after the first ten's atlas size is logged (the shipped font's blank texture).
			using (new Play.Game(scene: "DynamicFontTest"))
				Assert.True(Engine.RunUntil(() => GameObject.Find("Label00000011") != null, 30f, 0.5f));
		}
	}
}
