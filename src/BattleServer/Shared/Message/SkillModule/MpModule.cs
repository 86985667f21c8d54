/*
 * MP skill results; MP damage reuses every HP damage field.
 */
using BattleServer.Logic;


namespace BattleServer.Shared.Message.SkillModule
{
    /// <summary>
    /// MPダメージモジュール
    /// </summary>
    public class MpDamageModule : HpDamageModule
    {
    }

    /// <summary>
    /// MP heal entry; carries the amount and the resulting MP.
    /// </summary>
    public class MpHealModule : SkillModuleBase
    {
        public int Value;
        public int MP;
    }
}
