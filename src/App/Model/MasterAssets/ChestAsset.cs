/*
 * Chest master asset and matching JSON class, each with one chests array; the alias pins Chest to
 * the master class.
 */
using App.Model.Master;

namespace App.Model.MasterAssets
{
    using Chest = App.Model.Master.Chest;
    [Master("/master/chest", typeof(ChestJson))]
    class ChestAsset : MasterAssetBase
    {
        public Chest[] chests = new Chest[] { };
    }

    class ChestJson
    {
        public Chest[] chests = new Chest[] { };
    }
}
