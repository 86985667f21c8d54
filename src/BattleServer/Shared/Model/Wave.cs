/*
 * Wave data: an id, a boss flag, camera key-value strings, and the monsters, each with a number,
 * level id, bonus reward and ep.
 */
using System.Collections.Generic;
using App.Model;

namespace BattleServer.Shared.Model
{
	public class Wave
	{
		public int wave_id;
		public bool is_boss;
		public Dictionary<string, string> camera;
		public WaveMonster[] monsters;
	}

    public class WaveMonster
    {
        public int number;
        public int monster_level_id;
        public QuestRewardItem bonus;
        public int ep;
    }
}
