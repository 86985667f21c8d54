/*
 * Cached weekly quest master rows, looked up by id.
 */
using BattleServer.Shared.Model;
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
	/// <summary>
	/// ウィークリークエストキャッシャー
	/// </summary>
	public class WeeklyQuestCacher : MasterCacher<WeeklyQuestCacher, WeeklyQuest>
	{
		public WeeklyQuest FindMasterFromID(int id)
		{
			// Passes straight through to the base cacher's id lookup.
			return FindFromID(id);
		}
	}
}
