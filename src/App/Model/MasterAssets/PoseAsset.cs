/*
 * Pose master asset and matching JSON class, each holding a poses array.
 */
using App.Model.Master;

namespace App.Model.MasterAssets
{
    [Master("/master/pose", typeof(PoseJson))]
    class PoseAsset : MasterAssetBase
    {
        public Pose[] poses = new Pose[] { };
    }

    class PoseJson
    {
        public Pose[] poses = new Pose[] { };
    }
}
