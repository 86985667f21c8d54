using System.IO;
using App;
using App.Controller;
using App.Model.Master;
using App.Service;
using App.Util;
using App.View.Common;
using BattleServer.Shared.Logic;
using Sy;
using UnityEngine;
using Xunit;
using static Game.Tests.Play;

namespace Game.Tests.Economy
{
	/// <summary>What orbs cost and how they are bought: the price rules on the ClientConfig master, and a purchase the store does not complete.</summary>
	[Collection("Engine")]
	public class OrbPriceTest
	{
		/// <summary>The ClientConfig master into its cacher, as AppInitialize does.</summary>
		internal static void LoadConfig()
		{
			Run(MasterAssetService.Initialize());
			Run(Global.MasterService.RequestConfig());
			SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Reset(Global.MasterService.config);
		}

		[Fact]
		public void ShortAPBoughtWithOrbsCostsWhatTheConfirmDialogShows()
		{
			Engine.Reset();
			Engine.DataPath = Path.Combine(Play.Root(), "src", "Assets");
			LoadConfig();
			var server = GameServer.Server.Start(Play.FreePort());
			try
			{
				SyPlayerPrefs.SetString("DomainApp", "127.0.0.1:" + server.Port);
				Run(Global.UserService.RequestOwnUser(true));
				var user = Global.UserService.OwnUser;
				int orb = user.orb, ap = user.privacyData.ap;
				// QuestTopPanelController.GotoBattle prices the shortfall; ShopConfirmDialogController.OnClickBuyButton buys it.
				int point = 12, price = Orb.GetOrbByAp(point);
				Run(new ShopService().RestoreAp(point));
				Run(Global.UserService.RequestOwnUser(true));

				Assert.Equal(orb - price, Global.UserService.OwnUser.orb);
				Assert.Equal(ap + point, Global.UserService.OwnUser.privacyData.ap);
			}
			finally
			{
				SyPlayerPrefs.SetString("DomainApp", null);
				server.Stop();
			}
		}

		[Fact]
		public void ApLupiAndTimeTurnIntoOrbsOnTheConfigsCurveRoundedUp()
		{
			Engine.Reset();
			Engine.DataPath = Path.Combine(Play.Root(), "src", "Assets");
			LoadConfig();
			var config = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.constant;
			Assert.Equal(300, config.recoverApTime);
			Assert.Equal(0.01f, config.convertToOrb.timeToOrb.gradient);
			Assert.Equal(1f, config.convertToOrb.timeToOrb.intercept);

			// 10 AP recover in 10 x 300 s = 50 min: 0.01 x 50 + 1 = 1.5, rounded up.
			Assert.Equal(2, Orb.GetOrbByAp(10));
			Assert.Equal(14, Orb.GetOrbByAp(250));
			// Lupi turn into time at (gradient x level + intercept) a unit: a higher level buys less.
			Assert.Equal(17, Orb.GetOrbByLupi(3050, 2));
			Assert.Equal(5, Orb.GetOrbByLupi(3050, 10));
			// No time left still costs the curve's intercept.
			Assert.Equal(1, Orb.GetOrbByTime(0f));
			Assert.Equal(4, Orb.GetOrbByTime(250f));
		}

		[Fact]
		public void AnOrbPurchaseTheStoreDoesNotCompleteAddsNoOrbsAndSaysSo()
		{
			Engine.Reset();
			Engine.DataPath = Path.Combine(Play.Root(), "src", "Assets");
			Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "economy-purchase");
			AppInitialize.InitializeFields();
			Run(AppInitialize.Setting());
			var scene = new GameObject("Scene");
			scene.SetActive(false);
			var sceneController = scene.AddComponent<SceneController>();
			sceneController.panelPrefabs = new System.Collections.Generic.List<GameObject>();
			sceneController.assetBundlePanels = new System.Collections.Generic.List<string>();
			sceneController.enabled = false;
			scene.SetActive(true);
			var server = GameServer.Server.Start(Play.FreePort());
			try
			{
				SyPlayerPrefs.SetString("DomainApp", "127.0.0.1:" + server.Port);
				Run(Global.UserService.RequestOwnUser(true));
				int orb = Global.UserService.OwnUser.orb, paid = Global.UserService.OwnUser.privacyData.pay_orb;

				// AgeVerificationDialogController.OnClickOkButton: the age first, then the purchase.
				bool bought = false, started = false;
				Purchase.AgeRegister("2000", "1", model =>
				{
					Purchase.Execute("orb1", info => bought = true);
					started = true;
				});
				Assert.True(started);
				ConfirmDialogController dialog = null;
				Assert.True(Engine.RunUntil(() => (dialog = scene.GetComponentInChildren<ConfirmDialogController>()) != null && dialog.InLoadingProgress, 10f));
				Assert.Equal("PurchaseError(402)", dialog.transform.Find("Panel/Message").GetComponent<TextView>().text);
				Assert.False(bought);

				Run(Global.UserService.RequestOwnUser(true));
				Assert.Equal(orb, Global.UserService.OwnUser.orb);
				Assert.Equal(paid, Global.UserService.OwnUser.privacyData.pay_orb);
			}
			finally
			{
				PlayerPrefs.DeleteKey("Sollevik.BirthMonth");
				SyPlayerPrefs.SetString("DomainApp", null);
				server.Stop();
			}
		}
	}
}
