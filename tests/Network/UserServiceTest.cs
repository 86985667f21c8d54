using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using App.Service;
using App.Util;
using Newtonsoft.Json.Linq;
using Sy;
using UnityEngine;
using Xunit;

namespace Game.Tests.Network
{
	/// <summary>
	/// A service's request (UserService's /user/get) through HttpClient and SendWWW to the stand-in
	/// game server, run on frames, and its answer in the service's model.
	/// </summary>
	[Collection("Engine")]
	public class UserServiceTest
	{
		[Fact]
		public void OwnUserComesFromTheServersDataFile()
		{
			string root = Play.Root();
			Engine.Reset();
			Engine.DataPath = Path.Combine(root, "src", "Assets");
			int port = Play.FreePort();
			var server = GameServer.Server.Start(port);
			try
			{
				SyPlayerPrefs.SetString("DomainApp", "127.0.0.1:" + port);
				var data = JObject.Parse(File.ReadAllText(Path.Combine(root, "stubs", "GameServer", "server-data.json")));
				var service = new UserService();
				bool done = false;
				IEnumerator Run()
				{
					yield return CoroutineWrapper.BeginCoroutine(service.RequestOwnUser(false));
					done = true;
				}
				CoroutineWrapper.BeginCoroutine(Run());
				Assert.True(Engine.RunUntil(() => done, 20f));

				var status = data["player"]["status"];
				Assert.Equal((int)status["cid"], service.OwnUser.cid);
				Assert.Equal((string)status["nickname"], service.OwnUser.nickname);
				Assert.Equal(((JArray)status["jobs"]).Count, service.OwnUser.status.jobs.Length);
				Assert.Equal((int)data["player"]["privacy"]["lupi"], service.OwnUser.privacyData.lupi);
				Assert.Equal((int)data["guild"]["id"], service.OwnGuild.id);
				Assert.Equal((int)data["quest_id"], service.questId);
			}
			finally
			{
				SyPlayerPrefs.SetString("DomainApp", null);
				server.Stop();
			}
		}
	}
}
