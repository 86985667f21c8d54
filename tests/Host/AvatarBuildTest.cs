using App;
using App.View.Actor;
using UnityEngine;
using Xunit;

namespace Game.Tests.Host
{
	/// <summary>The main screen's own avatar, built from the blank art under src/Assets/Resources (face, default body parts, motion).</summary>
	[Collection("Engine")]
	public class AvatarBuildTest
	{
		[Fact]
		public void TheOwnAvatarFinishesBuildingAfterGo()
		{
			using (Play.MainScreen())
			{
				var cache = SySingleton<AvatarCache>.Instance;
				int uid = Global.UserService.OwnUser.uid;
				// The build ends with its parts combined into the base mesh and IsBuilding false, which the equipment dialog's
				// and the battle's loading wait for.
				Assert.True(Engine.RunUntil(() => cache.GetAvatar(uid)?.GetComponentInChildren<App.View.Common.Avatar>() is App.View.Common.Avatar avatar
					&& avatar.transform.Find("CombineObject") != null && !avatar.IsBuilding, 10f));
			}
		}
	}
}
