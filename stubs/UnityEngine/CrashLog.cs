// Stands in for the engine's crash reporting service (UnityEngine.CrashLog): no crash reports are sent from here, so
// Init has nothing to start.
namespace UnityEngine.CrashLog
{
	public static class CrashReporting
	{
		public static void Init(string projectId, string appVersion, string userId)
		{
		}
	}
}
