namespace BattleServer.Shared.Model
{
    using System;
    using BattleServer.Shared.Ai;
    using JsonFx;

    /// <summary>
    /// スキルAIエレメント
    /// </summary>
    [Serializable]
    public class SkillAi
    {
        /// <summary>AIタイプ</summary>
        public enum AiType
        {
            /// <summary>スキル使用</summary>
            SkillUse,
            /// <summary>オートターゲット設定</summary>
            AutoTarget,
        }

        /// <summary>
        /// Role a rule targets. A rule without the "role" key keeps NONE. The values have no
        /// explicit numbers, so reordering or inserting members changes their integer values.
        /// </summary>
        public enum AiRole
        {
            PHY,
            MAG,
            TANK,
            HEALER,
            SPECIAL,
            NONE,
            SELF,
        }

        /// <summary> 条件対象が何かなど </summary>
        [JsonName(Name = "type")]
        public AiType Type;

        /// <summary> 優先順位 </summary>
        [JsonName(Name = "priority")]
        public int Priority;

        /// <summary> パラメータ条件設定 </summary> 
        [JsonName(Name = "parameter")]
        public ParameterCondition[] TargetParameterConditions;

        /// <summary> 抵抗力条件設定 </summary>
        [JsonName(Name = "resist")]
        public ResistCondition[] TargetResistConditions;

        /// <summary> 状態条件設定 </summary>
        [JsonName(Name = "status")]
        public StatusCondition[] TargetStatusConditions;

        /// <summary> ターン条件 </summary> 
        [JsonName(Name = "turn")]
        public TurnCondition TurnCondition = new TurnCondition();

        /// <summary> 対象グループのパラメータ条件 </summary>
        [JsonName(Name = "total_param")]
        public TotalParameterCondition[] TotalParameters;

        /// <summary> 対象の役割 </summary>
        [JsonName(Name = "role")]
        public AiRole TargetRole = AiRole.NONE;

        /// <summary> 対象の人数 </summary>
        [JsonName(Name = "member_count")]
        public MemberCountCondition[] MemberCountConditions;

        /// <summary> 1回しか使用しないフラグ </summary>
        [JsonName(Name = "one_time")]
        public bool OneTime;
    }

}
