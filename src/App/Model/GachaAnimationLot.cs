/*
 * GachaAnimationLot is a Unity ScriptableObject asset that stores lot values per rarity for the
 * gacha presentation effects: time zones, lenses, pigeons, karasu, shooting stars, star lights and
 * moons. Lens and pigeon entries pair a rarity with a single lot. The other entries hold a list
 * that pairs each effect variant, taken from the enums on cEffectorAnimationGacha and
 * cEffectorGachaAccessaryController, with its own lot. The nested classes are Serializable so that
 * Unity can store them in the asset and edit them there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace App.Model
{
    public class GachaAnimationLot : ScriptableObject
    {
        /// <summary>
        /// The options for one rarity. rarity is a plain int, so nothing here stops two entries
        /// from sharing the same rarity.
        /// </summary>
        [Serializable]
        public class TimeZoneLots
        {
            public int rarity;
            public List<TimeZoneLot> lots = new List<TimeZoneLot>();
        }

        [Serializable]
        public class TimeZoneLot
        {
            public cEffectorAnimationGacha.TimeZone timeZone;
            public int lot;
        }

        /// <summary>
        /// Every list starts empty rather than null, so a newly created asset has no entries for
        /// any rarity until they are filled in.
        /// </summary>
        public List<TimeZoneLots> timeZones = new List<TimeZoneLots>();

        // =================================================================

        [Serializable]
        public class LensLots
        {
            public int rarity;
            public int lot;
        }

        /// <summary>
        /// Lens and pigeon settings hold one lot per rarity instead of a list of variants.
        /// </summary>
        public List<LensLots> lenses = new List<LensLots>();

        // =================================================================

        [Serializable]
        public class PigeonLots
        {
            public int rarity;
            public int lot;
        }

        public List<PigeonLots> pigeons = new List<PigeonLots>();

        // =================================================================

        [Serializable]
        public class KarasuLots
        {
            public int rarity;
            public List<KarasuLot> lots = new List<KarasuLot>();
        }

        [Serializable]
        public class KarasuLot
        {
            /// <summary>
            /// The karasu variant comes from an enum on cEffectorGachaAccessaryController, like the
            /// shooting star, star light and moon variants below.
            /// </summary>
            public cEffectorGachaAccessaryController.Karasu karasu;
            public int lot;
        }

        public List<KarasuLots> karasus = new List<KarasuLots>();

        // =================================================================

        [Serializable]
        public class ShootingStarLots
        {
            public int rarity;
            public List<ShootingStarLot> lots = new List<ShootingStarLot>();
        }

        [Serializable]
        public class ShootingStarLot
        {
            public cEffectorGachaAccessaryController.ShootingStar shootingStar;
            public int lot;
        }

        public List<ShootingStarLots> shootingStars = new List<ShootingStarLots>();

        // =================================================================

        [Serializable]
        public class StarLightLots
        {
            public int rarity;
            public List<StarLightLot> lots = new List<StarLightLot>();
        }

        [Serializable]
        public class StarLightLot
        {
            public cEffectorGachaAccessaryController.StarKira starLight;
            public int lot;
        }

        public List<StarLightLots> starLights = new List<StarLightLots>();

        // =================================================================

        [Serializable]
        public class MoonLots
        {
            public int rarity;
            public List<MoonLot> lots = new List<MoonLot>();
        }

        [Serializable]
        public class MoonLot
        {
            public cEffectorGachaAccessaryController.Moon moon;
            public int lot;
        }

        public List<MoonLots> moons = new List<MoonLots>();
    }
}
