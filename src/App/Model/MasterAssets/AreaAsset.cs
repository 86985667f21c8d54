/*
 * Area master asset and its JSON-shaped twin, each holding an areas array, linked by the Master
 * attribute.
 */
using App.Model.Master;

namespace App.Model.MasterAssets
{
    [Master("/master/area", typeof(AreaJson))]
    class AreaAsset : MasterAssetBase
    {
        public Area[] areas = new Area[] { };
    }

    class AreaJson
    {
        public Area[] areas = new Area[] { };
    }
}
