/*
 * Scans the cached ExpansionCost array. FindFromID takes the first row with the ID, and
 * FindFromMax takes the last row of the type, in array order, whose count is at most max.
 */
using System.Linq;
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
	public class ExpansionCacher : ArrayMasterCacher<ExpansionCacher, ExpansionCost>
	{
		public override ExpansionCost FindFromID(int id)
		{
			return this.FirstOrDefault(expansion => expansion.id == id);
		}

		public ExpansionCost FindFromMax(ExpansionCostType type, int max)
		{
			return this.LastOrDefault(expansion => expansion.type == type && !(expansion.count > max));
		}
	}
}
