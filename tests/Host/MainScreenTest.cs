using System.IO;
using System.Linq;
using App;
using App.Model.Master;
using App.Service;
using BattleServer.Shared.Logic;
using Sy;
using UnityEngine;
using Xunit;
using static Game.Tests.Play;

namespace Game.Tests.Host
{
	/// <summary>What the quest top's load reads from the masters and the stand-in server, for the player that server sends.</summary>
	[Collection("Engine")]
	public class MainScreenTest
	{
		[Fact]
		public void ThePlayersLookTheNpcCheckAndTheBannersResolve()
		{
			Engine.Reset();
			Engine.DataPath = Path.Combine(Play.Root(), "src", "Assets");
			var server = GameServer.Server.Start(Play.FreePort());
			try
			{
				SyPlayerPrefs.SetString("DomainApp", "127.0.0.1:" + server.Port);
				Run(MasterAssetService.Initialize());
				Run(Global.MasterService.RequestAvatarMaster());
				Run(Global.MasterService.RequestAreaMaster());
				Run(Global.MasterService.RequestStageMaster());
				ArrayMasterCacher<AvatarColorCacher, AvatarColor>.Instance().Reset(Global.MasterService.avatarColors);
				ArrayMasterCacher<AvatarPartsCacher, AvatarParts>.Instance().Reset(Global.MasterService.avatarParts);
				MasterCacher<AreaCacher, Area>.Instance().Reset(Global.MasterService.areas.ToDictionary(a => a.id));
				MasterCacher<StageCacher, Stage>.Instance().Reset(Global.MasterService.stages.ToDictionary(s => s.id));
				Run(Global.UserService.RequestOwnUser(false));
				Run(Global.QuestService.RequestAllWorlds());
				Run(Global.FeatureService.RequestFeatureList(true));

				// The avatar the quest top builds: each part and colour the player wears is in the Avatar master.
				var avatar = Global.UserService.OwnUser.avatar;
				Assert.NotNull(avatar.GetEyeMaster());
				Assert.NotNull(avatar.GetMouthMaster());
				Assert.NotEmpty(avatar.GetHairMaster().normalModel);
				Assert.NotNull(avatar.GetEyeColorMaster().color);
				Assert.NotNull(avatar.GetHairColorMaster().color);
				Assert.NotNull(avatar.GetSkinColorMaster().color);
				// The guide NPC stands until the player clears stage 1106108, which the worlds do not list yet.
				Assert.False(App.Model.Quest.World.IsCleard(1106108));
				// The banner strip needs one feature open now with a banner image.
				Assert.Contains(Global.FeatureService.featureList, f => f.from <= HttpClient.ServerTimeNow && HttpClient.ServerTimeNow <= f.to && !string.IsNullOrEmpty(f.bannerImage));
			}
			finally
			{
				SyPlayerPrefs.SetString("DomainApp", null);
				server.Stop();
			}
		}
	}
}
