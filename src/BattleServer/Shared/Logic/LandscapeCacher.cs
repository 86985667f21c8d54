/*
 * A MasterCacher for Landscape master rows, adding nothing to the base.
 */
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
	public class LandscapeCacher : MasterCacher<LandscapeCacher, Landscape>
	{
	}
}
