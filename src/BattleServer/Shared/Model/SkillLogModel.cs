namespace BattleServer.Shared.Model
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Log of one skill use by UserId. Every list starts empty, so entries can be added without
    /// null checks.
    /// </summary>
    public class SkillLog
    {
        public int SkillId;
        public int UserId;

        /// <summary>
        /// One entry per affected target.
        /// </summary>
        public List<SkillTargetLog> TargetContents = new List<SkillTargetLog>();

        public List<SkillLogContents> ChangeSkills = new List<SkillLogContents>();
    }

    /// <summary>
    /// スキル攻撃後の被攻撃者の状態ログ
    /// </summary>
    public class SkillTargetLog
    {
        /// <summary> 対象者ID </summary>
        public int UserId;

        /// <summary> トリガー内容 </summary>
        public List<SkillLogContents> Trigger = new List<SkillLogContents>();

        /// <summary> HPダメージ内容 </summary>
        public List<SkillLogContents> HpDamage = new List<SkillLogContents>();

        /// <summary> MPダメージ内容 </summary>
        public List<SkillLogContents> MpDamage = new List<SkillLogContents>();

        /// <summary> 状態異常 </summary>
        public List<SkillLogContents> Status = new List<SkillLogContents>();
    }

    /// <summary>
    /// スキルを構成する一部の攻撃内容をクライアントに送る
    /// </summary>
    public class SkillLogContents
    {
        /// <summary> スキル結果の種類を表示するキー</summary>
        public string Key;
        /// <summary> 表示するメッセージの引数 </summary>
        public Object[] Contents;
        /// <summary> 省略可能項目の場合「true」、省略不可能な項目は「false」</summary>
        public bool IsSummary;
    }
}
