// Stand-in for the SocialConnector plug-in (the OS share sheet): sharing opens nothing here.
namespace SocialConnector
{
	public static class SocialConnector
	{
		public static void Share(string text, string url)
		{
		}
	}
}
