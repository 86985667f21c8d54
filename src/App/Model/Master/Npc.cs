/*
 * Defines Npc, which derives from Monster but computes stats from per-level NpcLevel rows. Also
 * defines the raw base and level rows that Monster.Create and Npc.Create read.
 */
using System;
using System.Linq;
using JsonFx;

namespace App.Model.Master
{
	/// <summary>
	/// NPCモデルクラス
	/// </summary>
	public class Npc : Monster
	{
		/// <summary>
		/// This field is public, static and writable; changing it moves the upper bound used when
		/// no higher level row exists.
		/// </summary>
		public static int MaxLevel = 99; // NPCはMAXが99

		public Npc()
		{
		}

		/// <summary>
		/// With npcLevels null, only identity fields are set, and bs, re and level stay at their
		/// defaults.
		/// </summary>
		public static Npc Create(NpcBase npcBase, int level, NpcLevel[] npcLevels)
		{
			var npc = new Npc();
			npc.id = npcBase.id;
			npc.name = npcBase.name;
			npc.image_id = npcBase.image_id;
			npc.species = npcBase.species;
			npc.voice_id = npcBase.voice_id;
			npc.race = npcBase.race;
			if (npcLevels != null)
			{
				npcLevels = Array.FindAll(npcLevels, _npcLevel => _npcLevel.id == npcBase.id);
				// Rows for this NPC are expected in ascending level order, and the first row above
				// the requested level bounds the range. For example, rows at 1, 30 and 60 with
				// level 45 give index 2, an upper bound of 59 and current row 30. Level 70 finds
				// no higher row, so the last row applies up to MaxLevel 99. At least one matching
				// row at or below the requested level must exist, or npcLevels[index - 1] or
				// Last() throws.
				var index = Array.FindIndex(npcLevels, _npcLevel => _npcLevel.level > level);
				int descendRange = index < 0 ? MaxLevel : npcLevels[index].level - 1; // ＮＰＣはＬＶ９９まで
				var currentNpcLevel = index < 0 ? npcLevels.Last() : npcLevels[index - 1];
				var minRange = currentNpcLevel.level;
				npc.bs = currentNpcLevel.growth_params.basicStatus.CalcParams(level, minRange, descendRange, Monster.exponent);
				npc.re = currentNpcLevel.growth_params.resistance.CalcParams(level, minRange, descendRange, Monster.exponent);
				npc.level = level;
				npc.job_id = currentNpcLevel.job_id;
				npc.skill_ids = currentNpcLevel.skill_ids;
				npc.attachments = currentNpcLevel.attachments;
			}
			return npc;
		}
	}

	/// <summary>
	/// モンスターベースモデルクラス
	/// </summary>
	[Serializable]
	public class MonsterBase : ModelBase
	{
		public int id;
		public string name;
		public string image_id;
		public string species;
		public string voice_id;
		public string description;
		public float scale;
		public int size;
		public int race;
		public int is_metal;
		public GrowthParams growth_params;
		public float[] name_offset;
		public int resistance_appear = 1;   // デフォルト: 耐性アイコンを表示
		public int effect_damage;	// こうかだめージ
		public int dead_type; 		// 0:倒れ演出 1:倒れ演出を行わない
		public int is_big;			// big枠判定
	}

	/// <summary>
	/// モンスターレベルモデルクラス
	/// </summary>
	[Serializable]
	public class MonsterLevel : ModelBase
	{
		public int id;
		public int level;
		public int monster_level_id;
		public int hp;
		public int exp;
		public int lupi;
		public int strength;
		public int[] skill_ids;
		public int job_id;
		public MonsterAttach[] attachments;
		public AppearEffect appear;
	}

	/// <summary>
	/// NPCベースモデルクラス
	/// </summary>
	[Serializable]
	public class NpcBase : ModelBase
	{
		public int id;
		public string name;
		public string image_id;
		public string species;
		public string voice_id;
		public int race;
	}

	/// <summary>
	/// NPCレベルモデルクラス
	/// </summary>
	[Serializable]
	public class NpcLevel
	{
		public int id;
		public int level;
		public int job_id;
		public int[] skill_ids;
		public MonsterAttach[] attachments;
		public GrowthParams growth_params;
	}
}
