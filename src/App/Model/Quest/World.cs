/*
 * A quest world with its status and area groups, plus helpers: a grade from the group count, a
 * persisted lastWorldId, a stage-cleared lookup over loaded worlds, and checks for special world
 * ids.
 */
using App.Model.Master;
using App.Model.Users;
using BattleServer.Shared.Logic;
using PreviewLabs;
using Sy;

namespace App.Model.Quest
{
	public class World:ModelBase
	{
		public enum WorldStatusType
		{
			closed,		// 閉じてる
			open,		// 開いてる
			normal,		// ノーマル解放済
			hard,		// ハード解放済
			expert		// エキスパート解放済
		}
		
		public int world_id;
		public bool is_watched;
		public World.WorldStatusType status;
		public AreaGroup[] area_groups;
		
		public StageGradeType LatestGrade {
			get {
				// Casts the area group count to a grade, e.g. two groups give StageGradeType value
				// 2. A null area_groups throws.
				return (StageGradeType)area_groups.Length;
			}
		}

		public static int lastWorldId
		{
			get { return PreviewLabs.PlayerPrefs.GetInt("lastWorldId"); }
			set { PreviewLabs.PlayerPrefs.SetInt("lastWorldId", value); }
		}
		
		/// <summary>
		/// 指定ステージをクリアしているか調べる
		/// </summary>
		public static bool IsCleard(int stageId)
		{
			// Searches the quest service's worlds. A stage that is not found counts as not
			// cleared.
			var stage = QuestUtil.FindStage(stageId, Global.QuestService.worlds);
			if (stage == null)
			{
				return false;
			}
			return stage.is_cleared;
		}

		public bool IsEventWorld {
			get {
				return world_id == Master.World.EVENT_WORLD_ID_1;
			}
		}

		public bool IsAdventureMap {
			get {
				return world_id == Master.World.ADVENTURE_MAP_WORLD_ID_1;
			}
		}

		public bool IsWeekWorld {
			get {
				return world_id == Master.World.WEEK_MAP_WORLD_ID_1;
			}
		}

		public bool IsLabyrinthWorld {
			get {
				return world_id == Master.World.LABYRINTH_WORLD_ID_1;
			}
		}
	}
}
