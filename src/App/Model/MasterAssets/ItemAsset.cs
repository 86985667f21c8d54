/*
 * Item master asset with items and item bundles, mirrored by ItemJson; the alias makes Item refer
 * to the master item class.
 */
using App.Model.Master;

namespace App.Model.MasterAssets
{
    using Item = App.Model.Master.Item;
    [Master("/master/item", typeof(ItemJson))]
    class ItemAsset : MasterAssetBase
    {
        public Item[] items = new Item[] { };
        public ItemBundle[] item_bundles = new ItemBundle[] { };
    }

    class ItemJson
    {
        public Item[] items = new Item[] { };
        public ItemBundle[] item_bundles = new ItemBundle[] { };
    }
}
