using System;
using System.Linq;
using App;
using App.Util;
using UnityEngine;
using Xunit;
using static Game.Tests.Play;

namespace Game.Tests.Economy
{
	/// <summary>The economy's jobs from the main screen, by the taps a player types into the host.</summary>
	[Collection("Engine")]
	public class EconomyJobsTest
	{
		/// <summary>A tap line, then frames until the screen shows what it should.</summary>
		static void Tap(string line, Func<bool> until)
		{
			Assert.True(global::Host.Player.Tap(line), line);
			if (!Engine.RunUntil(until, 60f)) Console.WriteLine("SCREEN\n" + global::Host.Player.Screen());
			Assert.True(until(), line);
		}

		static bool Shows(string text) { return global::Host.Player.Screen().Contains(text); }
		static bool Open(SceneManager.Prefabs dialog) { return Global.SceneManager.DialogIsActive(dialog) && !Global.SceneManager.dialogLoading; }
		static App.Model.User User { get { return Global.UserService.OwnUser; } }
		/// <summary>Go, until the day's login bonus and its result have opened over the main screen.</summary>
		static Play.Game Login()
		{
			var game = new Play.Game();
			Engine.RunUntil(() => false, 0.2f);
			Assert.True(global::Host.Player.Tap("Go"));
			Assert.True(Engine.RunUntil(() => Open(SceneManager.Prefabs.LoginBonusResultDialog), 60f));
			return game;
		}

		/// <summary>Login, then the day's bonuses closed until the offerwall shows its first entry.</summary>
		static Play.Game Offerwall()
		{
			var game = Login();
			Tap("tap LoginBonusResultDialog(Clone)/Close", () => !Open(SceneManager.Prefabs.LoginBonusResultDialog));
			Tap("tap LoginBonusDialog(Clone)/Close", () => Open(SceneManager.Prefabs.LoginBonusResultDialog));
			Tap("tap LoginBonusResultDialog(Clone)/Close", () => !Open(SceneManager.Prefabs.LoginBonusResultDialog));
			Tap("tap VIPBonusDialog(Clone)/Close", () => Shows("\"premium1\""));
			return game;
		}

		/// <summary>The main screen after Go, on a day with no bonus card or offerwall to show.</summary>
		static Play.Game Quiet()
		{
			return MainScreen(data => { data["login"]["stamp"] = new Newtonsoft.Json.Linq.JArray(); data["offerwall"]["offerwall_list"] = new Newtonsoft.Json.Linq.JArray(); });
		}

		static int Potions() { return User.status.items.FirstOrDefault(i => i.id == 2001)?.quantity ?? 0; }

		static int LastArtifact()
		{
			Run(Global.ArtifactService.RequestList(true));
			return Global.ArtifactService.artifacts[Global.ArtifactService.artifacts.Length - 1].artifactMasterId;
		}

