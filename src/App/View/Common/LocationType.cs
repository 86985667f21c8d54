/*
 * Sorts effect location types into character, map or unknown categories through a fixed lookup
 * table. Also defines a component that stores a from and a to location type for an effect.
 */
using System.Collections.Generic;

namespace App.View.Common {
    public class LocationTypeUtility {
        static Dictionary<LocationType, LocationCategory> locationTypeToCategory = new Dictionary<LocationType, LocationCategory>() {
            { LocationType.none, LocationCategory.unknown},
            { LocationType.effect_root, LocationCategory.character },
            { LocationType.effect_head_top, LocationCategory.character },
            { LocationType.effect_head_front, LocationCategory.character },
            { LocationType.effect_spine, LocationCategory.character },
            { LocationType.effect_spine_center, LocationCategory.character },
            { LocationType.effect_breath, LocationCategory.character },
            { LocationType.effect_scale, LocationCategory.character },
            { LocationType.shadow, LocationCategory.character },
            { LocationType.all, LocationCategory.map }
        };

        public static LocationCategory GetCategoryLocationType(LocationType type) {
            // The indexer throws KeyNotFoundException for any LocationType missing from the table,
            // so a new enum value needs an entry there. none maps to unknown and all maps to map.
            return locationTypeToCategory[type];
        }
    }

    public class EffectLocation : UnityEngine.MonoBehaviour {
        [UnityEngine.SerializeField]
        public LocationType from;

        [UnityEngine.SerializeField]
        public LocationType to;
    }
}
