using App;
using App.Controller.Quest;
using App.Util;
using UnityEngine;
using Xunit;
using static Host.Player;

namespace Game.Tests.Host
{
	/// <summary>The main screen as host/ builds it from its panel prefab: the footer's and the header's buttons open their dialogs.</summary>
	[Collection("Engine")]
	public class MainScreenTest
	{
		[Fact]
		public void TheFooterAndTheHeaderOpenTheAdventureMapTheNewsAndTheSnsCamera()
		{
			using (Play.MainScreen())
			{
				// The day's login bonus dialogs come first; each is closed by its close button until the main screen has loaded.
				bool Loaded() => Global.SceneManager.GetCurrentPanel() is QuestTopPanelController top && top.InLoadingProgress;
				for (int i = 0; i < 8 && !Loaded(); i++)
				{
					Assert.True(Engine.RunUntil(() => Loaded() || Global.SceneManager.CurrentDialog != null && !Global.SceneManager.dialogLoading, 30f));
					if (!Loaded()) Assert.True(Tap("tap " + Global.SceneManager.CurrentDialog.name + "/Close"));
				}
				Assert.True(Loaded());

				foreach (var (tap, dialog) in new[] { ("Footer/AdventureMap", SceneManager.Prefabs.AdventureMapDialog),
					("Header/SideMenu/Table/News/List/NewsList", SceneManager.Prefabs.WebViewDialog), ("Header/SideMenu/Table/SnsCamera", SceneManager.Prefabs.SnsCameraDialog) })
				{
					Assert.True(Tap("tap QuestTopPanel(Clone)/" + tap));
					Assert.True(Engine.RunUntil(() => Global.SceneManager.DialogIsActive(dialog) && !Global.SceneManager.GetDialogLoadingStatusNoDoubleRequest(), 10f), tap);
				}
				// Closing the camera ends the capture (SceneManager.isScreenshot, which outlives the engine's reset).
				Assert.True(Tap("tap SnsCameraDialog(Clone)/Panel/Close"));
				Assert.True(Engine.RunUntil(() => !Global.SceneManager.isScreenshot, 10f));
			}
		}
	}
}
