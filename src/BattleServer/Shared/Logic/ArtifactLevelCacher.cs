/*
 * Finds an ArtifactLevel row by passing the level to FindFromID as its ID.
 */
using BattleServer.Shared.Util;
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
	public class ArtifactLevelCacher : MasterCacher<ArtifactLevelCacher, ArtifactLevel>
	{
		public ArtifactLevel Find(int level)
		{
			return FindFromID(level);
		}
	}
}
