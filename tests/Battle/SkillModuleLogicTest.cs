/*
 * Tests how a skill's damage, heal and status rules resolve. Setup replaces the shared config and
 * master caches with JSON built here, creates three characters and starts a BattleManager whose
 * outgoing messages collect in `sent`. Before each cast, Rolls queues the values Random will
 * return. Cast then finds the skill on the caster, sets its target, fires the cast callback and
 * returns the newest SkillModuleMessage, which the tests check against the characters' params.
 * Dispose removes the random mock after each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Model.Master;
using BattleServer.Logic;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Message;
using BattleServer.Shared.Message.SkillModule;
using BattleServer.Shared.Model;
using BattleServer.Shared.Util;
using JsonFx;
using Xunit;
using Skill = App.Model.Master.Skill;
using Random = BattleServer.Shared.Util.Random;

namespace Game.Tests.Battle
{
	/// <summary>
	/// The damage rules as a skill resolves: a character casts through BattleCharacter.SkillCastCallback,
	/// BattleManager.OnSkillCast hands it to SkillModuleLogic, and the SkillModuleMessage it sends is read.
	/// Masters come from JSON read by the program's JsonReader; the random source is mocked. (In the
	/// engine's collection: the masters and the random source are the quest test's too.)
	/// </summary>
	[Collection("Engine")]
	public class SkillModuleLogicTest : IDisposable
	{
		/// <summary>
		/// The levels are filed under these ids, and Setup looks the characters up by them.
		/// </summary>
		const int AttackerLevelId = 101;
		const int DefenderLevelId = 201;

		// Atk 100 against Def 40 with the def correction 1: 60 a hit.
		static readonly string AttackerBase = "{\"id\":1,\"name\":\"A\",\"growth_params\":{\"bs\":{\"h\":{\"min\":100,\"max\":100},\"m\":{\"min\":50,\"max\":50},\"ap\":{\"min\":100,\"max\":100},\"hm\":{\"min\":30,\"max\":30},\"s\":{\"min\":10,\"max\":10},\"c\":{\"min\":10000,\"max\":10000}},\"re\":{}}}";
		/// <summary>
		/// The resistance JSON is spliced inside "re"; with the default empty string the defender
		/// has no resistances.
		/// </summary>
		static string DefenderBase(string resistance)
		{
			return "{\"id\":2,\"name\":\"D\",\"growth_params\":{\"bs\":{\"h\":{\"min\":100,\"max\":100},\"ap\":{\"min\":30,\"max\":30},\"dp\":{\"min\":40,\"max\":40},\"s\":{\"min\":10,\"max\":10}},\"re\":{" + resistance + "}}}";
		}

		/// <summary>
		/// Each skill has a single module: a target type plus one effect block.
		/// </summary>
		const string Attack = "{\"id\":1001,\"name\":\"hit\",\"module\":[{\"target_type\":4,\"hp_damage\":{\"count\":1}}]}";
		const string IgnoreDefense = "{\"id\":1002,\"name\":\"pierce\",\"module\":[{\"target_type\":4,\"hp_damage\":{\"count\":1,\"ignore_def\":true}}]}";
		const string Heal = "{\"id\":1003,\"name\":\"heal\",\"module\":[{\"target_type\":5,\"hp_heal\":{\"add\":50}}]}";
		const string Revive = "{\"id\":1004,\"name\":\"revive\",\"module\":[{\"target_type\":5,\"hp_heal\":{\"add\":0,\"revive\":true}}]}";
		const string FireHit = "{\"id\":1006,\"name\":\"fire\",\"module\":[{\"target_type\":4,\"element\":1,\"hp_damage\":{\"count\":1}}]}";
		const string Smash = "{\"id\":1005,\"name\":\"smash\",\"module\":[{\"target_type\":4,\"hp_damage\":{\"count\":1,\"ignore_def\":true,\"mul\":5}}]}";
		// Critical up (28) and its neutral twin (102) a step each; fire resistance (45) down a step, hit rate 0.7.
		const string Focus = "{\"id\":1007,\"name\":\"focus\",\"module\":[{\"target_type\":5,\"status\":{\"types\":[28,102],\"value\":1}}]}";
		const string Scorch = "{\"id\":1008,\"name\":\"scorch\",\"module\":[{\"target_type\":4,\"status\":{\"types\":[45],\"value\":-1,\"a\":0,\"b\":700}}]}";

		/// <summary>
		/// These characters are rebuilt by every Setup call.
		/// </summary>
		BattleCharacter attacker;
		BattleCharacter ally;
		BattleCharacter defender;
		/// <summary>
		/// The manager's send callback fills this list.
		/// </summary>
		readonly List<IMessage> sent = new List<IMessage>();

		/// <summary>Random.Value in the order the rules draw it: hit, dodge, critical (a heal draws only its critical).</summary>
		static void Rolls(params double[] values)
		{
			var queue = new Queue<double>(values);
			// Values come out in the order given; once the queue is empty every draw returns 0.99,
			// and a ranged draw returns its minimum.
			Random.SetMock(new MockRandom { NextDoubleFunc = () => queue.Count > 0 ? queue.Dequeue() : 0.99, NextFunc = (min, max) => min });
		}

		void Setup(string defenderResistance = "", float dodge = 0f)
		{
			// This is a static flag, so each Setup sets it again instead of taking whatever
			// another test left.
			SkillModuleLogic.IsTutorialMode = false;
			// Every hit lands unless the dodge rate ("dr") says otherwise.
			var config = JsonReader.Deserialize<ClientConfig>("{\"wait\":{\"time\":1000,\"sub\":1,\"speed\":0},\"cm\":{\"cmd\":1,\"ai\":1},"
				+ "\"cv\":{\"def\":1,\"crt\":2,\"heal\":1,\"dmg\":{\"player\":1,\"enemy\":1},\"element\":{\"player\":{\"min\":-2,\"max\":0.5},\"monster\":{\"min\":-2,\"max\":0.5}}},"
				+ "\"ar\":{\"a\":0,\"n\":1,\"b\":1000},\"dr\":{\"a\":0,\"n\":1,\"b\":" + (dodge * 1000f) + "},"
				+ "\"bs\":{\"hm\":{\"pow\":[1,1,1.25,1.5]},\"hm_n\":{\"pow\":[1,1,1.25,1.5]},\"c\":{\"pow\":[1,1,2,3]},\"c_n\":{\"pow\":[1,1,3,3]}},\"re\":{\"fr\":{}}}");
			// The config cacher is a singleton shared across the collection, so Setup swaps in the
			// whole config.
			SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Reset(config);

			// ToDictionary keys the skills by id, so a duplicate id would throw.
			var skills = new[] { Attack, IgnoreDefense, Heal, Revive, Smash, FireHit, Focus, Scorch }.Select(s => JsonReader.Deserialize<Skill>(s)).ToDictionary(s => s.id);
			MasterCacher<SkillCacher, Skill>.Instance().Reset(skills);
			var bases = new[] { JsonReader.Deserialize<MonsterBase>(AttackerBase), JsonReader.Deserialize<MonsterBase>(DefenderBase(defenderResistance)) };
			// The attacker's level holds all eight skills; the defender's holds only 1001 and
			// 1005, so Cast with the defender as caster can use only those two.
			var levels = new[]
			{
				new MonsterLevel { id = 1, level = 1, monster_level_id = AttackerLevelId, hp = 100, skill_ids = skills.Keys.ToArray() },
				new MonsterLevel { id = 2, level = 1, monster_level_id = DefenderLevelId, hp = 100, skill_ids = new[] { 1001, 1005 } },
			};
			MasterCacher<MonsterCacher, MonsterBase>.Instance().Reset(bases, levels);

			var monsters = MasterCacher<MonsterCacher, MonsterBase>.Instance();
			attacker = new BattleCharacter(monsters.FindFromLevelId(AttackerLevelId), 0, 1, 11, RarityType.none);
			// The ally shares the attacker's level id and so has the same stats.
			ally = new BattleCharacter(monsters.FindFromLevelId(AttackerLevelId), 0, 2, 12, RarityType.none);
			defender = new BattleCharacter(monsters.FindFromLevelId(DefenderLevelId), 1, 1, 21, RarityType.none);
			// Clearing here matters because one test calls Setup twice, and Cast reads the last
			// message.
			sent.Clear();
			var manager = new BattleManager(new List<BattleCharacter> { attacker, ally, defender }, sent.Add);
			manager.BattleStart();
		}

		public void Dispose()
		{
			// Clearing the mock stops leftover queued values from reaching later tests in the
			// collection.
			Random.SetMock(null);
		}

		SkillModuleMessage Cast(BattleCharacter caster, int skillId, BattleCharacter target)
		{
			// Find returns null when the caster lacks the skill, so the next line would then
			// throw.
			var skill = caster.SkillList.Find(s => s != null && s.Model.Data.id == skillId);
			skill.TargetCharacter = target;
			caster.SkillCastCallback(skill);
			// Last throws if the cast sent no SkillModuleMessage.
			return sent.OfType<SkillModuleMessage>().Last();
		}

		[Fact]
		public void DefenseIsTakenOffTheAttackUnlessTheSkillIgnoresIt()
		{
			Setup();
			// Only hit and dodge are queued, so the critical draw gets 0.99 and the hit is not
			// critical.
			Rolls(0.5, 0.99);
			var hit = Cast(attacker, 1001, defender).HpDamages.Single();
			Assert.Equal(60, hit.Value);
			// 100 − 60 leaves 40.
			Assert.Equal(40, hit.HP);
			Assert.Equal(40, defender.Model.Param.Hp);

			Rolls(0.5, 0.99);
			// Ignoring defense gives the full 100, and Value reports all 100 even though only 40
			// HP remained.
			Assert.Equal(100, Cast(attacker, 1002, defender).HpDamages.Single().Value);
			Assert.True(defender.Model.IsDead());
		}

		[Fact]
		public void ACriticalRollDoublesTheHitByTheConfiguredFactor()
		{
			Setup();
			// Rolls: hit, dodge, critical. Crit 10000 gives a critical probability of about 0.96.
			Rolls(0.5, 0.5, 0.5);
			var message = Cast(attacker, 1001, defender);
			Assert.True(message.IsCritical);
			// 60 × the crt factor 2 = 120.
			Assert.Equal(120, message.HpDamages.Single().Value);
			Assert.True(defender.Model.IsDead());
		}

		[Fact]
		public void ADodgedHitDealsNothing()
		{
			// A dodge of 1 writes 1000 into the "dr" block.
			Setup(dodge: 1f);
			Rolls(0.5, 0.5, 0.5);
			var hit = Cast(attacker, 1001, defender).HpDamages.Single();
			Assert.True(hit.IsDodge);
			Assert.Equal(0, hit.Value);
			Assert.Equal(100, defender.Model.Param.Hp);
		}

		[Fact]
		public void PhysicalResistanceFromTheMasterCutsTheDamage()
		{
			// "rp" is the physical resistance alias of App.Model.Resistance.
			Setup("\"rp\":{\"min\":0.5,\"max\":0.5}");
			Rolls(0.5, 0.99);
			var hit = Cast(attacker, 1001, defender).HpDamages.Single();
			// 60 × 0.5 = 30, and WeakMagfication carries the 0.5 factor.
			Assert.Equal(30, hit.Value);
			Assert.Equal(0.5f, hit.WeakMagfication, 3);
		}

		[Fact]
		public void ElementResistanceIsBoundedByTheConfiguredLimit()
		{
			// Fire resistance 0.9 would leave 6 of the 60; the config bounds it to 0.5.
			Setup("\"fr\":{\"min\":0.9,\"max\":0.9}");
			Rolls(0.5, 0.99);
			// 60 × (1 − 0.5) = 30.
			Assert.Equal(30, Cast(attacker, 1006, defender).HpDamages.Single().Value);
		}

		[Fact]
		public void AHealStopsAtMaxHp()
		{
			Setup();
			Rolls(0.5, 0.99);
			Cast(defender, 1001, ally);

			// A heal draws only its critical, and 0.99 keeps this one non-critical.
			Rolls(0.99);
			// The defender's 30 took 30 off; heal 30 + 50 = 80, but only the 30 that is missing is restored.
			var heal = Cast(attacker, 1003, ally).HpHeals.Single();
			Assert.Equal(30, heal.Value);
			// The ally is at 70; 70 + 30 stops at the maximum of 100.
			Assert.Equal(100, heal.HP);
			Assert.Equal(100, ally.Model.Param.Hp);
		}

		[Fact]
		public void ALethalHitKillsAPlainHealLeavesTheDeadAndAReviveRaisesThem()
		{
			Setup();
			Rolls(0.5, 0.99);
			// The defender's Smash ignores defense and multiplies the hit, taking all of the
			// ally's 100 HP.
			var hit = Cast(defender, 1005, ally).HpDamages.Single();
			Assert.Equal(0, hit.HP);
			Assert.True(ally.Model.IsDead());
			Assert.NotNull(ally.AbilityCollection.GetAbility(StatusType.Death));

			Rolls(0.99);
			// A plain heal on a dead target produces no HpHeals entry at all.
			Assert.Empty(Cast(attacker, 1003, ally).HpHeals);
			Assert.True(ally.Model.IsDead());

			// Revive draws only its critical too.
			Rolls(0.99);
			var revive = Cast(attacker, 1004, ally).HpHeals.Single();
			Assert.True(revive.IsRivive);
			Assert.Equal(30, revive.HP);
			Assert.False(ally.Model.IsDead());
		}

		[Fact]
		public void CriticalUpScalesCritByTheCriticalConfigs()
		{
			Setup();
			Rolls(0.99);
			// The attacker casts Focus on the ally, and UpdateParam runs before Param is read so
			// the applied status shows in it.
			Cast(attacker, 1007, ally);
			ally.UpdateParam();
			// Crit 10000, times 2 ("c") and 3 ("c_n"); the heal-magic ones would give 15625.
			Assert.Equal(60000f, ally.Model.Param.Crit);
		}

		[Fact]
		public void ElementResistanceLowersAStatusHitRate()
		{
			Setup();
			Rolls(0.5, 0.5);
			Cast(attacker, 1008, defender);
			// With no resistance, the 0.7 rate beats the 0.5 roll, so the status lands.
			Assert.NotNull(defender.AbilityCollection.GetAbility(StatusType.ResFire));

			// Fire resistance 0.5 takes the 0.7 down to 0.2, under the roll.
			Setup("\"fr\":{\"min\":0.5,\"max\":0.5}");
			// The second Setup builds a new defender, so no ResFire carries over from the first
			// cast.
			Rolls(0.5, 0.5);
			Cast(attacker, 1008, defender);
			Assert.Null(defender.AbilityCollection.GetAbility(StatusType.ResFire));
		}

		[Fact]
		public void AMissingMonsterFallsBackToTheFirstCachedOne()
		{
			Setup();
			var monsters = MasterCacher<MonsterCacher, MonsterBase>.Instance();
			// Both 99 and 999 match nothing in the cache, and each lookup returns the first cached
			// base, id 1.
			Assert.Equal(1, monsters.FindFromIDAndLevel(99).id);
			Assert.Equal(1, monsters.FindFromLevelId(999).id);
		}
	}
}
