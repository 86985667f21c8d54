using System.Collections.Generic;
using System.Linq;
using BattleServer.Shared.Util;
using BattleServer.Shared.UnityWrap;
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
	public class MonsterCacher : MasterCacher<MonsterCacher, MonsterBase>
	{
		/// <summary>
		/// A monster's actions by their action ids on its actor: appearing, and falling when defeated,
		/// where it drops its loot.
		/// </summary>
		public enum Action
		{
			APPEAR = (int)App.View.Actor.FieldActiveCharacterViewStatus.BattleAppearFirstHalf,
			DROP = (int)App.View.Actor.FieldActiveCharacterViewStatus.BattleDisappearFirstHalf,
		}

		private MonsterLevel[] monsterLevels;
		
		public IEnumerable<MonsterLevel> MonsterLevels { get { return monsterLevels; } }
		
		public void Reset(MonsterBase[] bases, MonsterLevel[] levels)
		{
			// Duplicate base ids make ToDictionary throw before the levels are stored.
			Reset(bases.ToDictionary(b => b.id));
			monsterLevels = levels;
		}
		
		public Monster FindFromIDAndLevel(int id, int level = 0)
		{
			var monsterBase = FindFromID(id);
			// mi is null when no level row matches, and Monster.Create then receives null.
			var mi = monsterLevels.FirstOrDefault(ml => ml.id == id && ml.level == level);
			
			if (monsterBase == null)
			{
				DebugWrap.LogError("MonsterCacher.FindFromIDAndLevel(" + id + ", " + level + "); error. monster is null.");
				// When the id is missing, falls back to the first cached monster with no level data
				// rather than returning null.
				return Monster.Create(this.First(), null);
			}

			return Monster.Create(monsterBase, mi);
		}
		
		public Monster FindFromLevelId(int monsterLevelId)
		{
			// When no row has this level id, mi is null and monsterBase is left null for the
			// null check below.
			var mi = monsterLevels.FirstOrDefault(ml => ml.monster_level_id == monsterLevelId);
			var monsterBase = mi == null ? null : FindFromID(mi.id);
			
			if (monsterBase == null)
			{
				DebugWrap.LogError("MonsterCacher.FindFromLevelId(" + monsterLevelId+ "); error. monster is null.");
				return Monster.Create(this.First(), null);
			}

			return Monster.Create(monsterBase, mi);
		}
		
		public Monster FindStrongestMonster(int id)
		{
			var monsterBase = FindFromID(id);
			return FindStrongestMonster(monsterBase);
		}
		
		public Monster FindStrongestMonster(MonsterBase monster)
		{
			if (monster == null)
			{
				DebugWrap.LogWarning("monster is null");
				return null;
			}

			// Takes the last matching row, so "strongest" depends on the levels array being
			// ordered by ascending level.
			var mk = monsterLevels.LastOrDefault(ml => ml.id == monster.id);
			return Monster.Create(monster, mk);
		}
	}
}
