/*
 * Parsing helpers that return a default instead of failing on null or empty text, plus
 * comma-separated list parsers built on them.
 */
using System;

namespace BattleServer.Shared.Util
{
    public static class StringUtil
    {
        /// <summary>
        /// Null or empty search text returns the default without reading the list. Otherwise the
        /// first culture-aware exact match wins.
        /// </summary>
        public static int GetStringIndex(string[] str_list, string str, int defaultValue = 0)
        {
            if (string.IsNullOrEmpty(str))
            {
                return defaultValue;
            }

            // The int counter covers lists of any length, so the scan always ends.
            for (int i = 0; i < str_list.Length; i++)
            {
                if (str.CompareTo(str_list[i]) == 0)
                {
                    return i;
                }
            }

            return defaultValue;
        }

        public static int ParseInt(string str, int defaultValue = 0)
        {
            if (string.IsNullOrEmpty(str))
            {
                return defaultValue;
            }

            try
            {
                // Any parse failure, including overflow or text like 1.5, falls back to the
                // default.
                return int.Parse(str);
            }
            catch
            {
                return defaultValue;
            }
        }

        public static float ParseFloat(string str, float defaultValue = 0)
        {
            if (string.IsNullOrEmpty(str))
            {
                return defaultValue;
            }
            // Unlike ParseInt, malformed text throws here.
            return float.Parse(str);
        }

        public static int[] ParseCSVInt(string str)
        {
            // Empty or invalid fields map to 0, so "1,,x,3" gives [1, 0, 0, 3]. A null string
            // throws.
            var split = str.Split(',');
            var array = new int[split.Length];

            for (int i = 0; i < split.Length; i++)
            {
                array[i] = ParseInt(split[i]);
            }
            return array;
        }

        public static float[] ParseCSVFloat(string str)
        {
            // Empty fields give 0, but a non-numeric field throws FormatException.
            var split = str.Split(',');
            var array = new float[split.Length];

            for (int i = 0; i < split.Length; i++)
            {
                array[i] = ParseFloat(split[i]);
            }
            return array;
        }
    }
}
