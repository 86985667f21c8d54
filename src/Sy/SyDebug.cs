/*
 * Writes a prefixed log message only when the static enabled flag is set and the OutputDebugLog
 * config value parses as true.
 */
using BattleServer.Shared.UnityWrap;

namespace Sy
{
	/**
	 * Debug: デバッグ用のクラス.
	 */
	public class SyDebug
	{
		protected static bool enabled = true;
		
		/**
		 * Log:level info 相当のログ.
		 */
		public static void Log(string message)
		{
			if (enabled && SyConfig.OutputDebugLog) {
				DebugWrap.Log ("SollevikSDK:" + message, false);
			}
		}
	}
}
