/*
 * Array cache of AvatarParts records. Its lookups filter by id, part and gender. The one-argument
 * override ignores part and gender and returns the first record with a matching id.
 */
using System.Linq;
using System.Collections.Generic;
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
    public class AvatarPartsCacher : ArrayMasterCacher<AvatarPartsCacher, App.Model.Master.AvatarParts>
    {
        public AvatarParts FindFromID(int id, AvatarParts.AvatarPart type, int gender) { return this.FirstOrDefault<AvatarParts>(item => (item.id == id && item.parts == type && item.gender == gender)); }

        /// <summary>
        /// Builds a new list each call, in array order.
        /// </summary>
        public List<AvatarParts> GetList(AvatarParts.AvatarPart part, int gender) { return (from a in this where (a.parts == part && a.gender == gender) select a).ToList<AvatarParts>(); }

        public override AvatarParts FindFromID(int id)
        {
            return this.FirstOrDefault<AvatarParts>(ap => ap.id == id);
        }
    }
}
