using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using App;
using App.Model.Artifact;
using App.Service;
using App.Model;
using App.Model.Master;
using App.Util;
using BattleServer.Shared.Logic;
using Sy;
using UnityEngine;
using Xunit;

namespace Game.Tests.Build
{
	/// <summary>
	/// The character-build jobs as their dialogs run them: the same service requests with the
	/// arguments the controller passes, on frames, against the stand-in game server after the
	/// start's sign-in; then the player as the server now stores it (a fresh /user/get) and the
	/// client's model.
	/// </summary>
	[Collection("Engine")]
	public class BuildJobsTest
	{
		/// <summary>
		/// The stand-in server on a free port and the start's network part (sign-in, masters, own
		/// user); Run plays a coroutine to its end on frames.
		/// </summary>
		public sealed class Session : IDisposable
		{
			readonly GameServer.Server server;

			public Session()
			{
				string root = Play.Root();
				Engine.Reset();
				Engine.DataPath = Path.Combine(root, "src", "Assets");
				Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "build-jobs");
				int port = Play.FreePort();
				server = GameServer.Server.Start(port);
				SyPlayerPrefs.SetString("DomainApp", "127.0.0.1:" + port);
				AppInitialize.InitializeFields();
				Global.Initialize();
				Run(Play.StartNetwork());
			}

			public void Run(IEnumerator job)
			{
				Play.Run(job);
			}

			/// <summary>
			/// The player as the server stores it now, through a fresh /user/get.
			/// </summary>
			public App.Model.User Stored()
			{
				var service = new UserService();
				Run(service.RequestOwnUser(false));
				return service.OwnUser;
			}

			public void Dispose()
			{
				SyPlayerPrefs.SetString("DomainApp", null);
				server.Stop();
			}
		}

		static App.Model.User Own { get { return Global.UserService.OwnUser; } }

		[Fact]
		public void SalonChangesTheAvatarForTheSalonItemsOrbPrice()
		{
			using (var session = new BuildJobsTest.Session())
			{
				// SalonDialogController.ConfirmRoutine(false): the master salon item's id, quantity 0.
				var salon = MasterCacher<ItemCacher, App.Model.Master.Item>.Instance().FindFromType(App.Model.Master.Item.Type.salon).ToArray()[0];
				var avatar = new App.Model.Avatar { gender = Own.avatar.gender, skin_color = Own.avatar.skin_color, mouth = Own.avatar.mouth, eye = Own.avatar.eye, eye_color = Own.avatar.eye_color, hair = Own.avatar.hair + 1, hair_color = Own.avatar.hair_color, voice = Own.avatar.voice };
				int orb = Own.orb;
				session.Run(Global.SalonService.RequestChangeAvatar(salon.id.ToString(), 0, new SalonService.AvatarInfo(avatar), false, false));
				session.Run(Global.UserService.RequestOrbBalance());
				session.Run(Global.UserService.RequestOwnUser(false));

				Assert.Equal(avatar.hair, Own.avatar.hair);
				Assert.Equal(avatar.hair, session.Stored().avatar.hair);
				Assert.Equal(orb - salon.price, Own.orb);
			}
		}
	}
}
