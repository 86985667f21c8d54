/*
 * Holds NpcBase rows keyed by ID together with the NpcLevel array passed to Reset, and builds Npc
 * values from both through Npc.Create. Until Reset runs, the level array handed to Npc.Create is
 * null.
 */
using System.Collections.Generic;
using System.Linq;
using BattleServer.Shared.Util;
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
	public class NpcCacher : MasterCacher<NpcCacher, NpcBase>
	{
		private NpcLevel[] npcLevels;

		public IEnumerable<NpcLevel> MonsterLevels { get { return npcLevels; } }
		
		public void Reset(NpcBase[] bases, NpcLevel[] levels)
		{
			// ToDictionary throws ArgumentException when two bases share an id.
			Reset(bases.ToDictionary(b => b.id));
			npcLevels = levels;
		}

		public Npc FindFromIDAndLevel(int id, int level = 0)
			{ return Npc.Create(FindFromID(id), level, npcLevels); }

		/// <summary>
		/// Ignores id and always returns Npc.MaxLevel.
		/// </summary>
		public int FindMaxLevel(int id)
		{
			return Npc.MaxLevel;
		}
	}
}
