/*
 * Debug buttons open one dialog controller either without a request or on a chosen chat channel,
 * and close it again; each channel button builds a ControllerRequest holding a single channel
 * entry.
 */
using System.Collections.Generic;
using App.Controller;
using App.Controller.Chat;
using static App.Global;
using App.Model.Chat;
using App.Util;
using UnityEngine;

#region DEBUG
public class ChatDialogTest : MonoBehaviour
{
	[SerializeField]
	DialogController controller;

	Dictionary<ChannelType, ChatDictionary> chats;

	void OnGUI()
	{
		if( GUILayout.Button( "load default tab") )
		{
			LoadDefaultTab();
		}
		if( GUILayout.Button( "load open chat") )
		{
			LoadOpenChat();
		}
		if( GUILayout.Button( "load group chat") )
		{
			LoadGroupChat();
		}
		if( GUILayout.Button( "load friend chat") )
		{
			LoadFriendChat();
		}
		if( GUILayout.Button( "load feed") )
		{
			LoadFeed();
		}
		if( GUILayout.Button( "unload") )
		{
			Unload();
		}
	}


	void LoadDefaultTab()
	{
		// A null request is passed, so the dialog receives no channel entry at all.
		App.Global.SceneManager.LoadDialog( controller, null );
	}

	void LoadOpenChat()
	{
		var request = new ControllerRequest();
		// The four channel Load methods differ only in the ChannelType stored under the "channel"
		// key.
		request.Set( "channel", ChannelType.open );
		App.Global.SceneManager.LoadDialog( controller, request );
	}

	void LoadGroupChat()
	{
		var request = new ControllerRequest();
		request.Set( "channel", ChannelType.group );
		App.Global.SceneManager.LoadDialog( controller, request );
	}

	void LoadFriendChat()
	{
		var request = new ControllerRequest();
		request.Set( "channel", ChannelType.personal );
		App.Global.SceneManager.LoadDialog( controller, request );
	}

	void LoadFeed()
	{
		var request = new ControllerRequest();
		request.Set( "channel", ChannelType.feed );
		App.Global.SceneManager.LoadDialog( controller, request );
	}

	void Unload()
	{
		// Closes the same controller that every Load button opens, whichever channel it was loaded
		// with.
		App.Global.SceneManager.CloseDialog( controller );
	}

	void OnReceiveMessages(Channel channel, ChannelMessage[] messages)
	{
		foreach( var message in messages )
		{
		}
	}
}
#endregion//DEBUG
