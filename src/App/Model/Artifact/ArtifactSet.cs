/*
 * Holds a named equipment set with equipped and dress loadouts plus stealth flags; it counts as
 * new while both loadouts are empty.
 */
using System.Collections.Generic;

namespace App.Model.Artifact
{
    public class ArtifactSet : ModelBase
    {
        public int id;
        public string name;
        public EquipmentStatus equips;
        public Dictionary<string, bool> stealth;
        public EquipmentStatus dress;

        public bool isNew
        {
            get
            {
                return (equips.artifacts.Count == 0 && dress.artifacts.Count == 0);
            }
        }
    }
}
