/*
 * NPC master asset and matching JSON class, each with an npcs array.
 */
using App.Model.Master;

namespace App.Model.MasterAssets
{
    [Master("/master/npc", typeof(NpcJson))]
    class NpcAsset : MasterAssetBase
    {
        public NpcBase[] npcs = new NpcBase[] { };
    }

    class NpcJson
    {
        public NpcBase[] npcs = new NpcBase[] { };
    }
}
