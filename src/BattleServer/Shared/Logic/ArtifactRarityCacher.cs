/*
 * Finds an ArtifactRarity row by passing the rarity to FindFromID as its ID.
 */
using BattleServer.Shared.Util;
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
	public class ArtifactRarityCacher : MasterCacher<ArtifactRarityCacher, ArtifactRarity>
	{
		public ArtifactRarity Find(int rarity)
		{
			return FindFromID(rarity);
		}
	}
}
