/*
 * Singleton dictionary cache of AvatarNpc master records, with no extra lookups.
 */
using UnityEngine;
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
    public class AvatarNpcCacher : MasterCacher<AvatarNpcCacher, App.Model.Master.AvatarNpc> { }
}
