/*
 * Pairs the weekly quest master asset with WeeklyQuestJson for /master/weeklyarea. The
 * weekly_areas field name matches the JSON key directly.
 */
using App.Model;
using App.Model.Master;
using App.Util;

namespace App.Model.MasterAssets
{
	[Master("/master/weeklyarea", typeof(WeeklyQuestJson))]
	class WeeklyQuestAsset : MasterAssetBase
	{
		public Model.Master.WeeklyQuest[] weekly_areas = new Model.Master.WeeklyQuest[0];
	}

	class WeeklyQuestJson
	{
		public Model.Master.WeeklyQuest[] weekly_areas = new Model.Master.WeeklyQuest[0];
	}
}
