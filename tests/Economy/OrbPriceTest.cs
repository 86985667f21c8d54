using System.IO;
using App;
using App.Model.Master;
using App.Service;
using App.Util;
using BattleServer.Shared.Logic;
using UnityEngine;
using Xunit;
using static Game.Tests.Play;

namespace Game.Tests.Economy
{
	/// <summary>What orbs cost: the price rules on the ClientConfig master.</summary>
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
		public void ApLupiAndTimeTurnIntoOrbsOnTheConfigsCurveRoundedUp()
		{
			Engine.Reset();
			Engine.DataPath = Path.Combine(Play.Root(), "src", "Assets");
			LoadConfig();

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
	}
}
