using System;
using System.IO;
using System.Linq;
using App;
using App.Model;
using App.Model.Chest;
using Gacha = App.Model.Feature.Gacha;
using App.Model.Present;
using App.Service;
using Newtonsoft.Json.Linq;
using Sy;
using UnityEngine;
using Xunit;
using static Game.Tests.Play;

namespace Game.Tests.Economy
{
	/// <summary>
	/// The economy's jobs as their controllers run them (the same service requests, in the same
	/// order, on frames) against the stand-in server: what the stored player gets or pays, as the
	/// client's models read it back.
	/// </summary>
	[Collection("Engine")]
	public class EconomyTest : IDisposable
	{
		readonly GameServer.Server server;
		readonly JObject data;

		public EconomyTest()
		{
			Engine.Reset();
			Engine.DataPath = Path.Combine(Play.Root(), "src", "Assets");
			server = GameServer.Server.Start(Play.FreePort());
			SyPlayerPrefs.SetString("DomainApp", "127.0.0.1:" + server.Port);
			data = JObject.Parse(File.ReadAllText(Path.Combine(Play.Root(), "stubs", "GameServer", "server-data.json")));
		}

		public void Dispose()
		{
			SyPlayerPrefs.SetString("DomainApp", null);
			server.Stop();
		}

		static User Own()
		{
			Run(Global.UserService.RequestOwnUser(true));
			return Global.UserService.OwnUser;
		}

		[Fact]
		public void AnOrbLotSpendsTheOrbsAndGrantsTheArtifactItDrew()
		{
			// GachaTopPanelController: OnLoad's list and user, then OnClickGacha with the chosen pay info.
			Run(Global.GachaService.RequestList(0));
			int before = Own().orb, mileage = Own().privacyData.gacha_mileage;
			var gacha = Global.GachaService.gachas[0];
			var pay = Array.Find(gacha.payInfos, p => p.type == Gacha.PayType.orb);
			Assert.Equal(before, pay.stockAmount);
			Run(Global.ArtifactService.RequestList(true));
			int held = Global.ArtifactService.artifacts.Length;
			Run(Global.GachaService.RequestLot(gacha.id, pay.type, pay.count));
			var drawn = Global.GachaService.results.Single();

			Assert.Equal(before - pay.needAmount, Own().orb);
			Assert.Equal(mileage + pay.mileage, Own().privacyData.gacha_mileage);
			Run(Global.ArtifactService.RequestList(true));
			Assert.Equal(held + 1, Global.ArtifactService.artifacts.Length);
			Assert.Equal(drawn.id, Global.ArtifactService.artifacts.Last().artifactMasterId);
			Run(Global.GachaService.RequestList(0));
			Assert.Equal(Own().orb, Array.Find(Global.GachaService.gachas[0].payInfos, p => p.type == Gacha.PayType.orb).stockAmount);
		}

		[Fact]
		public void AMileageExchangeSpendsThePointsAndGrantsTheArtifact()
		{
			// MileageShopDialogController loads the series; MileageExchangeDialogController exchanges and reloads.
			Run(Global.GachaService.RequestExchangeList());
			var series = Global.GachaService.responseExchangeSeries[0];
			var offer = series.artifacts[0];
			int mileage = Own().privacyData.gacha_mileage;
			Run(Global.GachaService.RequestExchange(series.id, offer.id));
			Run(Global.GachaService.RequestExchangeList());

			Assert.Equal(offer.id, Global.GachaService.results.Single().id);
			Assert.Equal(mileage - offer.point, Own().privacyData.gacha_mileage);
			Run(Global.ArtifactService.RequestList(true));
			Assert.Equal(offer.id, Global.ArtifactService.artifacts.Last().artifactMasterId);
		}

		[Fact]
		public void ATakenPresentLeavesTheBoxAndItsContentIsTheUsers()
		{
			// PresentBoxDialogController: OnLoad's list, then ReceivePresents for one present and the user.
			var presents = new PresentService();
			Run(presents.RequestPresentList());
			var present = presents.presentStatusList[0];
			int orb = Own().orb;
			Run(presents.RequestReceipt(new[] { present.id }));
			Run(Global.UserService.RequestOwnUser());

			Assert.Contains(presents.resultPresentStatusList, r => r.id == present.id && r.status == PresentStatusType.success);
			Assert.DoesNotContain(presents.presentStatusList, p => p.id == present.id);
			Assert.Equal(BonusContentType.orb, present.content.type);
			Assert.Equal(orb + present.content.quantity, Global.UserService.OwnUser.orb);
			Run(presents.RequestPresentList());
			Assert.DoesNotContain(presents.presentStatusList, p => p.id == present.id);
		}