		[Fact]
		public void OnePresentIsReceivedAndThenAll()
		{
			using (Quiet())
			{
				int orb = User.orb, lupi = User.lupi;
				// The main screen's buttons count what waits: presents, notices (Chat), letters (Mission) and maps.
				Assert.Equal(new[] { "5", "2", "1", "1" }, new[] { "PresentBox", "Chat", "Mission", "AdventureMap" }.Select(b => Label("Footer/" + b)));
				// The first tab's badge and the box's count: three presents here (five in all), then two, then none.
				Tap("tap Footer/PresentBox", () => Shows("\"Welcome\"") && Label("Tabs/Tab0/Badge") == "3" && Label("Panel/PresentsNum") == "5");
				Tap("tap PresentBoxDialog(Clone)/Panel/List/Scroll/Grid/List00000000000/Receive", () => Open(SceneManager.Prefabs.MiniAlertDialog) && Label("Tabs/Tab0/Badge") == "2" && Label("Panel/PresentsNum") == "4" && Label("Footer/PresentBox") == "4");
				Assert.Equal(4, User.arrival_counts.presents);
				Assert.Equal(orb + 10, User.orb);
				Tap("tap MiniAlertDialog(Clone)/Panel/Yes", () => !Open(SceneManager.Prefabs.MiniAlertDialog));
				Tap("tap PresentBoxDialog(Clone)/Panel/ReceiveAll", () => Open(SceneManager.Prefabs.MiniAlertDialog) && !Shows("PresentBoxDialog(Clone)/Panel/List/Scroll/Grid/List0") && Label("Panel/PresentsNum") == "2");
				Assert.Equal(orb + 15, User.orb);
				Assert.Equal(lupi + 500, User.lupi);
				// The item tab shows the item, received by its button; the artifact tab the artifact, received by ReceiveAll.
				Tap("tap MiniAlertDialog(Clone)/Panel/Yes", () => !Open(SceneManager.Prefabs.MiniAlertDialog));
				int potions = Potions();
				Tap("tap PresentBoxDialog(Clone)/Panel/Tabs/Tab1", () => Shows("\"Supplies\"") && !Shows("\"Welcome\""));
				Tap("tap PresentBoxDialog(Clone)/Panel/List/Scroll/Grid/List00000000000/Receive", () => Open(SceneManager.Prefabs.MiniAlertDialog));
				Assert.Equal(potions + 2, Potions());
				Tap("tap MiniAlertDialog(Clone)/Panel/Yes", () => !Open(SceneManager.Prefabs.MiniAlertDialog));
				Tap("tap PresentBoxDialog(Clone)/Panel/Tabs/Tab2", () => Shows("\"Gear\""));
				Tap("tap PresentBoxDialog(Clone)/Panel/ReceiveAll", () => Open(SceneManager.Prefabs.MiniAlertDialog) && !Shows("PresentBoxDialog(Clone)/Panel/List/Scroll/Grid/List0") && Label("Panel/PresentsNum") == "0");
				Assert.Equal(1001, LastArtifact());
			}
		}
	
		[Fact]
		public void AChestIsUnlockedOpenedEarlyWithOrbsAndItsContentsTaken()
		{
			using (var game = Quiet())
			{
				int orb = User.orb, lupi = User.lupi;
				Tap("tap Header/SideMenu/Table/Chest", () => Shows("\"3600hours\""));
				Tap("tap HomeBoxDialog(Clone)/Panel/Chest0", () => Open(SceneManager.Prefabs.HomeBoxReleaseConfirmDialog));
				Tap("tap HomeBoxReleaseConfirmDialog(Clone)/Panel/Init/Unlock", () => !Open(SceneManager.Prefabs.HomeBoxReleaseConfirmDialog) && !Shows("\"3600hours\""));
				Tap("tap HomeBoxDialog(Clone)/Panel/Chest0", () => Open(SceneManager.Prefabs.HomeBoxReleaseConfirmDialog));
				int cost = int.Parse(Label("Panel/Open/Cost"));
				Assert.True(cost > 0);
				Tap("tap HomeBoxReleaseConfirmDialog(Clone)/Panel/Open/Shorten", () => Shows("\"100Lupi\""));
				Assert.Equal(orb - cost, User.orb);
				Assert.Equal(lupi + 100, User.lupi);
				// Closing the result fetches the box list again, after the shorten: the opened chest's slot shows no countdown.
				var chests = Global.TreasureboxService.chestList;
				Tap("tap HomeBoxReleaseResultDialog(Clone)/Panel/Close", () => !Open(SceneManager.Prefabs.HomeBoxReleaseResultDialog) && Global.TreasureboxService.chestList != chests && Label("HomeBoxDialog(Clone)/Panel/Chest0") == "");
				// The due salary, then the next one counts down; the main screen loads again with no chest left.
				Tap("tap HomeBoxDialog(Clone)/Panel/Salary", () => Open(SceneManager.Prefabs.HomeBoxReleaseResultDialog) && Shows("\"1Orb\""));
				Tap("tap HomeBoxReleaseResultDialog(Clone)/Panel/Close", () => Shows("HomeBoxDialog(Clone)/Panel/Salary  \"23Hour"));
				game.Restart();
				Engine.RunUntil(() => Global.SceneManager.GetCurrentPanel() is App.Controller.TopPanelController, 20f);
				Tap("Go", () => Shows("Banner/AnimationTarget/ScrollPanel/Grid/List0"));
				Assert.Equal(orb - cost + 1, User.orb);
			}
		}

