/*
 * Pairs the tutorial master asset with TutorialJson, the shape its Master attribute names for
 * loading /master/tutorial.
 */
using App.Model;
using App.Model.Master;
using App.Util;

namespace App.Model.MasterAssets
{
	[Master("/master/tutorial", typeof(TutorialJson))]
	class TutorialAsset : MasterAssetBase
	{
		public Model.Master.Tutorial[] tutorials = new Model.Master.Tutorial[0];
	}

	class TutorialJson
	{
		public Model.Master.Tutorial[] tutorials = new Model.Master.Tutorial[0];
	}
}
