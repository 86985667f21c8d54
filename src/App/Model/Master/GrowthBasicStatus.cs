/*
 * Holds growth ranges for each basic stat under short JSON keys and turns them into concrete
 * values. GetGrowthParamDictionary lists only the stats whose max is nonzero, keyed by display
 * label. CalcParams evaluates each stat's growth curve at a level and stores the result in a
 * BasicStatus. The three-argument overload treats levels as starting at 1.
 */
using System;
using System.Collections.Generic;
using JsonFx;
using BattleServer.Shared.UnityWrap;

namespace App.Model.Master
{
    [Serializable]
    public class GrowthBasicStatus
    {
        [JsonName(Name = "h")]
        public GrowthParam hp;
        [JsonName(Name = "m")]
        public GrowthParam mp;
        [JsonName(Name = "ap")]
        public GrowthParam attackPhysical;
        [JsonName(Name = "am")]
        public GrowthParam attackMagic;
        [JsonName(Name = "dp")]
        public GrowthParam defancePhysical;
        [JsonName(Name = "dm")]
        public GrowthParam defanceMagic;
        [JsonName(Name = "hm")]
        public GrowthParam healMagic;
        [JsonName(Name = "s")]
        public GrowthParam speed;
        [JsonName(Name = "d")]
        public GrowthParam dodge;
        [JsonName(Name = "c")]
        public GrowthParam critical;
        [JsonName(Name = "ac")]
        public GrowthParam accuracy;

        public GrowthBasicStatus()
        {
        }

        /// <summary>
        /// Entries are added in the fixed order HP, MP, attack, defense, heal, speed, dodge,
        /// critical, accuracy, and any stat with max 0 is left out. For example, if only hp and
        /// speed are nonzero, the result has two entries. This method requires every field to be
        /// non-null.
        /// </summary>
        public Dictionary<string, GrowthParam> GetGrowthParamDictionary()
        {
            var dict = new Dictionary<string, GrowthParam>();
            if (hp.max != 0)
            {
                dict.Add("HP", hp);
            }
            if (mp.max != 0)
            {
                dict.Add("MP", mp);
            }
            if (attackPhysical.max != 0)
            {
                dict.Add("StatusTypeAtkPhyUp", attackPhysical);
            }
            if (attackMagic.max != 0)
            {
                dict.Add("StatusTypeAtkMagUp", attackMagic);
            }
            if (defancePhysical.max != 0)
            {
                dict.Add("StatusTypeDefPhyUp", defancePhysical);
            }
            if (defanceMagic.max != 0)
            {
                dict.Add("StatusTypeDefMagUp", defanceMagic);
            }
            if (healMagic.max != 0)
            {
                dict.Add("StatusTypeHealUp", healMagic);
            }
            if (speed.max != 0)
            {
                dict.Add("StatusTypeSpdUp", speed);
            }
            if (dodge.max != 0)
            {
                dict.Add("StatusTypeDodgeUp", dodge);
            }
            if (critical.max != 0)
            {
                dict.Add("StatusTypeCritUp", critical);
            }
            if (accuracy.max != 0)
            {
                dict.Add("StatusTypeAccuUp", accuracy);
            }
            return dict;
        }
        
        public BasicStatus CalcParams(int level, int minLevel, int maxLevel, float exponent)
        {
            // A null stat gives 0. Each value is cut toward zero by the int cast, so 123.9 becomes
            // 123.
            return new BasicStatus
            {
                hp = hp == null ? 0 : (int)hp.CalcParam(level, minLevel, maxLevel, exponent),
                mp = mp == null ? 0 : (int)mp.CalcParam(level, minLevel, maxLevel, exponent),
                attack_physical = attackPhysical == null ? 0 : (int)attackPhysical.CalcParam(level, minLevel, maxLevel, exponent),
                attack_magic = attackMagic == null ? 0 : (int)attackMagic.CalcParam(level, minLevel, maxLevel, exponent),
                defance_physical = defancePhysical == null ? 0 : (int)defancePhysical.CalcParam(level, minLevel, maxLevel, exponent),
                defance_magic = defanceMagic == null ? 0 : (int)defanceMagic.CalcParam(level, minLevel, maxLevel, exponent),
                heal_magic = healMagic == null ? 0 : (int)healMagic.CalcParam(level, minLevel, maxLevel, exponent),
                speed = speed == null ? 0 : (int)speed.CalcParam(level, minLevel, maxLevel, exponent),
                dodge = dodge == null ? 0 : (int)dodge.CalcParam(level, minLevel, maxLevel, exponent),
                critical = critical == null ? 0 : (int)critical.CalcParam(level, minLevel, maxLevel, exponent),
                accuracy = accuracy == null ? 0 : (int)accuracy.CalcParam(level, minLevel, maxLevel, exponent)
            };
        }

        /// <summary>
        /// Levels are counted from 1 here.
        /// </summary>
        public BasicStatus CalcParams(int level, int maxLevel, float exponent)
        {
            return CalcParams(level, 1, maxLevel, exponent);
        }

    }
}