		[Fact]
		public void AHomeBoxChestIsUnlockedOpenedForOrbsAndTheSalaryReceived()
		{
			// HomeBoxDialogController lists; HomeBoxReleaseConfirm unlocks a locked chest; an unfinished
			// one is opened early (HomeBoxReleaseResult with no type: shorten, then the user); a due
			// salary is received. Every child dialog's close reloads the list.
			var boxes = Global.TreasureboxService;
			Run(boxes.RequestTreasureboxList());
			var chest = boxes.chestList[0];
			Assert.Equal(Chest.ChestStatus.init, chest.status);
			Run(boxes.RequestTreasureboxUnlock(chest.id));
			Run(boxes.RequestTreasureboxList());
			chest = boxes.chestList[0];
			Assert.Equal(Chest.ChestStatus.open, chest.status);
			Assert.True(chest.endDate > DateTime.Now.AddMinutes(50));

			// The price HomeBoxReleaseConfirm shows for the time left.
			OrbPriceTest.LoadConfig();
			int cost = Orb.GetOrbByTime((float)(chest.endDate - (HttpClient.ServerTimeNow > chest.startDate ? HttpClient.ServerTimeNow : chest.startDate)).TotalMinutes);
			var user = Own();
			int orb = user.orb, lupi = user.lupi;
			Run(boxes.RequestTreasureboxShorten(chest.id));
			var kind = data["chest_kinds"].First(k => (int)k["chest_id"] == chest.chestId);
			Assert.Equal(kind["contents"].Count(), boxes.chestReceive.result.Length);
			user = Own();
			Assert.Equal(orb - cost, user.orb);
			Assert.Equal(lupi + boxes.chestReceive.result.Where(c => c.type == BonusContentType.lupi).Sum(c => c.quantity), user.lupi);

			var salary = boxes.salaryList[0];
			Assert.True(HttpClient.ServerTimeNow >= salary.endDate);
			Run(boxes.RequestTreasureboxReceive("salary", salary.id));
			Assert.Equal("salary", boxes.chestReceive.type);
			Run(boxes.RequestTreasureboxList());
			Assert.Empty(boxes.chestList);
			Assert.Empty(boxes.salaryList);
			Assert.Equal(user.orb + boxes.chestReceive.result.Where(c => c.type == BonusContentType.orb).Sum(c => c.quantity), Own().orb);
		}

		[Fact]
		public void TheDaysFirstLoginGivesTheContinueBonusOnce()
		{
			// QuestTopPanelController.TryLogin: the bonus list, then the user; a second visit that day gives nothing.
			int lupi = Own().lupi;
			Run(Global.LoginBonusService.RequestBonusList());
			var first = Global.LoginBonusService.response;
			Assert.Equal(1, first.continue_sequence);
			Assert.True(Global.LoginBonusService.canStart);
			int bonus = first.continue_bonus.Concat(first.stamp.SelectMany(s => s.bonus.Where(b => b.sequence == s.sequence).SelectMany(b => b.rewards))).Where(c => c.type == BonusContentType.lupi).Sum(c => c.quantity);
			Assert.Equal(lupi + bonus, Own().lupi);

			Run(Global.LoginBonusService.RequestBonusList());
			Assert.Empty(Global.LoginBonusService.response.continue_bonus);
			Assert.Equal(lupi + bonus, Own().lupi);
		}

		[Fact]
		public void AClearedLetterMissionsRewardIsPaidAndTheLetterGone()
		{
			// MissionLetterDialogController loads the letters; LetterDetailView asks the reward, then the user.
			var missions = new MissionService();
			Run(missions.RequestMissionLetter());
			var letter = missions.list.letter[0];
			int lupi = Own().lupi;
			Run(missions.RequestMissionReward(letter.id));
			Run(Global.UserService.RequestOwnUser(true));

			Assert.DoesNotContain(missions.list.letter, l => l.id == letter.id);
			Assert.Equal(lupi + letter.rewards.Where(c => c.type == BonusContentType.lupi).Sum(c => c.quantity), Global.UserService.OwnUser.lupi);
		}
	}
}
