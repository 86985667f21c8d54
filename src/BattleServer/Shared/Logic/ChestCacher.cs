/*
 * A MasterCacher for Chest master rows, adding nothing to the base.
 */
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
	public class ChestCacher : MasterCacher<ChestCacher, Chest>
	{
	}
}
