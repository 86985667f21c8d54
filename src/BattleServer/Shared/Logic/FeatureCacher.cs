/*
 * A MasterCacher for Feature master rows, adding nothing to the base.
 */
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
	public class FeatureCacher : MasterCacher<FeatureCacher, Feature>
	{
	}
}
