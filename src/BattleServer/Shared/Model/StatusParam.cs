/*
 * Struct bundling an ability with its source user id, a result value and a time limit; the
 * constructor defaults the last two to 0.
 */
using BattleServer.Logic;

namespace BattleServer.Shared.Model
{
    public struct StatusParam
    {
        public int sourceUserID;

        public Ability ability;

        public int ResultValue;

        public float timeLimit;

        public StatusParam(int sourceUserID, Ability ability, int resultValue = 0, float timeLimit = 0)
        {
            this.sourceUserID = sourceUserID;
            this.ability = ability;
            this.ResultValue = resultValue;
            this.timeLimit = timeLimit;
        }
    }
}
