/*
 * A MasterCacher for ArtifactSeries master rows, adding nothing to the base.
 */
using BattleServer.Shared.Util;
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
	public class ArtifactSeriesCacher : MasterCacher<ArtifactSeriesCacher, ArtifactSeries>
	{
	}
}
