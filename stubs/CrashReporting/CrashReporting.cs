// Stand-in for Unity's crash-reporting plug-in (namespace UnityEngine.CrashLog): Init reports nothing.
namespace UnityEngine.CrashLog
{
	public static class CrashReporting
	{
		public static void Init(string projectId, string version, string userId)
		{
		}
	}
}
