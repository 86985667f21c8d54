/*
 * Weekly quest schedule: each row lists weekdays, area ids, a date range and a daily time window,
 * all kept as strings and parsed on each use. isOpen checks now against both ranges. GetTodayArea
 * collects the area ids of every cached row that runs on now's weekday and is open, and
 * FindTodaysArea filters a given area array down to those ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BattleServer.Shared.Logic;
using App.Model.Quest;

namespace App.Model.Master
{
	[Serializable]
	public class WeeklyQuest : ModelBase
	{
		public int id;
		public string[] weeks; // 開催曜日（Sun～Sat）
		public int[] area_ids; // 開催エリアIDリスト
		public string open_date; // 開催開始日（日付）
		public string close_date; // 開催終了日（日付）
		public string open_time; // 開催開始時間（時間）
		public string close_time; // 開催終了時間（時間）

		public DateTime openDate
		{
			get
			{
				// DateTime.Parse throws on empty or unparsable text rather than falling back.
				return DateTime.Parse(this.open_date);
			}
		}

		public DateTime closeDate
		{
			get
			{
				return DateTime.Parse(this.close_date);
			}
		}

		public DateTime openTime(DateTime now)
		{
			// Joins now's date with the time-of-day string, so "10:00" becomes 10:00 on the same
			// day as now.
			return DateTime.Parse(now.ToString("yyyy-MM-dd ") + this.open_time);
		}

		public DateTime closeTime(DateTime now)
		{
			return DateTime.Parse(now.ToString("yyyy-MM-dd ") + this.close_time);
		}

        /// <summary>
        /// 解放状態か
        /// </summary>
        public bool isOpen(DateTime now)
        {
            // Every bound is strict, so a moment equal to a bound counts as closed, and a
            // close_time earlier than open_time leaves no open moment in a day.
            if (openDate < now && closeDate > now && openTime(now) < now && closeTime(now) > now)
            {
                return true;
            }

            return false;
        }

		public static App.Model.Quest.Area[] FindTodaysArea(App.Model.Quest.Area[] areas, DateTime now)
		{
			var openAreaIds = GetTodayArea(now);

			// The key set is copied into an array so the filter can call Contains on it.
			int[] area_ids = new int[openAreaIds.Keys.Count];
			openAreaIds.Keys.CopyTo(area_ids, 0);

			return Array.FindAll(areas, (App.Model.Quest.Area a) =>
			{
				return area_ids.Contains(a.area_id);
			});
		}

		public static Dictionary<int, bool> GetTodayArea(DateTime now)
		{
			// "ddd" uses the invariant culture's abbreviated day name, so the weeks entries must
			// match it, such as "Sun".
			string dayOfWeek = now.ToString("ddd", System.Globalization.CultureInfo.InvariantCulture);

			Dictionary<int, bool> retDictionary = new Dictionary<int, bool>();

			var weeklyQuest = MasterCacher<WeeklyQuestCacher, WeeklyQuest>.Instance().ToList();

			foreach (WeeklyQuest wq in weeklyQuest.Where(w => w.weeks.Contains(dayOfWeek)))
			{
				if (wq != null && wq.isOpen(now))
				{
					foreach(var id in wq.area_ids)
					{
						// Area ids shared by several open rows collapse into one key; the value is
						// always true.
						retDictionary[id] = true;
					}
				}
			}

			return retDictionary;
		}

	}
}
