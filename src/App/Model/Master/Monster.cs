/*
 * Builds runtime monster models from master rows. Monster.Create copies display fields from
 * MonsterBase. When a MonsterLevel is given, it also computes base status and resistance from the
 * growth parameters at that level and copies the level's rewards, skills and attachments.
 * Properties have protected setters, so their values come from Create or a subclass such as Npc.
 * MonsterAttach and AppearEffect are the attachment and appearance payloads carried by a level.
 */
using System;
using JsonFx;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Util;

namespace App.Model.Master
{
	/// <summary>
	/// モンスター付属モデルクラス
	/// </summary>
	[Serializable]
	public class MonsterAttach
	{
		public string bone = "root";
		public string path = "Artifact/Prefab/owos000010/owos000010";
		public string name = string.Empty;
		public float[] offset = new float[3];
		public float[] rotate = new float[3];
		/// <summary>
		/// Scale defaults to 1 on each axis, while offset and rotate default to zero vectors of
		/// three floats.
		/// </summary>
		public float[] scale = new float[] { 1f, 1f, 1f };
	}

	/// <summary>
	/// モンスター出現演出モデルクラス
	/// </summary>
	[Serializable]
	public class AppearEffect
	{
		public string effect;
	}

	/// <summary>
	/// モンスターモデルクラス
	/// </summary>
	public class Monster : ModelBase
	{
		public int id { get; protected set; }
		public int level_id { get; protected set; }
		public string name { get; protected set; }
		public string image_id { get; protected set; }
		public string species { get; protected set; }
		public string voice_id { get; protected set; }
		public string description { get; protected set; }
		public float scale { get; protected set; }
		public int size { get; protected set; }
		public int race { get; protected set; }
		public int is_metal { get; protected set; }
		public float[] name_offset { get; protected set; }
		public BasicStatus bs { get; protected set; }
		public Resistance re { get; protected set; }
		public int exp { get; protected set; }
		public int lupi { get; protected set; }
		public int strength { get; protected set; }
		public int level { get; protected set; } //このモンスターの戦闘力。つまりレベル補正済みのレベルを表しているのであり、常にこの引数にレベルを渡してやる必要はない。
		public int job_id { get; protected set; }
		public int[] skill_ids { get; protected set; }
		public MonsterAttach[] attachments { get; protected set; }
		public AppearEffect appear { get; protected set; }
		public int resistance_appear { get; protected set; }
		public bool ResistanceAppear { get { return resistance_appear != 0; } }
		public int effectDamage { get; protected set; }	// こうかだめージ
		public int deadType { get; protected set; } // 0:倒れ演出 1:倒れ演出を行わない
		public bool IsBig { get; protected set; } // big枠判定に使用

		public Monster()
		{
		}

		/// <summary>
		/// Without monsterLevel, only base fields are set: bs and re stay null, and level, exp and
		/// skill_ids keep their defaults.
		/// </summary>
		public static Monster Create(MonsterBase monsterBase, MonsterLevel monsterLevel = null)
		{
			var monster = new Monster();
			monster.id = monsterBase.id;
			monster.name = monsterBase.name;
			monster.image_id = monsterBase.image_id;
			monster.species = monsterBase.species;
			monster.voice_id = monsterBase.voice_id;
			monster.description = monsterBase.description;
			monster.scale = monsterBase.scale;
			monster.size = monsterBase.size;
			monster.race = monsterBase.race;
			monster.is_metal = monsterBase.is_metal;
			monster.name_offset = monsterBase.name_offset;
			monster.resistance_appear = monsterBase.resistance_appear;
			// For example, an effect_damage of -5 becomes 0, while positive values pass unchanged.
			monster.effectDamage = Math.Max(monsterBase.effect_damage, 0);	// こうかだめージが負の値を持つのは不正データなので0で上書き
			monster.deadType = monsterBase.dead_type;
			// Only exactly 1 sets IsBig; 0 or any other value gives false.
			monster.IsBig = monsterBase.is_big == 1;
			if (monsterLevel != null)
			{
				monster.level_id = monsterLevel.monster_level_id;
				// Growth curves are evaluated against the shared maxLevel of 9999 and exponent of
				// 1.
				monster.bs = monsterBase.growth_params.basicStatus.CalcParams(monsterLevel.level, maxLevel, exponent);
				monster.re = monsterBase.growth_params.resistance.CalcParams(monsterLevel.level, maxLevel, exponent);
				// HP is overwritten after CalcParams, so the level row's hp wins over the curve.
				// Moving this line before the CalcParams call would lose it.
				monster.bs.hp = monsterLevel.hp;
				monster.exp = monsterLevel.exp;
				monster.lupi = monsterLevel.lupi;
				monster.strength = monsterLevel.strength;
				monster.level = monsterLevel.level;
				monster.job_id = monsterLevel.job_id;
				monster.skill_ids = monsterLevel.skill_ids;
				monster.attachments = monsterLevel.attachments;
				monster.appear = monsterLevel.appear;
			}
			return monster;
		}

		/// <summary>
		/// exponent and maxLevel are fixed at 1 and 9999, and Npc.Create also reads exponent.
		/// </summary>
		public static float exponent
		{
			get
			{
				return 1;
			}
		}

		public static int maxLevel
		{
			get
			{
				return 9999;
			}
		}

		
		private static string ResourcesRootPath = "Monster/Model";
		
		/// <summary>
		/// モンスターリソースのパスを取得する
		/// </summary>
		public string GetResourcePath()
		{
			// Combines "Monster/Model" with the same formatted image_id that GetResourceFileName
			// returns, so the path and the file name stay in step.
			return BattleServer.Shared.Util.Util.PathCombine(ResourcesRootPath, string.Format("{0:000000}", image_id));
		}

		/// <summary>
		/// モンスターリソースのファイル名を返却する
		/// </summary>
		public string GetResourceFileName()
		{
			return string.Format("{0:000000}", image_id);
		}

		public override string ToString()
		{
			return string.Format("id={0}, name={1}, level={2} job_id={3}, bs={4}, re={5}",
								id, name, level, job_id, bs, re);
		}
	}
}
