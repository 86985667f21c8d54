/*
 * Monster master asset and matching JSON class, each with a monsters array of MonsterBase rows.
 */
using App.Model.Master;

namespace App.Model.MasterAssets
{
    [Master("/master/monster", typeof(MonsterJson))]
    class MonsterAsset : MasterAssetBase
    {
        public MonsterBase[] monsters = new MonsterBase[] { };
    }

    class MonsterJson
    {
        public MonsterBase[] monsters = new MonsterBase[] { };
    }
}
