/*
 * Mission master asset and JSON twin, each holding an explore mission array that starts empty.
 */
using App.Model.Master;

namespace App.Model.MasterAssets
{
    [Master("/master/mission", typeof(MissionJson))]
    class MissionAsset : MasterAssetBase
    {
        public ExploreMissionMaster[] explore = new ExploreMissionMaster[] { };
    }

    class MissionJson
    {
        public ExploreMissionMaster[] explore = new ExploreMissionMaster[] { };
    }
}
