/*
 * NPC level master asset and JSON twin; unlike most assets here, both classes are public.
 */
using App.Model.Master;

namespace App.Model.MasterAssets
{
    [Master("/master/npclevel", typeof(NpcLevelJson))]
    public class NpcLevelAsset : MasterAssetBase
    {
        public NpcLevel[] levels = new NpcLevel[] { };
    }

    public class NpcLevelJson
    {
        public NpcLevel[] levels = new NpcLevel[] { };
    }
}
