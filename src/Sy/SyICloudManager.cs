/*
 * Every method here does nothing except GetUiid, which writes one debug log line and returns null
 * whatever waitingSeconds is.
 */
using BattleServer.Shared.Model;
using BattleServer.Shared.UnityWrap;
using App.Util;


namespace Sy
{
	/// <summary>
	/// SyICloudManager.
	/// </summary>
	public class SyICloudManager
	{
		public static void Initialize()
		{
		}

		public static void SetUiid(string uiid)
		{
		}

		public static string GetUiid(int waitingSeconds)
		{
			DebugWrap.Log("SyICloudManager GetUiid");
			
			return null;
		}

		public static void RemoveUiid()
		{
		}
	}
}
