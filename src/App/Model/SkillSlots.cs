/*
 * Declares only a public EMPTY constant with value zero.
 */
using BattleServer.Shared.Logic;

using BattleServer.Shared.Model;

namespace App.Model
{
    public class SkillSlots : ModelBase
    {
        public const int EMPTY = 0;
    }
}
