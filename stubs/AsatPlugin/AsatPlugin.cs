// Stand-in for the AsatPlugin ad-tracking plug-in (global namespace): calls are accepted and nothing
// is sent.
public static class AsatPlugin
{
	public static bool sandbox;

	public static void Track()
	{
	}

	public static void Event(string eventKey, int count)
	{
	}

	public static void EventWithPrice(string eventKey, string currency, double price, int count)
	{
	}

	public static void DeleteDevice()
	{
	}
}
