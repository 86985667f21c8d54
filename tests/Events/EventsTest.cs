using App;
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
	}
}
