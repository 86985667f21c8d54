using System;
using System.Collections;
using System.Collections.Generic;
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
	/// A single-player quest as the quest screen starts it: Room.Instance.Connect in single mode on the
	/// config's local battle server, which enters the quest on the stand-in game server, runs its waves
	/// with the player's auto-attack against the monsters' AI, and reports the result on exit; the
	/// client then asks for the reward, as the quest screen does on the quest result.
	/// </summary>
	[Collection("Engine")]
	public class SingleQuestTest
	{
		[Fact]
		public void ASingleQuestOnTheLocalBattleServerIsWonAndItsRewardGoesToThePlayer()
		{
			string root = Play.Root();
			Engine.Reset();
			// The battle server objects are built once a process; an earlier test's engine reset destroyed them.
			Play.NewBattleServerObjects();
			Engine.DataPath = Path.Combine(root, "src", "Assets");
			Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "battle-singlequest");
			int port = Play.FreePort();
			var server = GameServer.Server.Start(port);
			try
			{
				SyPlayerPrefs.SetString("DomainApp", "127.0.0.1:" + port);
				// The start's network part: sign-in, masters, the own user, the battle server handlers.
				AppInitialize.InitializeFields();
				Global.Initialize();
				bool started = false;
				IEnumerator Start()
				{
					yield return Play.StartNetwork();
					started = true;
				}
				CoroutineWrapper.BeginCoroutine(Start());
				Assert.True(Engine.RunUntil(() => started, 30f));
				var user = Global.UserService.OwnUser;
				int expBefore = user.CurrentJob.exp;

				// A seeded random source, so the run repeats.
				var seeded = new System.Random(14);
				BattleServer.Shared.Util.Random.SetMock(new BattleServer.Shared.Util.MockRandom { NextDoubleFunc = seeded.NextDouble, NextFunc = seeded.Next });
				var room = Room.Instance;
				var errors = new List<ErrorType>();
				var waveResults = new List<int>();
				bool? cleared = null;
				bool rewarded = false;
				int kills = 0, monsterHits = 0;
				var questService = new QuestService();
				room.CanRecieveMessage = true;
				room.OnError += e => errors.Add(e.errorType);
				room.OnDepart += msg =>
				{
					room.SetAutoAttackEnabled(true);
					room.Arrival();
				};
				room.OnExecuteSkill += (msg, done) =>
				{
					if (msg.UserID == user.uid) kills += msg.HpDamages.Count(d => d.Value > 0 && d.HP == 0);
					else monsterHits += msg.HpDamages.Count(d => d.UserID == user.uid && d.Value > 0);
				};
				room.OnWaveResult += msg =>
				{
					waveResults.Add(msg.WaveIndex);
					if (msg.WaveIndex < room.StageEnvironmentStatus.Waves.Length - 1) room.Arrival();
				};
				room.OnQuestResult += isCleared =>
				{
					cleared = isCleared;
					IEnumerator Reward()
					{
						yield return CoroutineWrapper.BeginCoroutine(questService.RequestReward(room.QuestID));
						yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true));
						rewarded = true;
					}
					CoroutineWrapper.BeginCoroutine(Reward());
				};
				CoroutineWrapper.BeginCoroutine(room.Connect(user.uid, user.cid, Guid.NewGuid().ToString("N"), QuestMode.single, 1, 1, 0, null, JoinMotivation.create));
				Assert.True(Engine.RunUntil(() => rewarded, 60f));

				Assert.Empty(errors);
				Assert.True(cleared);
				Assert.Equal(new[] { 0, 1 }, waveResults);
				// The player's auto-attacks felled every monster of both waves, and the monsters hit back.
				Assert.Equal(room.StageEnvironmentStatus.Waves.Sum(w => w.monsters.Length), kills);
				Assert.True(monsterHits > 0);
				var reward = questService.rewards;
				Assert.True(reward.battle_exp > 0);
				Assert.Equal(expBefore + reward.battle_exp + reward.stage_exp, Global.UserService.OwnUser.CurrentJob.exp);
				Assert.NotEmpty(reward.first_clear_reward);
				Assert.Equal(0, Global.UserService.questId);
			}
			finally
			{
				BattleServer.Shared.Util.Random.SetMock(null);
				SyPlayerPrefs.SetString("DomainApp", null);
				server.Stop();
			}
		}
	}
}
