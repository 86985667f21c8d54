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
	}
}
