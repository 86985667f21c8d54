namespace PhotonClient
{
	/// <summary>
	/// The online status the chat tells friends (ChatManager.SetOnlineStatus). Online is 2, the status
	/// set on connecting; Battle is shown while in a quest.
	/// </summary>
	public static class OnlineStatus
	{
		public const int Offline = 0;
		public const int Battle = 3;
	}
}
