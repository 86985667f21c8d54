/*
 * Searches cached Tutorial rows: FindFromScenarioId returns the first row with the scenario ID, or
 * default when there is none. FindAllFromType returns all rows of a trigger type as an array,
 * which is empty when none match.
 */
using System.Linq;
using BattleServer.Shared.Util;
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
	public class TutorialCacher : MasterCacher<TutorialCacher, Tutorial>
	{
		public Tutorial FindFromScenarioId(string scenarioId)
		{
			return this.FirstOrDefault(tutorial => tutorial.scenario_id == scenarioId);
		}

		public Tutorial[] FindAllFromType(TutorialTriggerType type)
		{
			return this.Where(tutorial => tutorial.type == type).ToArray();
		}
	}
}
