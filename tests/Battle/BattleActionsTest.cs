using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using App;
using App.Service;
using App.Util;
using BattleClient.Logic;
using BattleServer.Shared.Message;
using BattleServer.Shared.Model;
using Sy;
using UnityEngine;
using Xunit;

namespace Game.Tests.Battle
{
	/// <summary>
	/// What the player does in a running single quest, through the client's Room as the battle screen
	/// (QuestProcessController) calls it, on the config's local battle server, against the stand-in
	/// game server started in-process.
	/// </summary>
	[Collection("Engine")]
	public class BattleActionsTest
	{
		/// <summary>
		/// Starts the server and the start's network part, then departs a single quest on stage 1 and
		/// runs the job on the departed room; the room and the local battle server go afterwards.
		/// </summary>
		static void InQuest(Action<Room> job)
		{
			string root = Play.Root();
			Engine.Reset();
			Engine.DataPath = Path.Combine(root, "src", "Assets");
			Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "battle-actions");
			int port = Play.FreePort();
			var server = GameServer.Server.Start(port);
			// A room left by an earlier test goes; BattleServerConnectionHandler makes its server
			// objects again, as the engine's reset destroyed them.
			Room.Instance.Dispose();
			U3D.Threading.Tasks.Task.Run(() => { });
			Play.NewBattleServerObjects();
			var seeded = new System.Random(14);
			BattleServer.Shared.Util.Random.SetMock(new BattleServer.Shared.Util.MockRandom { NextDoubleFunc = seeded.NextDouble, NextFunc = seeded.Next });
			try
			{
				SyPlayerPrefs.SetString("DomainApp", "127.0.0.1:" + port);
				AppInitialize.InitializeFields();
				Global.Initialize();
				Play.Run(Play.StartNetwork());
				var user = Global.UserService.OwnUser;
				var room = Room.Instance;
				bool departed = false;
				room.CanRecieveMessage = true;
				room.OnError += e => Assert.Fail(e.errorType + " " + e.message);
				room.OnDepart += msg => departed = true;
				CoroutineWrapper.BeginCoroutine(room.Connect(user.uid, user.cid, Guid.NewGuid().ToString("N"), QuestMode.single, 1, 1, 0, null, JoinMotivation.create));
				Assert.True(Engine.RunUntil(() => departed, 30f));
				job(room);
			}
			finally
			{
				Room.Instance.Dispose();
				var local = UnityEngine.Object.FindObjectOfType<LocalBattleServer>();
				if (local != null) UnityEngine.Object.Destroy(local.gameObject);
				Engine.RunUntil(() => false, 1f);
				Play.NewBattleServerObjects();
				BattleServer.Shared.Util.Random.SetMock(null);
				SyPlayerPrefs.SetString("DomainApp", null);
				server.Stop();
			}
		}

		/// <summary>Arrives at the first wave and waits for its start.</summary>
		static void StartWave(Room room)
		{
			bool started = false;
			room.OnWaveStart += () => started = true;
			room.Arrival();
			Assert.True(Engine.RunUntil(() => started, 30f));
		}

		[Fact]
		public void ACommandSkillThePlayerPicksHitsTheChosenTargetAndCostsItsMp()
		{
			InQuest(room =>
			{
				room.SetAutoAttackEnabled(true);
				StartWave(room);
				var player = room.PlayerBattleCharacter;
				var target = room.Enemies.Last();
				Assert.NotSame(target, player.TargetingCharacter);
				var skill = player.SkillList.First(s => s != player.AttackSkill && s.Model.Data.mp > 0);
				SkillModuleMessage used = null, attack = null;
				room.OnExecuteSkill += (msg, done) =>
				{
					if (msg.UserID != player.Model.Param.UserID) return;
					if (msg.SkillID == skill.Model.Data.id) used = msg;
					else if (used != null) attack = msg;
				};
				int mp = player.Model.Param.Mp;

				// OnTouchCharacter on the last monster, then OnTouchCommandIcon once the player is free.
				player.SetTargetingCharacter(target);
				room.ChangeAttackTarget(player, target);
				Assert.True(Engine.RunUntil(() => player.Model.IsFree(), 30f));
				Assert.True(player.SendUseSkill(skill, player.TargetingCharacter));
				Assert.True(Engine.RunUntil(() => used != null, 30f));

				Assert.Equal(target.Model.Param.UserID, used.TargetUid);
				Assert.Equal(new[] { target.Model.Param.UserID }, used.HpDamages.Select(d => d.UserID));
				// The battle screen sets the caster's MP to the message's (ChangeMP(message.Mp)).
				Assert.Equal(mp - skill.Model.Data.mp, used.Mp);
				// The auto-attacks go at the chosen target too.
				Assert.True(Engine.RunUntil(() => attack != null, 30f));
				Assert.Equal(target.Model.Param.UserID, attack.TargetUid);
			});
		}

		[Fact]
		public void TheLeadersTurboSpeedSetsTheServerRoomsSpeedAndTheClientsTimeScale()
		{
			InQuest(room =>
			{
				StartWave(room);
				// OnClickBattleSpeed with the speed button on.
				room.SetTurboSpeed(1.5f);
				Assert.True(Engine.RunUntil(() => Time.timeScale == 1.5f, 30f));

				var serverRoom = UnityEngine.Object.FindObjectOfType<LocalBattleServer>().ServerRoom;
				var speed = typeof(BattleServer.Logic.Room).GetField("timeScale", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				Assert.Equal(1.5f, (float)speed.GetValue(serverRoom));
			});
		}

		[Fact]
		public void AMultiLinkPointTheAttacksBirthIsPassedOnTheServerAndReachesItsTaker()
		{
			InQuest(room =>
			{
				room.SetAutoAttackEnabled(true);
				StartWave(room);
				var player = room.PlayerBattleCharacter;
				bool passed = false;
				room.OnPassPlasma += (from, to, isAnimation, skillIds) => passed = from == player;
				Assert.True(Engine.RunUntil(() => player.Model.MyPlasma != null, 60f));
				var plasma = player.Model.MyPlasma;

				// OnPassPlasmaView with no ally chosen: the model picks the taker, else the player.
				var taker = player.Model.GetPlasmaPassTarget(room.PartyBattleCharacters.ConvertAll(a => a.Model)) ?? player.Model;
				room.PassMultiLinkPoint(taker.Param.UserID);
				Assert.True(Engine.RunUntil(() => passed, 30f));

				Assert.Contains(plasma, room.FindFromUserID(taker.Param.UserID).Model.PlasmaList);
			});
		}
	}
}
