/*
 * Quest data: stage and quest ids, waves, users, ghost and NPC ids, a cleared flag, and optional
 * raid info with boss HP and an end time.
 */
using System;
using App.Model.Friend;

namespace BattleServer.Shared.Model
{
    public class QuestInfo
    {
        public int stage_id;
        public int quest_id;
        public Wave[] waves;
        public BattleUserStatus[] users;
        public int[] ghost_cids;
        public int[] npcs;
        public bool cleared;
		public RaidInfo raid_info;
    }

    public class RaidInfo
    {
	    public int boss_hp;
	    public DateTime endtime;
		public int limittime;
		
    }	
}
