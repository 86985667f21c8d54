/*
 * A labyrinth area's lock state, stages, round, monsters and rewards. title and recommendPower are
 * looked up from the cached area master by areaId on each read.
 */
using BattleServer.Shared.Logic;
using JsonFx;

namespace App.Model.Quest
{
	public class LabyrinthArea : ModelBase
	{
		public enum Status
		{
			locked,
			unlocked,
			clear
		}

		[JsonName(Name = "area_id")]
		public int areaId;
		[JsonName(Name = "floor_id")]
		public int floorId;
		public LabyrinthArea.Status status;
		public LabyrinthStage[] stages;
		public int round;
		public int[] monster_ids;
		[JsonName(Name = "first_rewards")]
		public BonusContent[] firstRewards;
		[JsonName(Name = "monster_rewards")]
		public BonusContent[] monsterRewards;

		public string title {
			get {
				return MasterCacher<AreaCacher, App.Model.Master.Area>.Instance().FindFromID(areaId).name;
			}
		}

		public string recommendPower {
			get {
				// Returned as text, so a recommend_power of 1200 reads as "1200".
				return MasterCacher<AreaCacher, App.Model.Master.Area>.Instance().FindFromID(areaId).recommend_power.ToString();
			}
		}
	}
}
