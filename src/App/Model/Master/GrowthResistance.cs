/*
 * Maps resistance names to growth ranges and builds a Resistance by evaluating each range at a
 * given level. The three-argument overload treats levels as starting at 1.
 */
using System;
using App.Util;
using BattleServer.Shared.UnityWrap;

namespace App.Model.Master
{
    [Serializable]
    public class GrowthResistance : ScriptableDictionary<string, GrowthParam>
    {
        public GrowthResistance()
        {
        }

        public Resistance CalcParams(int level, int maxLevel, float exponent)
        {
            return CalcParams(level, 1, maxLevel, exponent);
        }

        public Resistance CalcParams(int level, int minLevel, int maxLevel, float exponent)
        {
            var resistance = new Resistance();
            var propertyNames = resistance.GetFieldAliasList();
            // The loop walks the Resistance's alias list and not the dictionary keys. Aliases with
            // no entry keep their default value, and dictionary keys that are not aliases are
            // ignored.
            foreach (var propertyName in propertyNames)
            {
                GrowthParam param;
                if (!TryGetValue(propertyName, out param))
                {
                    continue;
                }

                var value = param.CalcParam(level, minLevel, maxLevel, exponent);
                resistance.SetValueWithAlias(propertyName, value);
            }

            return resistance;
        }
    }
}
