// Stands in for the engine's GUIUtility: only the system clipboard, kept in memory.
namespace UnityEngine
{
	public static class GUIUtility
	{
		public static string systemCopyBuffer { get; set; }
	}
}
