/*
 * Comparers that order Artifact lists, each built on RecommendEquipment.Comparer, which walks
 * pairs of values and puts the artifact with the larger value in the first differing pair ahead.
 * NewTimeComparer puts the newest artifacts first. CanEquipComparer puts artifacts the current
 * user's job can equip first, then falls back to LevelComparer. The rarity, series and level
 * comparers chain several artifact and master fields. The stat comparers rank by one computed
 * status and then by lower cost. Only NewTimeComparer changes its inputs, by filling unixTime from
 * insDate when it is zero.
 */
using App.Model;
using App.Model.Artifact;
using BattleServer.Shared.UnityWrap;
using System;
using System.Collections;
using System.Collections.Generic;
using BattleServer.Shared.Util;


namespace App.Util
{
    class NewTimeComparer : IComparer<Artifact>
    {
        public NewTimeComparer()
        {
        }

        /// <summary>
        /// Sorts newest first: the larger unixTime comes first, and when times are equal the larger
        /// artifactId comes first.
        /// </summary>
        public int Compare(Artifact artifactA, Artifact artifactB)
        {
            // A zero unixTime is treated as not yet set and is filled from insDate as whole
            // seconds since the Unix epoch, so sorting changes the artifact itself and later
            // comparisons reuse the stored value.
            if (artifactA.unixTime == 0)
            {
                artifactA.unixTime = (uint)(artifactA.insDate.Subtract(BattleServer.Shared.Util.Util.UNIX_EPOCH).TotalSeconds);
            }
            if (artifactB.unixTime == 0)
            {
                artifactB.unixTime = (uint)(artifactB.insDate.Subtract(BattleServer.Shared.Util.Util.UNIX_EPOCH).TotalSeconds);
            }
            // The arguments run B then A, so a later time on A gives a negative result and A sorts
            // ahead.
            int noComparer = artifactB.unixTime.CompareTo(artifactA.unixTime);

            return noComparer == 0 ? RecommendEquipment.Comparer(artifactA.artifactId, artifactB.artifactId) : noComparer;
        }
    }

    class CanEquipComparer : IComparer<Artifact>
    {
        public CanEquipComparer()
        {
        }

        public int Compare(Artifact artifactA, Artifact artifactB)
        {
            // Each value is 1 when the current user's job_id is in the master's jobIds and 0
            // otherwise; comparing B to A puts equippable artifacts (1) before the rest (0).
            int equipA = artifactA.Master.jobIds.Contains(Global.UserService.OwnUser.job_id) ? 1 : 0;
            int equipB = artifactB.Master.jobIds.Contains(Global.UserService.OwnUser.job_id) ? 1 : 0;
            int canEquipComparer = equipB.CompareTo(equipA);

            // A new LevelComparer is created for each tie and decides the order among artifacts
            // that are equally equippable.
            return canEquipComparer == 0 ? new LevelComparer().Compare(artifactA, artifactB) : canEquipComparer;
        }
    }

    class RarityComparer : IComparer<Artifact>
    {
        public RarityComparer()
        {
        }

        public int Compare(Artifact artifactA, Artifact artifactB)
        {
            // Orders by rarity descending, then level descending, then artifactMasterId
            // descending.
            return RecommendEquipment.Comparer(artifactA.Master.rarity, artifactB.Master.rarity, artifactA.level, artifactB.level, artifactA.artifactMasterId, artifactB.artifactMasterId);
        }
    }

    class SeriesComparer : IComparer<Artifact>
    {
        public SeriesComparer()
        {
        }

        public int Compare(Artifact artifactA, Artifact artifactB)
        {
            // Uses the same keys as RarityComparer, but series_id replaces level as the second
            // key.
            return RecommendEquipment.Comparer(artifactA.Master.rarity, artifactB.Master.rarity, artifactA.Master.series_id, artifactB.Master.series_id, artifactA.artifactMasterId, artifactB.artifactMasterId);
        }
    }

    class LevelComparer : IComparer<Artifact>
    {
        public LevelComparer()
        {
        }

