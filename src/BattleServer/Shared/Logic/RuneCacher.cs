/*
 * A MasterCacher for Rune master rows, adding nothing to the base.
 */
using BattleServer.Shared.Util;
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
	public class RuneCacher : MasterCacher<RuneCacher, Rune>
	{
	}
}
