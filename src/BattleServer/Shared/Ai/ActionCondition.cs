/*
 * Serializable condition records whose public fields JsonFx fills from JSON using the JsonName
 * keys. A field keeps loading only while its key string matches the data, whatever the field is
 * renamed to. No evaluation logic lives here.
 */
using System;
using BattleServer.Shared.Model;
using JsonFx;

namespace BattleServer.Shared.Ai
{
    [Serializable]
    public class TurnCondition
    {
        [JsonFx.JsonName(Name = "start")]
        public int StartTurn;

        /// <summary>
        /// Interval defaults to 1 and StartTurn to 0 when the JSON leaves them out.
        /// </summary>
        [JsonFx.JsonName(Name = "interval")]
        public int Interval = 1;
    }

    [Serializable]
    public class ParameterCondition
    {
        [JsonFx.JsonName(Name = "operand_type")]
        public ParameterOperandType OperandType;

        /// <summary>
        /// The JSON key is spelled oprator for every Operator field in these classes, so the data
        /// must use that exact spelling.
        /// </summary>
        [JsonFx.JsonName(Name = "oprator")]
        public FilterOperatorType Operator;

        [JsonFx.JsonName(Name = "operand_value")]
        public int OperandValue;
    }

    [Serializable]
    public class TotalParameterCondition
    {
        [JsonFx.JsonName(Name = "target_type")]
        public TotalParameterTargetType TargetType;

        [JsonFx.JsonName(Name = "operand_type")]
        public ParameterOperandType OperandType;

        [JsonFx.JsonName(Name = "oprator")]
        public FilterOperatorType Operator;

        [JsonFx.JsonName(Name = "operand_value")]
        public int OperandValue;
    }

    [Serializable]
    public class MemberCountCondition
    {
        [JsonFx.JsonName(Name = "target_type")]
        public TotalParameterTargetType TargetType;

        [JsonFx.JsonName(Name = "monster_level_id")]
        public int MonsterLevelId;
        
        [JsonFx.JsonName(Name = "oprator")]
        public FilterOperatorType Operator;

        [JsonFx.JsonName(Name = "operand_value")]
        public int OperandValue;
    }

    [Serializable]
    public class ResistCondition
    {
        [JsonFx.JsonName(Name = "status")]
        public StatusType Status;

        [JsonFx.JsonName(Name = "oprator")]
        public FilterOperatorType Operator;

        /// <summary>
        /// Unlike the other comparison classes, this value is read from the key operand, not
        /// operand_value.
        /// </summary>
        [JsonFx.JsonName(Name = "operand")]
        public int Operand;
    }

    [Serializable]
    public class StatusCondition
    {
        [JsonFx.JsonName(Name = "status")]
        public StatusType Status;

        [JsonFx.JsonName(Name = "value")]
        public int Value;

        [JsonFx.JsonName(Name = "group")]
        public int GroupId;

        /// <summary>
        /// Defaults to Or when the JSON leaves out and_or.
        /// </summary>
        [JsonFx.JsonName(Name = "and_or")]
        public LogicalOperatorType LogicalOperator = LogicalOperatorType.Or;
    }
}
