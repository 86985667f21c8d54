/*
 * Landscape master asset and matching JSON class, each holding a landscapes array that starts
 * empty.
 */
using App.Model.Master;

namespace App.Model.MasterAssets
{
    [Master("/master/landscape", typeof(LandScapeJson))]
    class LandScapeAsset : MasterAssetBase
    {
        public Landscape[] landscapes = new Landscape[] { };
    }

    class LandScapeJson
    {
        public Landscape[] landscapes = new Landscape[] { };
    }
}
