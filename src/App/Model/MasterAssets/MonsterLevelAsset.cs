/*
 * Monster level master asset and JSON twin, each with a levels array that starts empty.
 */
using App.Model.Master;

namespace App.Model.MasterAssets
{
    [Master("/master/monsterlevel", typeof(MonsterLevelJson))]
    class MonsterLevelAsset : MasterAssetBase
    {
        public MonsterLevel[] levels = new MonsterLevel[] { };
    }

    class MonsterLevelJson
    {
        public MonsterLevel[] levels = new MonsterLevel[] { };
    }
}
