/*
 * Holds one float per resistance: status ailments, elements, physical and magic, stat-down kinds
 * and races. Only the first twenty fields carry short JSON names, and only those twenty are paired
 * with a StatusType in GetValues, so only they feed the percent properties and the weakness and
 * strong lists. Everything else that walks the fields does so through reflection over all public
 * fields: the alias list, setting by alias, the label, and the + and * operators. Both operators
 * write into their left operand instead of building a new instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using JsonFx;
using BattleServer.Shared.Model;

namespace App.Model
{
    /// <summary>
    /// 耐性パラメータ
    /// </summary>
    [Serializable]
    public class Resistance
    {
        /// <summary>死亡耐性</summary>
        [JsonName(Name = "rd")]
        public Single resistance_death;

        /// <summary>石化耐性</summary>
        [JsonName(Name = "rt")]
        public Single resistance_stone;

        /// <summary>睡眠耐性</summary>
        [JsonName(Name = "rs")]
        public Single resistance_sleep;

        /// <summary>毒耐性</summary>
        [JsonName(Name = "ro")]
        public Single resistance_poison;

        /// <summary>混乱耐性</summary>
        [JsonName(Name = "rc")]
        public Single resistance_confusion;

        /// <summary>麻痺耐性</summary>
        [JsonName(Name = "ry")]
        public Single resistance_paralyses;

        /// <summary>暗闇耐性</summary>
        [JsonName(Name = "rb")]
        public Single resistance_blind;

        /// <summary>封印耐性</summary>
        [JsonName(Name = "rl")]
        public Single resistance_seal;

        /// <summary>スタン耐性</summary>
        [JsonName(Name = "rn")]
        public Single resistance_stun;

        /// <summary>幻惑耐性</summary>
        [JsonName(Name = "rz")]
        public Single resistance_delusion;

        /// <summary>火属性耐性</summary>
        [JsonName(Name = "fr")]
        public Single resistance_elem_fire;

        /// <summary>水属性耐性</summary>
        [JsonName(Name = "wr")]
        public Single resistance_elem_water;

        /// <summary>土属性耐性</summary>
        [JsonName(Name = "er")]
        public Single resistance_elem_earth;

        /// <summary>風属性耐性</summary>
        [JsonName(Name = "nr")]
        public Single resistance_elem_wind;

        /// <summary>氷属性耐性</summary>
        [JsonName(Name = "cr")]
        public Single resistance_elem_cold;

        /// <summary>雷属性耐性</summary>
        [JsonName(Name = "tr")]
        public Single resistance_elem_thunder;

        /// <summary>光属性耐性</summary>
        [JsonName(Name = "lr")]
        public Single resistance_elem_light;

        /// <summary>闇属性耐性</summary>
        [JsonName(Name = "dr")]
        public Single resistance_elem_dark;

        /// <summary>物理耐性</summary>
        [JsonName(Name = "rp")]
        public Single resistance_phy;

        /// <summary>魔法耐性</summary>
        [JsonName(Name = "rm")]
        public Single resistance_mag;

        /// <summary>能力低下耐性</summary>
        public Single resistance_phy_atk_down;
        /// <summary>
        /// These stat-down fields have no JsonName, so their alias is the field name itself. They
        /// are left out of GetValues, so they never appear in the weakness or strong lists, but +
        /// and * still add and multiply them.
        /// </summary>
        public Single resistance_phy_def_down;
        public Single resistance_mag_atk_down;
        public Single resistance_mag_def_down;
        public Single resistance_heal_down;
        public Single resistance_agi_down;
        public Single resistance_dod_down;
        public Single resistance_accu_down;
        public Single resistance_crit_down;

        /// <summary>種族耐性</summary>
        public Single resistance_race_humanoid;
        /// <summary>
        /// The race fields follow the same rule: their alias is the field name, they are absent
        /// from GetValues, and the reflection-based members still include them.
        /// </summary>
        public Single resistance_race_beast;
        public Single resistance_race_plant;
        public Single resistance_race_aquatic;
        public Single resistance_race_bird;
        public Single resistance_race_insect;
        public Single resistance_race_undead;
        public Single resistance_race_inorganic;
        public Single resistance_race_evil;
        public Single resistance_race_holy;
        public Single resistance_race_dragon;
        public Single resistance_race_odin;

        /// <summary>
        /// Every field starts at 0. A fresh instance therefore works as the start of a sum with +,
        /// but used as the right side of * it sets every field to 0.
        /// </summary>
        public Resistance() { }

        /// <summary>
        /// 表示用の百分率 (0.125 → 12.5)
        /// </summary>
        private static double ToPercent(float value)
        {
            // The float is widened to double before scaling, so 0.1f gives 10.000000149… and the
            // rounding to two places brings it back to 10.
            return Math.Round(value * 100.0, 2);
        }

        /// <summary>
        /// Each property converts one JSON-named field for display, for example resistance_death
        /// 0.3f → 30. resistance_phy and resistance_mag are exposed as Attack and Magic.
        /// </summary>
        public double resistanceDeathPercent { get { return ToPercent(resistance_death); } }
        public double resistancePetrificationPercent { get { return ToPercent(resistance_stone); } }
        public double resistanceSleepPercent { get { return ToPercent(resistance_sleep); } }
        public double resistancePoisonPercent { get { return ToPercent(resistance_poison); } }
        public double resistanceConfusePercent { get { return ToPercent(resistance_confusion); } }
        public double resistanceParalysesPercent { get { return ToPercent(resistance_paralyses); } }
        public double resistanceBlindPercent { get { return ToPercent(resistance_blind); } }
        public double resistanceSealPercent { get { return ToPercent(resistance_seal); } }
        public double resistanceStunPercent { get { return ToPercent(resistance_stun); } }
        public double resistanceDelusionPercent { get { return ToPercent(resistance_delusion); } }
        public double resistanceElemFirePercent { get { return ToPercent(resistance_elem_fire); } }
        public double resistanceElemWaterPercent { get { return ToPercent(resistance_elem_water); } }
        public double resistanceElemEarthPercent { get { return ToPercent(resistance_elem_earth); } }
        public double resistanceElemWindPercent { get { return ToPercent(resistance_elem_wind); } }
        public double resistanceElemColdPercent { get { return ToPercent(resistance_elem_cold); } }
        public double resistanceElemThunderPercent { get { return ToPercent(resistance_elem_thunder); } }
        public double resistanceElemLightPercent { get { return ToPercent(resistance_elem_light); } }
        public double resistanceElemDarkPercent { get { return ToPercent(resistance_elem_dark); } }
        public double resistanceAttackPercent { get { return ToPercent(resistance_phy); } }
        public double resistanceMagicPercent { get { return ToPercent(resistance_mag); } }

        /// <summary>
        /// 属性耐性か
        /// </summary>
        public static bool IsElement(StatusType type)
        {
            // This is a numeric range test on the enum, so it holds only while every element type,
            // and nothing else, lies between ResFire and ResDark.
            return type >= StatusType.ResFire && type <= StatusType.ResDark;
        }

        /// <summary>
        /// Elements the resistance is below zero for (the weaknesses), in StatusType order.
        /// </summary>
        public StatusType[] GetWeaknessElemType()
        {
            var types = new List<StatusType>();
            foreach (var pair in GetValues())
            {
                // Only the eight element entries can qualify. A value of exactly 0 counts as
                // neither weak nor strong.
                if (IsElement(pair.Key) && pair.Value < 0)
                {
                    types.Add(pair.Key);
                }
            }
            return types.ToArray();
        }

        /// <summary>
        /// Types the resistance is above zero for, in StatusType order.
        /// </summary>
        public StatusType[] GetStrongType()
        {
            var types = new List<StatusType>();
            foreach (var pair in GetValues())
            {
                // Unlike the weakness list, this one has no element filter: ailments, elements,
                // physical and magic all count when above 0.
                if (pair.Value > 0)
                {
                    types.Add(pair.Key);
                }
            }
            return types.ToArray();
        }

        private List<KeyValuePair<StatusType, float>> GetValues()
        {
            // The list is rebuilt on every call. Its order is the order both lists above are
            // returned in, and a field missing here is invisible to them.
            return new List<KeyValuePair<StatusType, float>>
            {
                new KeyValuePair<StatusType, float>(StatusType.ResDeath, resistance_death),
                new KeyValuePair<StatusType, float>(StatusType.ResStone, resistance_stone),
                new KeyValuePair<StatusType, float>(StatusType.ResSleep, resistance_sleep),
                new KeyValuePair<StatusType, float>(StatusType.ResPoison, resistance_poison),
                new KeyValuePair<StatusType, float>(StatusType.ResConfusion, resistance_confusion),
                new KeyValuePair<StatusType, float>(StatusType.ResParalysis, resistance_paralyses),
                new KeyValuePair<StatusType, float>(StatusType.ResBlind, resistance_blind),
                new KeyValuePair<StatusType, float>(StatusType.ResSeal, resistance_seal),
                new KeyValuePair<StatusType, float>(StatusType.ResStun, resistance_stun),
                new KeyValuePair<StatusType, float>(StatusType.ResDelusion, resistance_delusion),
                new KeyValuePair<StatusType, float>(StatusType.ResFire, resistance_elem_fire),
                new KeyValuePair<StatusType, float>(StatusType.ResWater, resistance_elem_water),
                new KeyValuePair<StatusType, float>(StatusType.ResEarth, resistance_elem_earth),
                new KeyValuePair<StatusType, float>(StatusType.ResWind, resistance_elem_wind),
                new KeyValuePair<StatusType, float>(StatusType.ResCold, resistance_elem_cold),
                new KeyValuePair<StatusType, float>(StatusType.ResThunder, resistance_elem_thunder),
                new KeyValuePair<StatusType, float>(StatusType.ResLight, resistance_elem_light),
                new KeyValuePair<StatusType, float>(StatusType.ResDark, resistance_elem_dark),
                new KeyValuePair<StatusType, float>(StatusType.ResPhy, resistance_phy),
                new KeyValuePair<StatusType, float>(StatusType.ResMag, resistance_mag),
            };
        }

        /// <summary>
        /// 耐性のローカライズキー
        /// </summary>
        public static string GetLocalizationKey(StatusType type)
        {
            // Builds the key from the enum name, for example ResFire → "StatusTypeResFire".
            // Renaming an enum member changes the key it looks up.
            return "StatusType" + type.ToString();
        }

        /// <summary>
        /// JSON名(なければフィールド名)の一覧
        /// </summary>
        public List<string> GetFieldAliasList()
        {
            var list = new List<string>();
            foreach (FieldInfo info in GetType().GetFields())
            {
                // Returns one entry per public field. A JSON-named field appears only under its
                // JSON name, such as "rd", never as resistance_death.
                list.Add(JsonNameAttribute.GetJsonName(info) ?? info.Name);
            }
            return list;
        }

        /// <summary>
        /// JSON名(なければフィールド名)で値を設定する
        /// </summary>
        public void SetValueWithAlias(string alias, float value)
        {
            foreach (FieldInfo info in GetType().GetFields())
            {
                // Matching follows the same rule as the alias list, so "resistance_death" matches
                // nothing and "rd" must be used. An alias that matches no field sets nothing and
                // gives no error.
                if (alias == (JsonNameAttribute.GetJsonName(info) ?? info.Name))
                {
                    // The boxed float fits because every public field is a Single.
                    info.SetValue(this, value);
                    return;
                }
            }
        }

        /// <summary>
        /// Labels only the first positive resistance that has a localize key, in field order.
        /// Returns null when none is above zero.
        /// </summary>
        public SkillLabelInfo GetLabel(string format)
        {
            var keys = App.Model.Master.Artifact.AliasToLocalizeKey;
            foreach (FieldInfo info in GetType().GetFields())
            {
                // Fields without a JsonName return null here and are skipped, so stat-down and
                // race resistances are never labelled.
                var alias = JsonNameAttribute.GetJsonName(info);
                var value = (float)info.GetValue(this);
                // The (float) unboxing above throws if a public field of another type is ever
                // added. That cast sits in this loop and in both operators.
                if (alias != null && keys.ContainsKey(alias) && value > 0)
                {
                    // For example, "rc" at 0.25f is passed as "25", together with the key mapped
                    // from "rc" and the caller's format.
                    return new SkillLabelInfo(format, keys[alias], ToPercent(value).ToString());
                }
            }
            return null;
        }

        /// <summary>
        /// Adds into r1 and returns that same instance, as BasicStatus does. A null right operand
        /// returns r1 unchanged.
        /// </summary>
        public static Resistance operator +(Resistance r1, Resistance r2)
        {
            // Only a null r2 is handled. If r1 is null and r2 is not, reading r1's fields through
            // reflection throws.
            if (r2 == null)
            {
                return r1;
            }
            foreach (FieldInfo info in typeof(Resistance).GetFields())
            {
                // Because this writes into r1, a + b changes a itself, and every other holder of a
                // sees the sum. For example, 0.1 + 0.2 leaves about 0.3 in a.
                info.SetValue(r1, (float)info.GetValue(r1) + (float)info.GetValue(r2));
            }
            // The caller gets back the same object it passed as r1.
            return r1;
        }

        /// <summary>
        /// Multiplies each field in place into r1 and returns it. A null right operand leaves r1
        /// unchanged.
        /// </summary>
        public static Resistance operator *(Resistance r1, Resistance r2)
        {
            if (r2 == null)
            {
                // With a null r2, r1 keeps its values, whereas a zero-filled r2 would set them all
                // to 0.
                return r1;
            }
            foreach (FieldInfo info in typeof(Resistance).GetFields())
            {
                // A field that is 0 in r2 zeroes r1's field, for example 0.5 × 0 = 0. Only a
                // factor of 1 leaves a field as it was.
                info.SetValue(r1, (float)info.GetValue(r1) * (float)info.GetValue(r2));
            }
            return r1;
        }
    }
}
