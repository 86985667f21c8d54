using App.Model.Artifact;

namespace App.Model.Users
{
    /// <summary>
    /// Fields use short names, presumably matching compact keys in the serialized data.
    /// </summary>
    public class HelperStatusModel : ModelBase
    {
        /// <summary>
        /// 条件文字列
        /// </summary>
        public string l;

        /// <summary>
        /// 効果
        /// </summary>
        public string v;
    }

    /// <summary>
    /// Supporting player entry; field names are kept short, matching its serialized form.
    /// </summary>
    public class HelperModel : ModelBase
    {
        /// <summary>
        /// クライアントID
        /// </summary>
        public int cid;

        /// <summary>
        /// ニックネーム
        /// </summary>
        public string nm;

        /// <summary>
        /// 応援コメント
        /// </summary>
        public string cm;

        /// <summary>
        /// アニマ
        /// </summary>
        public string ai;

        /// <summary>
        /// ステータス
        /// </summary>
        public HelperStatusModel[] si;

        /// <summary>
        /// 日付
        /// </summary>
        public System.DateTime ad;

        /// <summary>
        /// ジョブ
        /// </summary>
        public int job_id;

        /// <summary>
        /// 最大HP
        /// </summary>
        public int hp;

        /// <summary>
        /// 最大MP
        /// </summary>
        public int mp;

        /// <summary>
        /// レベル
        /// </summary>
        public int lv;

        /// <summary>
        /// スキルIDリスト
        /// </summary>
        public int[] skills;

        /// <summary>
        /// 武器リスト
        /// </summary>
        public HelperArtifact[] wp;
    }
}
