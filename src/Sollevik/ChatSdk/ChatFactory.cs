using UnityEngine;

namespace Sollevik.ChatSdk
{
	/// <summary>
	/// Hands out the one chat service of the app, on its own "ChatService" object, which scene
	/// changes keep, so the service's Update goes on pumping the chat client.
	/// </summary>
	public class ChatFactory
	{
		private static ChatService service;

		public static IChatService GetService () {
			if (service == null) {
				GameObject serviceObject = new GameObject ("ChatService");
				GameObject.DontDestroyOnLoad (serviceObject);
				service = serviceObject.AddComponent<ChatService> ();
			}
			return service;
		}
	}
}
