/*
 * A debug chat screen drawn with immediate-mode GUI. A row of channel-type buttons picks a type, a
 * second row lists the channel ids of that type, and the selected channel's messages are shown as
 * text. Buttons start coroutines that ask Global.ChatService to create, delete or subscribe. The
 * ChatManager singleton's events, hooked up in Start and released in OnDestroy, refresh the id
 * list or the message text. The two selection indexes and channelIds are shared by every handler,
 * and channelType and channelId are both read from them, so the indexes must stay within their
 * arrays.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Util;
using App.Model.Chat;
namespace App.Controller
{
	public partial class ChatManagerTest : ControllerBase
	{
		private int selectedChannelTypeIndex = 0;
		private int selectedChannelIdIndex = 0;
		/// <summary>
		/// Stays null until OnInitialized runs or the selected type changes, which is why OnGUI
		/// skips the id grid while it is null.
		/// </summary>
		private string[] channelIds;
		private string[] channelTypes;
		private string textMessagesInChannel = string.Empty;
		private string textMessage = string.Empty;
		private string textChannel = string.Empty;
		private string guid = string.Empty;
		/// <summary>
		/// Turns the selected name back into the enum; the names come from Enum.GetNames in Start,
		/// so the parse matches while the index is in range.
		/// </summary>
		private ChannelType channelType
		{
			get { return (ChannelType)Enum.Parse(typeof(ChannelType), channelTypes[selectedChannelTypeIndex]); }
		}
		/// <summary>
		/// Reads channelIds at the current index, so callers need a loaded, non-empty list.
		/// </summary>
		private string channelId
		{
			get { return channelIds[selectedChannelIdIndex]; }
		}

		public void Start()
		{
			SySingleton<PhotonClient.ChatManager>.Instance.OnInitialized += OnInitialized;
			SySingleton<PhotonClient.ChatManager>.Instance.OnPublishedChannel += OnPublishedChannel;
			SySingleton<PhotonClient.ChatManager>.Instance.OnCreatedChannel += OnCreatedChannel;
			SySingleton<PhotonClient.ChatManager>.Instance.OnDeletedChannel += OnDeletedChannel;
			SySingleton<PhotonClient.ChatManager>.Instance.OnRenamedChannel += OnRenamedChannel;
			channelTypes = Enum.GetNames(typeof(ChannelType));
		}

		public void OnDestroy()
		{
			SySingleton<PhotonClient.ChatManager>.Instance.OnInitialized -= OnInitialized;
			SySingleton<PhotonClient.ChatManager>.Instance.OnPublishedChannel -= OnPublishedChannel;
			SySingleton<PhotonClient.ChatManager>.Instance.OnCreatedChannel -= OnCreatedChannel;
			SySingleton<PhotonClient.ChatManager>.Instance.OnDeletedChannel -= OnDeletedChannel;
			SySingleton<PhotonClient.ChatManager>.Instance.OnRenamedChannel -= OnRenamedChannel;
		}

		public void OnGUI ()
		{
			GUILayout.BeginArea (new Rect (0f, 100f, 400f, 500f));
			// Passing the array length as the column count lays all types out on one row; a change
			// resets the channel choice to the first id and reloads both the ids and the messages.
			int newChannelTypeIndex = GUILayout.SelectionGrid (selectedChannelTypeIndex, channelTypes, channelTypes.Length);
			if (selectedChannelTypeIndex != newChannelTypeIndex) {
				selectedChannelTypeIndex = newChannelTypeIndex;
				selectedChannelIdIndex = 0;
				channelIds = GetChannelIds (SySingleton<PhotonClient.ChatManager>.Instance.ChatInChannelType, channelType);
				UpdateTextMessages ();
			}
			if(channelIds != null) {
				int newChannelIdIndex = GUILayout.SelectionGrid (selectedChannelIdIndex, channelIds, channelIds.Length);
				if(selectedChannelIdIndex != newChannelIdIndex) {
					selectedChannelIdIndex = newChannelIdIndex;
					UpdateTextMessages();
				}
			}
			if (GUILayout.Button ("create")) {
				CoroutineWrapper.BeginCoroutine(Create());
			}
			if (GUILayout.Button ("delete")) {
				CoroutineWrapper.BeginCoroutine(Delete());
			}
			GUILayout.BeginHorizontal ();
			textChannel = GUILayout.TextField (textChannel, 200);
			if (GUILayout.Button ("subscribe")) {
				StartCoroutine(Subscribe (textChannel));
			}
			GUILayout.EndHorizontal ();
			if (channelType == ChannelType.personal) {
				GUILayout.BeginHorizontal ();
				guid = GUILayout.TextField (guid, 200);
				GUILayout.Label("cid");
				GUILayout.EndHorizontal();
			}
			GUILayout.BeginHorizontal();
			textMessage = GUILayout.TextArea (textMessage, 200);
			if (GUILayout.Button ("send")) {
				SendMessage (textMessage);
			}
			GUILayout.EndHorizontal ();
			GUILayout.Label (textMessagesInChannel);
			GUILayout.EndArea ();
			GUILayout.BeginArea(new Rect(500f, 100f, 500f, 500f));
			GUILayout.EndArea();
		}

		IEnumerator Subscribe (string channelId)
		{
			yield return CoroutineWrapper.BeginCoroutine(Global.ChatService.RequestSubscribe (channelId));
			yield return CoroutineWrapper.BeginCoroutine (UpdateChatList ());
		}

		IEnumerator Create ()
		{
			// Unity's integer Random.Range excludes the upper bound, so the name is a number from
			// 1000 to 9998, and the new channel is always a group channel.
			string name = UnityEngine.Random.Range (1000, 9999).ToString ();
			yield return CoroutineWrapper.BeginCoroutine (Global.ChatService.RequestCreate (name, ChannelType.group));
		}

		IEnumerator Delete ()
		{
			yield return CoroutineWrapper.BeginCoroutine (Global.ChatService.RequestDelete (channelId));
		}

		IEnumerator Rename ()
		{
			string name = UnityEngine.Random.Range (1000, 9999).ToString ();
			yield return CoroutineWrapper.BeginCoroutine (Global.ChatService.RequestChange (channelId, name));
		}

		void OnInitialized()
		{
			var dic = SySingleton<PhotonClient.ChatManager>.Instance.ChatInChannelType;
			foreach (var chat in dic.Values) {
				foreach(var channel in chat.Keys) {
					Debug.Log("subscribe channelId:" + channel.id);
				}
			}
			channelIds = GetChannelIds (SySingleton<PhotonClient.ChatManager>.Instance.ChatInChannelType, channelType);
		}

		/// <summary>
		/// Projects the Channel keys stored for one type to their ids, in the dictionary's key
		/// order; the outer dictionary needs an entry for that type.
		/// </summary>
		string[] GetChannelIds(Dictionary<ChannelType, App.Controller.Chat.ChatDictionary> chatInChannelType, ChannelType channelType)
		{
			return chatInChannelType [channelType].Keys.ToList ().ConvertAll (channel => channel.id).ToArray ();
		}

		void OnReceivedMessages(string channelId, List<ChannelMessage> messages)
		{
			foreach (var message in messages) {
				UnityEngine.Debug.Log ("received message channelId:" + channelId + " message:" + message.text + " cid:" + message.sender.cid);
			}
		}

		/// <summary>
		/// Rebuilds the text for the currently selected channel, whichever channel published.
		/// </summary>
		void OnPublishedChannel (Channel channel,ChannelMessage message)
		{
			UpdateTextMessages ();
		}

		void OnCreatedChannel (Channel channel)
		{
			CoroutineWrapper.BeginCoroutine (UpdateChatList ());
		}

		void OnDeletedChannel (Channel channel)
		{
			CoroutineWrapper.BeginCoroutine (UpdateChatList ());
		}

		void OnRenamedChannel (Channel channel)
		{
			CoroutineWrapper.BeginCoroutine (UpdateChatList ());
		}

		/// <summary>
		/// Waits for the channel list reload, then rereads the ids and clamps the selection: with
		/// three ids and index 2, deleting one leaves two ids and index 1, and an empty list gives
		/// index 0.
		/// </summary>
		IEnumerator UpdateChatList()
		{
			yield return CoroutineWrapper.BeginCoroutine(Global.UpdateChannelList (true));
			channelIds = GetChannelIds(SySingleton<PhotonClient.ChatManager>.Instance.ChatInChannelType, channelType);
			if (selectedChannelIdIndex >= channelIds.Length) {
				selectedChannelIdIndex = Math.Max (0, channelIds.Length - 1);
			}
		}

		void UpdateTextMessages ()
		{
			textMessagesInChannel = string.Empty;
			// Looks the channel up by id among the type's keys; when none matches the text stays
			// empty, otherwise each message adds a line "uid:<sender cid> text:<text>".
			Channel channel = SySingleton<PhotonClient.ChatManager>.Instance.ChatInChannelType [channelType].Keys.FirstOrDefault (item => item.id == channelId);
			if (channel != null) {
				List<ChannelMessage> messages = SySingleton<PhotonClient.ChatManager> .Instance.ChatInChannelType [channelType] [channel];
				foreach (var message in messages) {
					textMessagesInChannel += "uid:" + message.sender.cid + " text:" + message.text + "\n";
				}
			}
		}
	}
}
