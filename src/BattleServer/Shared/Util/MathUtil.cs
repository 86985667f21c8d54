/*
 * Generic clamp for any self-comparable type.
 */
using System;
// 数学計算クラス

namespace BattleServer.Shared.Util
{
    public static class MathUtil
    {
        // Clamp
        public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
        {
            // Checked before max, so when min is above max a low value gets min: Clamp(5, 10, 0)
            // gives 10.
            if (value.CompareTo(min) < 0)
            {
                return min;
            }
            if (value.CompareTo(max) > 0)
            {
                return max;
            }
            return value;
        }
    }
}
