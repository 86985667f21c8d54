// Stand-in for the Adjust attribution SDK (namespace com.adjust.sdk): events are built and dropped;
// nothing is sent.
namespace com.adjust.sdk
{
	public class AdjustEvent
	{
		public AdjustEvent(string eventToken)
		{
		}

		public void setRevenue(double amount, string currency)
		{
		}
	}

	public class Adjust
	{
		public static void trackEvent(AdjustEvent adjustEvent)
		{
		}
	}
}