        public int Compare(Artifact artifactA, Artifact artifactB)
        {
            // An artifact with an artifactSynthesisGroupId above zero sorts after the other one. If
            // both have one, the order below applies.
            if (artifactA.Master.artifactSynthesisGroupId > 0 && artifactB.Master.artifactSynthesisGroupId <= 0)
            {
                return 1;
            }
            if (artifactB.Master.artifactSynthesisGroupId > 0 && artifactA.Master.artifactSynthesisGroupId <= 0)
            {
                return -1;
            }
            // When both or neither have a synthesis group, orders by level descending, then rarity
            // descending, then artifactMasterId descending.
            return RecommendEquipment.Comparer(artifactA.level, artifactB.level, artifactA.Master.rarity, artifactB.Master.rarity, artifactA.artifactMasterId, artifactB.artifactMasterId);
        }
    }

    class PhyOrderComparer : IComparer<Artifact>
    {
        public PhyOrderComparer()
        {
        }

        public int Compare(Artifact artifactA, Artifact artifactB)
        {
            // Orders by physical attack descending. On equal attack the costs are negated so the
            // cheaper artifact wins: costs 3 and 5 become -3 and -5, -3 is the larger, so the cost
            // 3 artifact sorts first.
            return RecommendEquipment.Comparer(artifactA.calculatedBasicStatus.attack_physical, artifactB.calculatedBasicStatus.attack_physical, -1 * artifactA.Master.cost, -1 * artifactB.Master.cost);
        }
    }

    class MagOrderComparer : IComparer<Artifact>
    {
        public MagOrderComparer()
        {
        }

        public int Compare(Artifact artifactA, Artifact artifactB)
        {
            // Uses the same scheme as PhyOrderComparer, with magic attack as the first key.
            return RecommendEquipment.Comparer(artifactA.calculatedBasicStatus.attack_magic, artifactB.calculatedBasicStatus.attack_magic, -1 * artifactA.Master.cost, -1 * artifactB.Master.cost);
        }
    }

    class DefPhyOrderComparer : IComparer<Artifact>
    {
        public DefPhyOrderComparer()
        {
        }

        public int Compare(Artifact artifactA, Artifact artifactB)
        {
            // Uses the same scheme, with physical defence as the first key and lower cost as the
            // tiebreak.
            return RecommendEquipment.Comparer(artifactA.calculatedBasicStatus.defance_physical, artifactB.calculatedBasicStatus.defance_physical, -1 * artifactA.Master.cost, -1 * artifactB.Master.cost);
        }
    }

    class DefMagOrderComparer : IComparer<Artifact>
    {
        public DefMagOrderComparer()
        {
        }

        public int Compare(Artifact artifactA, Artifact artifactB)
        {
            return RecommendEquipment.Comparer(artifactA.calculatedBasicStatus.defance_magic, artifactB.calculatedBasicStatus.defance_magic, -1 * artifactA.Master.cost, -1 * artifactB.Master.cost);
        }
    }

    class HPOrderComparer : IComparer<Artifact>
    {
        public HPOrderComparer()
        {
        }

        public int Compare(Artifact artifactA, Artifact artifactB)
        {
            return RecommendEquipment.Comparer(artifactA.calculatedBasicStatus.hp, artifactB.calculatedBasicStatus.hp, -1 * artifactA.Master.cost, -1 * artifactB.Master.cost);
        }
    }

    class MPOrderComparer : IComparer<Artifact>
    {
        public MPOrderComparer()
        {
        }

        public int Compare(Artifact artifactA, Artifact artifactB)
        {
            return RecommendEquipment.Comparer(artifactA.calculatedBasicStatus.mp, artifactB.calculatedBasicStatus.mp, -1 * artifactA.Master.cost, -1 * artifactB.Master.cost);
        }
    }

    class HealOrderComparer : IComparer<Artifact>
    {
        public HealOrderComparer()
        {
        }

        public int Compare(Artifact artifactA, Artifact artifactB)
        {
            return RecommendEquipment.Comparer(artifactA.calculatedBasicStatus.heal_magic, artifactB.calculatedBasicStatus.heal_magic, -1 * artifactA.Master.cost, -1 * artifactB.Master.cost); ;
        }
    }
}
