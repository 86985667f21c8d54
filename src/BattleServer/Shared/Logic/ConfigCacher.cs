/*
 * Exposes the base class's Cache as the ClientConfig named Config.
 */
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
    public class ConfigCacher : SingleMasterCacher<ConfigCacher, ClientConfig>
    {
		public ClientConfig Config { get { return Cache; } }
    }
}
