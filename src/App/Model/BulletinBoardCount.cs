/*
 * Holds unread counts per target for each board type as string maps and turns one entry into
 * display text.
 */
using System;
using System.Collections.Generic;
using JsonFx;

namespace App.Model
{
    /// <summary>
    /// 未読情報
    /// </summary>
    public class BulletinBoardCount : ModelBase
    {
        /// <summary>
        /// Display cap; any larger count shows as "99+".
        /// </summary>
        public const Int32 max = 99;
        /// <summary>
        /// 未読ステイタス
        /// </summary>
        public bool status;

        /// <summary>
        /// エリア
        /// </summary>
        public Dictionary<string, string> area;

        /// <summary>
        /// ステージ
        /// </summary>
        public Dictionary<string, string> stage;

        /// <summary>
        /// 装備一覧
        /// </summary>
        public Dictionary<string, string> artifact;

        /// <summary>
        /// 偶成策
        /// </summary>
        public Dictionary<string, string> artifact_series;

        public BulletinBoardCount()
        {
        }

        /// <summary>
        /// 未読件数
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="key">Key.</param>
        public string getCountValue( BulletinBoard.Type type, string key)
        {
            string value = "0";
            Dictionary<string, string> dictionary = GetDictionary( type);
            if ( dictionary != null && dictionary.ContainsKey( key) == true) {
                // Counts are stored as text and parsed for the cap check: "120" becomes "99+"
                // while "5" is returned as is, and non-numeric text makes int.Parse throw.
                value = int.Parse( dictionary[key]) > max ? max.ToString() + "+" : dictionary[key];
            }
            // A missing key, a null map or a count of "0" all give an empty string, so zero shows
            // nothing.
            return value == "0" ? string.Empty : value;
        }

        private Dictionary<string, string> GetDictionary( BulletinBoard.Type type) {
            switch ( type) {
                case BulletinBoard.Type.area:
                    return area;
                case BulletinBoard.Type.artifact:
                    return artifact;
                case BulletinBoard.Type.artifact_series:
                    return artifact_series;
                case BulletinBoard.Type.stage:
                    return stage;
                default:
                    // Unknown types get an empty map, which getCountValue treats like a missing
                    // key.
                    return new Dictionary<string, string>();
            }
        }
    }
}
