/*
 * Process-wide static switches for battle debugging. Every flag starts false, and the monster
 * parameter view defaults to HP and MP only.
 */
using UnityEngine;

namespace BattleServer.Shared.UnityWrap
{
    public class BattleDebug
    {
	    public static bool IsAnimaCamera;

        public static bool IsPlayerParamDebug;

        public static bool IsMonsterParamDebug;

        public enum MonsterParamDebugType
        {
            All,
            HpMp,
        }
        public static MonsterParamDebugType MonsterDebugType = MonsterParamDebugType.HpMp;

        public static bool IsRaceOff;
    }
}
