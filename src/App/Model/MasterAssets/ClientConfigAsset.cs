/*
 * Client config asset and JSON twin, each holding one ClientConfig that is created non-null by
 * default.
 */
using App.Model.Master;

namespace App.Model.MasterAssets
{
    [Master("/master/config", typeof(ClientConfigJson))]
    class ClientConfigAsset : MasterAssetBase
    {
        public ClientConfig config = new ClientConfig();
    }

    class ClientConfigJson
    {
        public ClientConfig config = new ClientConfig();
    }
}
