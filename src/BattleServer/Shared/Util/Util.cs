/*
 * Miscellaneous helpers: path joining, JSON dumping and encoding through JsonFx, a
 * property-copying clone, and text checks for surrogates, spaces and newlines. Also a byte-length
 * validator that weighs characters by double-byte widths, and conversions to seconds since the
 * Unix epoch.
 */
using System;
using System.Text;
using System.Reflection;

namespace BattleServer.Shared.Util
{
    public static class Util
    {
        private const int SURROGATE_BYTE_LENGTH = 4;
        private const int UTF_FULLWIDTH_BYTE_LENGTH = 3;
        private const int SJIS_FULLWIDTH_BYTE_LENGTH = 2;
        private const int HALFWIDTH_BYTE_LENGTH = 1;

        public static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Adds a slash only when path1 lacks a trailing one, so a/ with b and a with b both give
        /// a/b. A leading slash on path2 is kept.
        /// </summary>
        public static string PathCombine(string path1, string path2)
        {
            if (path1.EndsWith("/"))
            {
                return string.Format("{0}{1}", path1, path2);
            }

            return string.Format("{0}/{1}", path1, path2);
        }

        public static void Dump(object obj)
        {
            var settings = new JsonFx.JsonWriterSettings();
            settings.DebugMode = true;
            var sb = new StringBuilder();
            new JsonFx.JsonWriter(sb, settings).Write(obj);
            BattleServer.Shared.UnityWrap.DebugWrap.Log(sb.ToString(), false);
        }

        public static string JsonEncode(object obj)
        {
            return JsonFx.JsonWriter.Serialize(obj);
        }

        /// <summary>
        /// Requires a public parameterless constructor. Only writable public properties are copied,
        /// so fields are skipped and reference values are shared with the original.
        /// </summary>
        public static object CloneObject(object o)
        {
            Type t = o.GetType();
            PropertyInfo[] properties = t.GetProperties();

            Object p = t.InvokeMember("", BindingFlags.CreateInstance, null, o, null);
            foreach (PropertyInfo pi in properties)
            {
                if (pi.CanWrite)
                {
                    object value = pi.GetValue(o, null);
                    pi.SetValue(p, value, null);
                }
            }
            return p;
        }

        public static bool IsSurrogate(this string text)
        {
            // Scans from the end and stops at the first surrogate half, so a lone half also
            // counts.
            for (int i = text.Length - 1; 0 <= i; i--)
            {
                if (char.IsSurrogate(text, i))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool HasSpace(string text)
        {
            if (0 <= text.IndexOf(" "))
            {
                return true;
            }
            // The second check is for the full-width ideographic space.
            if (0 <= text.IndexOf("　"))
            {
                return true;
            }
            return false;
        }

        public static bool HasNewLine(this string text)
        {
            return 0 <= text.IndexOf("\n") || 0 <= text.IndexOf("\r");
        }

        /// <summary>
        /// 文字列に含まれるサロゲートペア・全角文字を考慮してバイト数を文字毎に割り出して
        /// 最大最小を確認する
        /// </summary>
        /// <param name="text">比較文字列</param>
        /// <param name="max">最長</param>
        /// <param name="min">最短</param>
        /// <returns>範囲内の長さかどうか</returns>
        public static bool ValidateByteLength(string text, int max, int min = -1)
        {
            int len = 0;

            for (int index = 0; index < text.Length; index++)
            {
                // Each half of a pair adds 4, so a character made of two surrogates counts as 8.
                if (char.IsSurrogate(text, index))
                {
                    len += SURROGATE_BYTE_LENGTH;
                    continue;
                }

                int byteCount = Encoding.GetEncoding("UTF-8").GetByteCount(text[index].ToString());
                // Characters that take three UTF-8 bytes, such as kana and kanji, count as 2.
                // Every other character counts as 1, so "aあ" gives 3.
                if (byteCount == UTF_FULLWIDTH_BYTE_LENGTH)
                {
                    len += SJIS_FULLWIDTH_BYTE_LENGTH;
                }
                else
                {
                    len += HALFWIDTH_BYTE_LENGTH;
                }
            }

            // Both bounds are inclusive; the default min of -1 leaves only the maximum as a real
            // limit.
            return (len <= max && min <= len);
        }

        /// <summary>
        /// 現在の Unix Time（UTC）を取得する
        /// </summary>
        public static uint UnixTime
        {
            get
            {
                // Truncates to whole seconds; the uint cast holds up to 4294967295 seconds after
                // the epoch.
                return (uint)(DateTime.UtcNow - UNIX_EPOCH).TotalSeconds;
            }
        }

        /// <summary>
        /// Date オブジェクトを Unix Time（UTC）に変換する
        /// </summary>
        public static uint ToUnixTimestamp(System.DateTime datetime)
        {
            // ToUniversalTime treats an Unspecified kind as local time, and Floor rounds
            // fractional seconds down.
            return (uint)Math.Floor((datetime.ToUniversalTime() - UNIX_EPOCH).TotalSeconds);
        }
    }
}
