/*
 * Enums that AI conditions are built from: filter and logical operators, the character parameters
 * an operand can name, and the set of characters a total covers.
 */
namespace BattleServer.Shared.Ai
{
    public enum FilterOperatorType
    {
        Equal,
        OrMore,
        OrLess,
        Larger,
        Smaller,
        Max,
        Min
    }

    public enum LogicalOperatorType
    {
        And,
        Or
    }

    public enum ParameterOperandType
    {
        Hp,
        HpPercent,
        MaxHp,
        Mp,
        MpPercent,
        MaxMp,
        PhyAtk,
        MagAtk,
        PhyDef,
        MagDef,
        Heal,
        Agility,
        Hate,
        Accu,
        Dodge,
        Crit,
        Random,
        /// <summary>
        /// These values differ from the matching Res members of StatusType (ResDeath is 17 here and
        /// 34 there, and this enum has no ResVirus), so a numeric cast between the two enums picks
        /// a different member.
        /// </summary>
        ResDeath,
        ResStone,
        ResSleep,
        ResPoison,
        ResConfusion,
        ResParalysis,
        ResBlind,
        ResSeal,
        ResStun,
        ResDelusion,
        ResFire,
        ResWater,
        ResEarth,
        ResWind,
        ResCold,
        ResThunder,
        ResLight,
        ResDark,
        ResPhy,
        ResMag
    }

    public enum TotalParameterTargetType
    {
        Enemy,
        Ally,
        All,
        AliveEnemy,
        AliveAlly,
        AliveAll,
        Self
    }
}