		[Fact]
		public void AClearedMissionsRewardIsTaken()
		{
			using (var game = Quiet())
			{
				int lupi = User.lupi;
				Tap("tap Footer/Mission", () => Shows("\"First clear\""));
				// The Mission button counts the letters left: none, also at the next start.
				Tap("tap MissionLetterDialog(Clone)/Panel/Detail/Reward", () => Open(SceneManager.Prefabs.MiniAlertDialog) && Label("Footer/Mission") == "0");
				Assert.Equal(lupi + 100, User.lupi);
				game.Restart();
				Engine.RunUntil(() => Global.SceneManager.GetCurrentPanel() is App.Controller.TopPanelController, 20f);
				Tap("Go", () => Shows("Banner/AnimationTarget/ScrollPanel/Grid/List0") && Label("Footer/Mission") == "0");
			}
		}
	
		[Fact]
		public void TheDaysLoginAndVipBonusesAreTaken()
		{
			using (Login())
			{
				// The first login of the day: the continue bonus and the login card's first stamp (lupi), the VIP card's (an orb).
				var privacy = Newtonsoft.Json.Linq.JObject.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(Root(), "stubs", "GameServer", "server-data.json")))["player"]["privacy"];
				// The header under the bonus dialogs shows the lupi and orbs held.
				Assert.Equal(((int)privacy["lupi"] + 100 + 100).ToString(), Label("Header/Lupi"));
				Assert.Equal(((int)privacy["orb"] + 1).ToString(), Label("Header/Orb"));
				// The day (the card's first) and its reward, the last stamp's day and reward; the chosen stamp's, the VIP card's.
				Assert.Equal(new[] { "1", "Lupi", "×100", "7", "×5" }, new[] { Label("LoginBonusDialog(Clone)/Sequence"), Label("Reward(Clone)/Name"), Label("Reward(Clone)/Quantity"), Label("Stamp(Clone)[6]/Day"), Label("Stamp(Clone)[6]/Quantity") });
				Tap("tap LoginBonusResultDialog(Clone)/Close", () => !Open(SceneManager.Prefabs.LoginBonusResultDialog));
				Tap("tap LoginBonusDialog(Clone)/Stamps/Stamp(Clone)[6]", () => Open(SceneManager.Prefabs.LoginBonusConfirmDialog));
				Assert.Equal(new[] { "7", "Orb", "×5" }, new[] { Label("LoginBonusConfirmDialog(Clone)/Sequence"), Label("Reward(Clone)/Name"), Label("Reward(Clone)/Quantity") });
				Tap("tap LoginBonusConfirmDialog(Clone)/Close", () => !Open(SceneManager.Prefabs.LoginBonusConfirmDialog));
				Tap("tap LoginBonusDialog(Clone)/Close", () => Open(SceneManager.Prefabs.VIPBonusDialog) && Open(SceneManager.Prefabs.LoginBonusResultDialog));
				Assert.Equal(new[] { "VIP bonus", "1", "Orb", "×1" }, new[] { Label("VIPBonusDialog(Clone)/Title"), Label("Stamp(Clone)[0]/Day"), Label("LoginBonusResultDialog(Clone)/Rewards/Reward(Clone)/Name"), Label("LoginBonusResultDialog(Clone)/Rewards/Reward(Clone)/Quantity") });
				Tap("tap LoginBonusResultDialog(Clone)/Close", () => !Open(SceneManager.Prefabs.LoginBonusResultDialog));
				Tap("tap VIPBonusDialog(Clone)/Close", () => Open(SceneManager.Prefabs.OfferwallDialog));
			}
		}

		[Fact]
		public void AnOfferwallItemIsBoughtAndPaidOnce()
		{
			using (Offerwall())
			{
				int orb = User.orb, potions = Potions();
				Assert.True(Shows("\"Potion\"") && Shows("\"1Orb\""));
				Tap("tap OfferwallDialog(Clone)/Panel/Contents/PremiumBuyDialog/Buy", () => Open(SceneManager.Prefabs.OfferwallBuyConfirmDialog));
				Tap("tap OfferwallBuyConfirmDialog(Clone)/Panel/Ok", () => Open(SceneManager.Prefabs.ShopMiniAlertDialog));
				Tap("tap ShopMiniAlertDialog(Clone)/Panel/Yes", () => !Open(SceneManager.Prefabs.ShopMiniAlertDialog));
				Tap("tap OfferwallDialog(Clone)/Panel/Close", () => Shows("\"Mileage\""));
				Tap("tap OfferwallDialog(Clone)/Panel/Close", () => !Open(SceneManager.Prefabs.OfferwallDialog));
				// A second buy would show a second success alert and take five orbs more; the package gives what it lists.
				Engine.RunUntil(() => Open(SceneManager.Prefabs.ShopMiniAlertDialog), 1f);
				Assert.False(Open(SceneManager.Prefabs.ShopMiniAlertDialog));
				Assert.Equal(orb - 5 + 1, User.orb);
				Assert.Equal(potions + 3, Potions());
			}
		}
	
		[Fact]
		public void MileageIsExchangedForAnArtifactFromTheOfferwall()
		{
			using (var game = Offerwall())
			{
				Tap("tap OfferwallDialog(Clone)/Panel/Close", () => Shows("\"Mileage\""));
				int mileage = User.privacyData.gacha_mileage;
				Tap("tap OfferwallDialog(Clone)/Panel/Contents/Label", () => Open(SceneManager.Prefabs.MileageShopDialog) && Shows("List00000000000/Detail"));
				Tap("tap MileageShopDialog(Clone)/Panel/List/Grid/List00000000000/Detail", () => Shows("ExchangeDialog/Exchange") && !Global.SceneManager.dialogLoading);
				Tap("tap MileageShopDialog(Clone)/ExchangeDialog/Exchange", () => Open(SceneManager.Prefabs.ShopMiniAlertDialog) && Label("ShopMiniAlertDialog(Clone)/Panel/Title") != "");
				Assert.Equal(mileage - 10, User.privacyData.gacha_mileage);
				Assert.Equal(1002, LastArtifact());
				Assert.Equal(Label("MileageShopDialog(Clone)/Panel/Coin"), User.privacyData.gacha_mileage.ToString());
				Tap("tap ShopMiniAlertDialog(Clone)/Panel/Yes", () => !Open(SceneManager.Prefabs.ShopMiniAlertDialog));
				// The entry hidden by its check stays away at the next start: the offerwall shows only the package.
				Tap("tap MileageShopDialog(Clone)/Panel/Close", () => !Open(SceneManager.Prefabs.MileageShopDialog));
				Assert.True(global::Host.Player.Tap("tap OfferwallDialog(Clone)/Panel/UnderBar/Check"));
				Tap("tap OfferwallDialog(Clone)/Panel/Close", () => !Open(SceneManager.Prefabs.OfferwallDialog));
				game.Restart();
				Engine.RunUntil(() => Global.SceneManager.GetCurrentPanel() is App.Controller.TopPanelController, 20f);
				Tap("Go", () => Shows("\"premium1\""));
				Tap("tap OfferwallDialog(Clone)/Panel/Close", () => !Open(SceneManager.Prefabs.OfferwallDialog));
			}
		}

		[Fact]
		public void AShopItemIsBoughtWithOrbsAndOneAboveTheOrbsHeldIsRefused()
		{
			using (Quiet())
			{
				int orb = User.orb;
				Tap("tap Header/SideMenu/Table/ItemShop", () => Shows("\"Revive x50\""));
				Tap("tap ItemTab/Scroll/Grid/List00000000000", () => Shows("(ShopBuyDialogController)"));
				Tap("tap BuyDialog/Buy", () => Open(SceneManager.Prefabs.MiniAlertDialog));
				Assert.Equal((orb - 1).ToString(), Label("Header/Orb"));
				Tap("tap MiniAlertDialog(Clone)/Panel/Yes", () => !Open(SceneManager.Prefabs.MiniAlertDialog));
				Tap("tap BuyDialog/Close", () => !Shows("(ShopBuyDialogController)"));
				Tap("tap ItemTab/Scroll/Grid/List00000000001", () => Shows("(ShopBuyDialogController)") && !Global.SceneManager.dialogLoading);
				Tap("tap BuyDialog/Buy", () => Open(SceneManager.Prefabs.ConfirmDialog) && Shows("\"ShopDialogFailedTitle\""));
				Assert.Equal((orb - 1).ToString(), Label("Header/Orb"));
			}
		}

		/// <summary>The store answers unpaid: its answer closes the buy dialog and leaves no orbs, no shop call and no
		/// success alert.</summary>
		[Fact]
		public void AnOrbPurchaseGoesToTheStoreAndComesBackUnpaid()
		{
			var asked = new System.Collections.Generic.List<string>();
			Application.LogCallback heard = (line, stack, type) => asked.Add(line);
			using (Quiet())
			{
				int orb = User.orb;
				Tap("tap Header/SideMenu/Table/ItemShop", () => Shows("\"Revive x50\""));
				Tap("tap ShopDialog(Clone)/Panel/Tabs/Orb", () => Shows("\"Orb x10\""));
				Tap("tap OrbTab/Scroll/Grid/List00000000000", () => Shows("(ShopBuyDialogController)") && !Global.SceneManager.dialogLoading);
				Application.logMessageReceived += heard;
				try
				{
					Tap("tap BuyDialog/Buy", () => !Shows("(ShopBuyDialogController)"));
					Engine.RunUntil(() => false, 1.5f);
				}
				finally
				{
					Application.logMessageReceived -= heard;
				}
				Assert.DoesNotContain(asked, line => line.Contains("/shop/"));
				Assert.False(Open(SceneManager.Prefabs.MiniAlertDialog));
				Assert.Equal(orb, User.orb);
			}
		}
	
		[Fact]
		public void ShortApIsRestoredWithOrbsAndTheQuestStarts()
		{
			string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
			using (MainScreen(data => { data["login"]["stamp"] = new Newtonsoft.Json.Linq.JArray(); data["offerwall"]["offerwall_list"] = new Newtonsoft.Json.Linq.JArray(); data["player"]["privacy"]["ap"] = 0; data["player"]["privacy"]["last_ap_date"] = now; data["player"]["privacy"]["orb"] = 3; }))
			{
				try
				{
					int orb = User.orb;
					Tap("tap Footer/WorldMap", () => Shows("Battle/Go"));
					Tap("tap StageSelectDialog(Clone)/Panel/Stages/Grid/List00000000001/Battle/Go", () => Open(SceneManager.Prefabs.HelperListDialog) && Shows("tap HelperListDialog(Clone)/Panel/Helpers/Grid/List00000000002/Select"));
					// Quest takes a tap once the three helper slots are filled.
					for (int i = 0; i < 3; i++) Tap("tap HelperListDialog(Clone)/Panel/Helpers/Grid/List0000000000" + i + "/Select", () => true);
					Tap("tap HelperListDialog(Clone)/Panel/Quest", () => Open(SceneManager.Prefabs.BuyOrbConfirmDialog));
					int cost = int.Parse(Label("BuyOrbConfirmDialog(Clone)/Panel/Resolve"));
					Assert.True(cost > 0);
					// 3 orbs pay for the stage's AP but not for a full restore: All asks for orbs and restores nothing.
					Assert.True(orb < int.Parse(Label("BuyOrbConfirmDialog(Clone)/Panel/All")));
					Tap("tap BuyOrbConfirmDialog(Clone)/Panel/All", () => Open(SceneManager.Prefabs.ConfirmDialog) && Shows("\"ShopDialogFailedTitle\""));
					Tap("tap ConfirmDialog(Clone)/Panel/No", () => !Open(SceneManager.Prefabs.BuyOrbConfirmDialog));
					Assert.Equal(orb, User.orb);
					Tap("tap HelperListDialog(Clone)/Panel/Quest", () => Open(SceneManager.Prefabs.BuyOrbConfirmDialog));
					Tap("tap BuyOrbConfirmDialog(Clone)/Panel/Resolve", () => Global.SceneManager.GetCurrentPanel() is App.Controller.Quest.QuestProcessController);
					Assert.Equal(orb - cost, User.orb);
				}
				finally
				{
					// The quest's room and the local battle server go with the test.
					BattleClient.Logic.Room.Instance.Dispose();
					var local = UnityEngine.Object.FindObjectOfType<BattleClient.Logic.LocalBattleServer>();
					if (local != null) UnityEngine.Object.Destroy(local.gameObject);
					Engine.RunUntil(() => false, 1f);
				}
			}
		}
	
		[Fact]
		public void AnOrbLotIsDrawnAndItsResultShown()
		{
			using (Quiet())
			{
				int orb = User.orb, mileage = User.privacyData.gacha_mileage;
				Run(Global.ArtifactService.RequestList(true));
				int held = Global.ArtifactService.artifacts.Length;
				Tap("tap Header/SideMenu/Table/Gacha", () => Global.SceneManager.GetCurrentPanel() is App.Controller.Gacha.GachaTopPanelController top && top.InLoadingProgress);
				Tap("tap GachaTopPanel(Clone)/Stage/GachaTop/Panel/Lots/Single/Lot", () => Open(SceneManager.Prefabs.OrbGachaConfirmDialog));
				Assert.Equal(orb.ToString(), Label("OrbGachaConfirmDialog(Clone)/Panel/Orb"));
				Tap("tap OrbGachaConfirmDialog(Clone)/Panel/Ok", () => Shows("tap GachaTopPanel(Clone)/Stage/Gacha/Skip"));
				Assert.Equal(mileage + 1, User.privacyData.gacha_mileage);
				Run(Global.ArtifactService.RequestList(true));
				Assert.Equal(held + 1, Global.ArtifactService.artifacts.Length);
				Assert.Equal(Global.GachaService.results[0].id, Global.ArtifactService.artifacts[held].artifactMasterId);
				// The skip shows the result: the artifact drawn, and the retry button with the lot's cost.
				Tap("tap GachaTopPanel(Clone)/Stage/Gacha/Skip", () => Shows("Confirm/Panel/Name") && !Global.SceneManager.dialogLoading);
				Assert.Equal(Global.ArtifactService.artifacts[held].Master.name, Label("Confirm/Panel/Name"));
				// The gacha's orbs show the lot's cost taken.
				Assert.Equal((orb - 5).ToString(), Label("GachaTopPanel(Clone)/Common/Orb"));
				Tap("tap GachaResultDialog(Clone)/Panel/Buttons/Retry", () => Open(SceneManager.Prefabs.OrbGachaConfirmDialog));
				Assert.Equal((orb - 5).ToString(), Label("OrbGachaConfirmDialog(Clone)/Panel/Orb"));
				Tap("tap OrbGachaConfirmDialog(Clone)/Panel/Close", () => !Open(SceneManager.Prefabs.OrbGachaConfirmDialog));
				Tap("tap GachaResultDialog(Clone)/Panel/Buttons/Return", () => !Open(SceneManager.Prefabs.GachaResultDialog) && Shows("tap GachaTopPanel(Clone)/Stage/GachaTop/Panel/Lots/Single/Lot"));
				// The 11-draw: its eleven results listed, then in the equipment list.
				Tap("tap GachaTopPanel(Clone)/Stage/GachaTop/Panel/Lots/Eleven/Lot", () => Open(SceneManager.Prefabs.OrbGachaConfirmDialog));
				Tap("tap OrbGachaConfirmDialog(Clone)/Panel/Ok", () => Shows("tap GachaTopPanel(Clone)/Stage/Gacha_plural/Skip"));
				Assert.Equal(orb - 55, User.orb);
				Tap("tap GachaTopPanel(Clone)/Stage/Gacha_plural/Skip", () => Shows("Items/Grid/List00000000010/Name") && !Global.SceneManager.dialogLoading);
				Assert.False(Shows("Items/Grid/List00000000011"));
				Tap("tap GachaResultDialog(Clone)/Panel/Buttons/Return", () => !Global.SceneManager.DialogIsActive() && !Global.SceneManager.dialogLoading);
				// The draw's own routine holds the screen 0.8 s from the lot (GachaTopPanelController.OnClickGacha).
				Engine.RunUntil(() => false, 0.5f);
				Tap("tap GachaTopPanel(Clone)/Stage/GachaTop/Back", () => Global.SceneManager.GetCurrentPanel() is App.Controller.Quest.QuestTopPanelController top && top.InLoadingProgress);
				// The list holds every piece but the worn sword, which sits in its slot.
				Tap("tap Footer/Equipment", () => Shows("Scroll/List/List000000000" + (held + 10)) && !Global.SceneManager.dialogLoading);
				Assert.False(Shows("Scroll/List/List000000000" + (held + 11)));
			}
		}

		[Fact]
		public void ADirectLotAsksTheBirthMonthOnceAndComesBackUnpaidAndTooFewOrbsOpenTheOrbShop()
		{
			using (MainScreen(data =>
			{
				data["login"]["stamp"] = new Newtonsoft.Json.Linq.JArray();
				data["offerwall"]["offerwall_list"] = new Newtonsoft.Json.Linq.JArray();
				data["player"]["privacy"]["orb"] = 3;
				data["gachas"][0]["pay_infos"][0] = Newtonsoft.Json.Linq.JObject.Parse("{'count': 1, 'type': 'direct', 'price': 120, 'item': {'id': 'gacha_direct1', 'name': 'Direct draw', 'money': 120}}");
				// A paid-orb lot with its draws used up, open again in 3 hours.
				((Newtonsoft.Json.Linq.JArray)data["gachas"][0]["pay_infos"]).Add(Newtonsoft.Json.Linq.JObject.Parse("{'count': 1, 'type': 'pay_orb', 'need_amount': 5, 'remain_count': 0, 'step': 0, 'next_date': '" + DateTime.Now.AddHours(3.5).ToString("s") + "'}"));
			}))
			{
				Run(Global.ArtifactService.RequestList(true));
				int held = Global.ArtifactService.artifacts.Length;
				Tap("tap Header/SideMenu/Table/Gacha", () => Global.SceneManager.GetCurrentPanel() is App.Controller.Gacha.GachaTopPanelController top && top.InLoadingProgress);
				// The used-up paid-orb lot shows when it opens again.
				Assert.Equal("PayOrbGachaOpenPeriodHour", Label("GachaTopPanel(Clone)/Stage/GachaTop/Panel/Lots/Limited/Next/Time"));
				Tap("tap GachaTopPanel(Clone)/Stage/GachaTop/Panel/Lots/Direct/Lot", () => Open(SceneManager.Prefabs.AgeVerificationDialog));
				Tap("tap AgeVerificationDialog(Clone)/Panel/Year/Title", () => Shows("Year/DropList/Scroll/Grid/List00000000020"));
				Tap("tap AgeVerificationDialog(Clone)/Panel/Year/DropList/Scroll/Grid/List00000000020", () => Label("AgeVerificationDialog(Clone)/Panel/Year/Title") == (DateTime.Now.Year - 20).ToString());
				Tap("tap AgeVerificationDialog(Clone)/Panel/Month/Title", () => Shows("Month/DropList/Scroll/Grid/List00000000004"));
				Tap("tap AgeVerificationDialog(Clone)/Panel/Month/DropList/Scroll/Grid/List00000000004", () => Label("AgeVerificationDialog(Clone)/Panel/Month/Title") == "5");
				Tap("tap AgeVerificationDialog(Clone)/Panel/Ok", () => Shows("\"PurchaseError(402)\"") && !Open(SceneManager.Prefabs.AgeVerificationDialog));
				Tap("tap MiniAlertDialog(Clone)/Panel/Yes", () => !Open(SceneManager.Prefabs.MiniAlertDialog));
				// The month is kept: the second lot goes to the store at once.
				Tap("tap GachaTopPanel(Clone)/Stage/GachaTop/Panel/Lots/Direct/Lot", () => Open(SceneManager.Prefabs.MiniAlertDialog));
				Assert.False(Open(SceneManager.Prefabs.AgeVerificationDialog));
				Tap("tap MiniAlertDialog(Clone)/Panel/Yes", () => !Open(SceneManager.Prefabs.MiniAlertDialog));
				Run(Global.ArtifactService.RequestList(true));
				Assert.Equal(held, Global.ArtifactService.artifacts.Length);
				// Too few orbs for the 11-draw: Yes opens the shop on its orb tab, its list shown.
				Tap("tap GachaTopPanel(Clone)/Stage/GachaTop/Panel/Lots/Eleven/Lot", () => Shows("\"gacha_noorb_error\""));
				Tap("tap ConfirmDialog(Clone)/Panel/Yes", () => Shows("tap ShopDialog(Clone)/Panel/OrbTab/Scroll/Grid/List00000000000  \"Orb x10\""));
			}
		}

		[Fact]
		public void TheGuildTokenAndPremiumTabsSellTheirItems()
		{
			using (MainScreen(data =>
			{
				data["login"]["stamp"] = new Newtonsoft.Json.Linq.JArray();
				data["offerwall"]["offerwall_list"] = new Newtonsoft.Json.Linq.JArray();
				data["guild"] = data["guilds"][0].DeepClone();
				data["player"]["privacy"]["guild_coin"] = 5;
				data["player"]["privacy"]["token_coin"] = 5;
				// The token and premium pieces restock every 6 hours and opened 5.6 hours ago: their countdowns run to the restock 24 minutes away.
				foreach (var piece in new[] { data["shop"]["token"][0], data["shop"]["premium"][0] })
				{
					piece["refresh_term"] = 6;
					piece["open_date"] = DateTime.Now.AddHours(-5.6).ToString("s");
					piece["close_date"] = "2030-01-01T00:00:00";
				}
			}))
			{
				int orb = User.orb, lupi = User.lupi;
				Tap("tap Header/SideMenu/Table/ItemShop", () => Shows("\"Revive x50\""));
				foreach (string tab in new[] { "Guild", "Token", "Premium" })
				{
					Tap("tap ShopDialog(Clone)/Panel/Tabs/" + tab, () => Shows(tab + "Tab/Scroll/Grid/List00000000000  \"" + tab.ToLower() + "1\"") && !Global.SceneManager.dialogLoading);
					if (tab != "Guild") Assert.Matches("^2[34]:[0-5][0-9]$", Label("ShopDialog(Clone)/Panel/" + tab + "Tab/Scroll/Grid/List00000000000/Row/Limit/Time"));
					Tap("tap " + tab + "Tab/Scroll/Grid/List00000000000", () => Shows("PremiumBuyDialog/Name  \"" + tab.ToLower() + "1\""));
					Tap("tap PremiumBuyDialog/Buy", () => Open(SceneManager.Prefabs.ShopMiniAlertDialog));
					Tap("tap ShopMiniAlertDialog(Clone)/Panel/Yes", () => !Open(SceneManager.Prefabs.ShopMiniAlertDialog) && !Global.SceneManager.dialogLoading);
				}
				Assert.Equal(4, User.privacyData.guild_coin);
				Assert.Equal(4, User.privacyData.token_coin);
				Assert.Equal(lupi + 100, User.lupi);
				Assert.True(User.orb < orb);
			}
		}
	}
}
