/*
 * Expansion cost master asset and matching JSON class, each with one costs array that starts
 * empty.
 */
using App.Model.Master;

namespace App.Model.MasterAssets
{
    [Master("/master/expansioncost", typeof(ExpansionCostJson))]
    class ExpansionCostAsset : MasterAssetBase
    {
        public ExpansionCost[] costs = new ExpansionCost[] { };
    }

    class ExpansionCostJson
    {
        public ExpansionCost[] costs = new ExpansionCost[] { };
    }
}
