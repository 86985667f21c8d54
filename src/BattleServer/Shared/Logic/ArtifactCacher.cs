/*
 * Lists the cached Artifact rows whose position equals the given one, in the order the cacher
 * enumerates them.
 */
using System.Collections.Generic;
using System.Linq;
using BattleServer.Shared.Util;
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
	public class ArtifactCacher : MasterCacher<ArtifactCacher, Artifact>
	{
		public IEnumerable<Artifact> FindFromPosition(Artifact.Position position)
		{
			return this.Where(item => item.position == position);
		}
	}
}
