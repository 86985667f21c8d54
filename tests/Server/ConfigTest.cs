using System;
using System.Collections;
using System.IO;
using Sy;
using UnityEngine;
using Xunit;

namespace Game.Tests.Server
{
	/// <summary>SyConfig reads the shipped Resources config, which Convert made from the plain source.</summary>
	[Collection("Engine")]
	public class ConfigTest
	{
		[Fact]
		public void ShippedConfigIsTheSourceAndPointsAtTheStandInServer()
		{
			string root = Play.Root();
			Engine.DataPath = Path.Combine(root, "src", "Assets");

			var source = (Hashtable)SyMiniJSON.JsonDecode(File.ReadAllText(Path.Combine(root, "src", "Assets", "SollevikSDK", "Config", "Production.json")));
			foreach (DictionaryEntry entry in source)
			{
				Assert.Equal(entry.Value.ToString(), SyConfig.Get((string)entry.Key));
			}
			Assert.Equal("127.0.0.1:" + GameServer.Server.DefaultPort, SyConfig.Get("DomainApp"));
			Assert.Equal("local", SyConfig.Get("BattleServer"));
			Assert.Null(SyConfig.Get("DomainAppSSL"));
		}
	}
}
