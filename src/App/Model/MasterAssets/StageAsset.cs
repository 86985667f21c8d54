/*
 * Pairs the stage master asset with StageJson, the shape its Master attribute names for
 * /master/stage.
 */
using App.Model;
using App.Model.Master;
using App.Util;

namespace App.Model.MasterAssets
{
	[Master("/master/stage", typeof(StageJson))]
	class StageAsset : MasterAssetBase
	{
		public Model.Master.Stage[] stages = new Model.Master.Stage[0];
	}

	class StageJson
	{
		public Model.Master.Stage[] stages = new Model.Master.Stage[0];
	}
}
