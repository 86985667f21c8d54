/*
 * SaveLog sends to DebugWrap.SaveLog unforced, then, when enableConsoleDisp is true, also writes
 * straight to Unity's log regardless of EnableLogLevel.
 */
using System;

namespace BattleServer.Shared.UnityWrap
{
    public static class Log
    {
        public const bool EnableConsoleOut = true;

#pragma warning disable 612, 618
        [Obsolete("DebugWrap.Logなどを利用してください")]
        public static void SaveLog(object message, bool enableConsoleDisp = false)
        {
            DebugWrap.SaveLog(message, false);
            if (enableConsoleDisp) UnityEngine.Debug.Log(message);
        }
#pragma warning restore 612, 618
    }
}
