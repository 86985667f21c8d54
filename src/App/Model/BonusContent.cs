using System;
using JsonFx;

namespace App.Model
{
    /// <summary>
    /// リソース
    /// </summary>
    public class BonusContent : ModelBase
    {
        /// <summary>
        /// 報酬種別
        /// </summary>
        public BonusContentType type;

        /// <summary>
        /// マスタID(日数マスタとか)
        /// </summary>
        public Int32 id;

        /// <summary>
        /// 数
        /// </summary>
        public Int32 quantity;

        /// <summary>
        /// 表示用の名前
        /// </summary>
        public String name;

        /// <summary>
        /// Nested rewards granted alongside this one. The field may be absent, so callers may find
        /// it null.
        /// </summary>
        [JsonName(Name = "add_contents")]
        public BonusContent[] addContents;
    }
}
