/*
 * Dictionary cache of AvatarSet records. GetList returns a new list of the sets whose avatar
 * gender matches.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
    public class AvatarSetCacher : MasterCacher<AvatarSetCacher, App.Model.Master.AvatarSet> {
        public List<AvatarSet> GetList(int gender) { return (from a in this where a.avatar.gender == gender select a).ToList<AvatarSet>(); }
    }
}
