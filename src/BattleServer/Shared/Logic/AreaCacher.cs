/*
 * Singleton dictionary cache of Area master records keyed by integer, with no members of its own.
 */
using UnityEngine;
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
    public class AreaCacher : MasterCacher<AreaCacher, App.Model.Master.Area>
    {
    }

}
