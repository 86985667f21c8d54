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
		public void SetCommandPutsTheSkillsInTheCommandSlots()
		{
			using (var session = new Session())
			{
				// BattleCommandController: InitSkills lists the learned skills; SaveSkillCommand
				// sends one array of slot_num skill ids, 0 for an empty slot.
				var skills = new SkillService();
				session.Run(skills.RequestSkillList(true));
				var commands = new int[Own.privacyData.slot_num];
				commands[commands.Length - 1] = skills.activeSkills[0].id;
				session.Run(new JobService().RequestSetcommand(new List<int[]> { commands }));
				session.Run(Global.UserService.RequestOwnUser(true));

				Assert.Equal(commands, session.Stored().skills.Select(s => s.id));
				Assert.Equal(commands, Own.skills.Select(s => s.id));
			}
		}

	}
}
