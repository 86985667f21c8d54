/*
 * Pairs the tips master asset with TipsJson, the shape its Master attribute names for
 * /master/tips.
 */
using App.Model;
using App.Model.Master;
using App.Util;

namespace App.Model.MasterAssets
{
	[Master("/master/tips", typeof(TipsJson))]
	class TipsAsset : MasterAssetBase
	{
		public Model.Master.Tips[] tips = new Model.Master.Tips[0];
	}

	class TipsJson 
	{
		public Model.Master.Tips[] tips = new Model.Master.Tips[0];
	}
}
