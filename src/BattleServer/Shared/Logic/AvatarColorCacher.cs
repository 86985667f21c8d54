/*
 * Array cache of AvatarColor records. The two-argument lookup matches both id and part. The
 * override matches id alone and returns the first record in array order.
 */
using System.Linq;
using System.Collections.Generic;
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
    public class AvatarColorCacher : ArrayMasterCacher<AvatarColorCacher, App.Model.Master.AvatarColor>
    {
        public AvatarColor FindFromID(int id, AvatarColor.AvatarColorPart parts)
        {
            return this.FirstOrDefault<AvatarColor>(i => (i.id == id && i.parts == parts));
        }

        public List<AvatarColor> GetList(AvatarColor.AvatarColorPart part)
        {
            return (from c in this where c.parts == part select c).ToList<AvatarColor>();
        }

        public override AvatarColor FindFromID(int id)
        {
            return this.FirstOrDefault<AvatarColor>(ac => ac.id == id);
        }
    }
}
