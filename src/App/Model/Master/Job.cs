/*
 * Models a job master row and decides whether a player may switch to it. CanChange walks the job's
 * parents, looking each one up in JobCacher's master data and then in the player's JobModel array.
 */
using System;
using JsonFx;
using App.Util;

namespace App.Model.Master
{
	/// <summary>
	/// ジョブモデルクラス
	/// </summary>
	[Serializable]
	public class Job : ModelBase
	{
		public int id;
		public string name;
		[JsonName("short_name")]
		public string shortName;
		public int rank;
		public int level_max;
		public Role role;
		public int hate;
		public App.Model.Job.Parent[] parents;
		[JsonName("ds")]
		public int default_skill;	// ※サーバが無い
		[JsonName("re")]
		public Resistance resistance;
		[JsonName("wsk")]
		public string weaponSortKey;
		[JsonName("gsk")]
		public string guardSortKey;
		[JsonName("bhf")]
		public bool bothHandFlag;
		public string open_date;	//※サーバが無い
		[JsonName("stid")]
		public int skillTreeTypeId;	//※サーバが無い

		public enum Role
		{
			PHY = 0,
			MAG = 1,
			TANK = 2,
			HEALER = 3,
			SPECIAL = 4,
			NONE = 5
		}

		/// <summary>
		/// 書式化された開放日文字列
		/// </summary>
		public DateTime openDate {
			get{
				return DateTime.Parse(open_date);
			}
		}

		/// <summary>
		/// アイコン名
		/// </summary>
		public string iconName {
			get {
				// Pads the id to at least two digits: id 7 gives "icon_job07", and id 123 gives
				// "icon_job123".
				return string.Format("icon_job{0}", id.ToString("00"));
			}
		}

		///<summary>
		/// そのジョブになれるかどうか。
		///</summary>
		public bool CanChange(JobModel[] jobs)
		{
			// ジョブツリー：始点
			if (parents.Length == 0)
			{
				return true;
			}
			else
			{
				// Every parent with a known master must be met, and one unmet parent fails the
				// check. For example, parent 3 at level 20 returns false while the player's job 3
				// is at level 15. Parents missing from JobCacher are skipped.
				foreach (var parent in parents)
				{
					// ジョブツリー：枝先から元のほうをたどる
					var pajob = global::BattleServer.Shared.Logic.JobCacher.Instance().FindMasterFromID(parent.parent_id);
					if (pajob == null) continue;

					// Player がここまでたどりつけない条件を検出する
					var pa = System.Array.Find(jobs, job => job.id == parent.parent_id);
					if (pa == null || pa.level < parent.parent_level)
					{
						return false;
					}
				}
			}
			return true;
		}
	}
}
