// Stand-in for the SRDebugger add-ons the game calls (namespace SRDebugger): the user-info line for
// debug reports, and the Slack and ChatWork posters, whose posts go nowhere.
using System;

namespace SRDebugger
{
	public static class UserInfomation
	{
		public static string BuildUserInfo()
		{
			return Environment.MachineName + " " + Environment.OSVersion;
		}
	}

	public class SlackUtil
	{
		public static SlackUtil Get(string token, string proxy)
		{
			return new SlackUtil();
		}

		public void PostMessage(string text, string channel)
		{
		}
	}

	public static class ChatWorkUtil
	{
		public static void PostMessage(string text, string roomId)
		{
		}
	}
}
