/*
 * Pairs the world master asset with WorldJson, the shape its Master attribute names for
 * /master/world.
 */
using App.Model;
using App.Model.Master;
using App.Util;

namespace App.Model.MasterAssets
{
	[Master("/master/world", typeof(WorldJson))]
	class WorldAsset : MasterAssetBase
	{
		public Model.Master.World[] worlds = new Model.Master.World[0];
	}

	class WorldJson
	{
		public Model.Master.World[] worlds = new Model.Master.World[0];
	}
}
