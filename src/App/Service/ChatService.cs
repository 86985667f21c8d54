/*
 * Wraps the channel and guild chat endpoints as coroutines. Each call posts form data and copies
 * any result into a public field: channels, channelId, channel, a history array or the status
 * flag. Calls that return nothing go through VoidHttpClient. GetChannelById searches the channels
 * array, so RequestChatList must have filled it before it is called.
 */
using System.Collections;

namespace App.Service
{
	using System.Collections.Generic;

	using App.Model.Chat;

	using UnityEngine;

	public class ChatService : ServiceBase
	{
		/// <summary>
		/// Filled by RequestChatList; GetChannelById reads it.
		/// </summary>
		public Channel[] channels;

		public Channel channel;

		/// <summary>
		/// Set by SwitchOpenChatChannel and RequestSubscribe from the channel_id in the response.
		/// </summary>
		public int channelId;

		/// <summary>
		/// Filled from "group_max_num" through the JsonName mapping on ResponseChannelList.
		/// </summary>
		public int maxGroupChatMemberNum;

		/// <summary>
		/// Filled from "open_max_id" in the same response.
		/// </summary>
		public int maxOpenChannelNum;

		public int status;

		/// <summary>
		/// Raw history lines as strings; this service does not parse them further.
		/// </summary>
		public string[] responseChannelMessage;
		public string[] responseGuildChatMessage;
		public bool responseChatStatus;

		[UrlPath("/channel/list")]
		public IEnumerator RequestChatList(bool useCache = true)
		{
			string url = "/channel/list";
			var client = new HttpClient<ResponseChannelList>(url);
			// useCache is passed through to Execute; every other call here passes true.
			yield return client.Execute(null, useCache, true, null, true);

			ResponseChannelList clist = client.GetResult();
			channels = clist.channels;
			maxGroupChatMemberNum = clist.maxGroupChatMemberNum;
			maxOpenChannelNum = clist.maxOpenChannelNum;
		}

		public IEnumerator SwitchOpenChatChannel(int openId)
		{
			string url = "/channel/switch";

			// The open id is sent as its decimal string.
			Dictionary<string, string> postData = new Dictionary<string, string>() { { "open_id",openId.ToString() } };
			var client = new HttpClient<ResponseChannelId>(url);
			yield return client.Execute(postData, true, true, null, true);

			channelId = client.GetResult().channel_id;
		}

		public IEnumerator RequestSubscribe(string requestId)
		{
			string url = "/channel/subscribe";

			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("request_id", requestId);
			var client = new HttpClient<ResponseChannelId>(url);
			yield return client.Execute(postData, true, true, null, true);

			channelId = client.GetResult().channel_id;
		}

		/// <summary>
		/// Two overloads post to the same endpoint; this one sends only channel_id, and the one
		/// below also sends cid.
		/// </summary>
		public IEnumerator RequestUnsubscribe(string channelId)
		{
			string url = "/channel/unsubscribe";

			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("channel_id", channelId);
			var client = new VoidHttpClient(url);
			yield return client.Execute(postData, true, true, null, true);
		}

		/// <summary>
		/// RequestUnsubscribe
		/// </summary>
		/// <param name="channelId"></param>
		/// <returns></returns>
		public IEnumerator RequestUnsubscribe(string cid,string channelId)
		{
			string url = "/channel/unsubscribe";

			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("cid", cid);
			postData.Add("channel_id", channelId);
			var client = new VoidHttpClient(url);
			yield return client.Execute(postData, true, true, null, true);
		}

		public IEnumerator RequestCreate(string name, ChannelType type)
		{
			string url = "/channel/create";

			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("name", name);
			// The enum is sent by its member name from ToString, not its number.
			postData.Add("type", type.ToString());
			var client = new HttpClient<ResponseChannel>(url);
			yield return client.Execute(postData, true, true, null, true);

			// Create, delete and change each store the returned channel in the same field, so the
			// field holds whichever finished last.
			channel = client.GetResult().channel;
		}

		public IEnumerator RequestDelete(string channelId)
		{
			string url = "/channel/delete";

			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("channel_id", channelId);
			var client = new HttpClient<ResponseChannel>(url);
			yield return client.Execute(postData, true, true, null, true);

			channel = client.GetResult().channel;
		}

		public IEnumerator RequestChange(string channelId, string name)
		{
			string url = "/channel/change";

			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("name", name);
			postData.Add("channel_id", channelId);
			var client = new HttpClient<ResponseChannel>(url);
			yield return client.Execute(postData, true, true, null, true);

			channel = client.GetResult().channel;
		}

		/// <summary>
		/// Requests the invite.
		/// </summary>
		/// <returns>The invite.</returns>
		/// <param name="channelId">Channel identifier.</param>
		/// <param name="cid">Cid.</param>
		public IEnumerator RequestInvite(string channelId, int cid)
		{
			string url = "/channel/invite";

			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("cid", cid.ToString());
			postData.Add("channel_id", channelId);
			var client = new VoidHttpClient(url);
			yield return client.Execute(postData, true, true, null, true);
		}

		/// <summary>
		/// Requests the message.
		/// </summary>
		/// <returns>The message.</returns>
		/// <param name="channelId">Channel identifier.</param>
		/// <param name="cid">Cid.</param>
		/// <param name="message">Message.</param>
		public IEnumerator RequestMessage(string channelId, string cid, string message)
		{
			string url = "/channel/message";

			Dictionary<string, string> postData = new Dictionary<string, string>();
			// Empty or null channelId and cid are left out of the form, but message is always
			// sent.
			if (!string.IsNullOrEmpty(channelId))
			{
				postData.Add("channel_id", channelId);
			}
			if (!string.IsNullOrEmpty(cid))
			{
				postData.Add("cid", cid);
			}
			postData.Add("message", message);
			HttpClient client = new VoidHttpClient(url);
			yield return client.Execute(postData, true, true, null, true);
		}

		/// <summary>
		/// Gets the channel by identifier.
		/// </summary>
		/// <returns>The channel by identifier.</returns>
		/// <param name="id">Identifier.</param>
		public Channel GetChannelById(string id)
		{
			// A linear scan that returns the first channel whose id matches, or null when none
			// does.
			foreach (Channel channel in channels)
			{
				if (channel.id == id)
				{
					return channel;
				}
			}
			return null;
		}

		/// <summary>
		/// Requests the chat send.
		/// </summary>
		/// <returns>The chat send.</returns>
		/// <param name="message">Message.</param>
		public IEnumerator RequestChatSend(ChatProfile message)
		{
			string url = "/channel/chatsend";
			Dictionary<string, string> postData = new Dictionary<string, string>();
			// The whole profile is sent as one JSON string in the "chat" field.
			postData.Add("chat", JsonFx.JsonWriter.Serialize(message));
			HttpClient client = new VoidHttpClient(url);
			yield return client.Execute(postData, true, true, null, true);
		}
		/// <summary>
		/// Requests the chat history.
		/// </summary>
		/// <returns>The chat history.</returns>
		/// <param name="channelId">Channel identifier.</param>
		public IEnumerator RequestChatHistory(string channelId)
		{
			string url = "/channel/chathistory";
			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("channel_id", channelId);
			var client = new HttpClient<ResponseChatHistory>(url);
			yield return client.Execute(postData, true, true, null, true);

			responseChannelMessage = client.GetResult().chat;
		}

		/// <param name="message"></param>
		/// <param name="isQuestInvite"></param>
		/// <returns></returns>
		public IEnumerator RequestGuildChatSend(GuildChatProfile message, bool isQuestInvite)
		{
			string url = "/guild/chatsend";
			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData.Add("chat", JsonFx.JsonWriter.Serialize(message));
			// bool.ToString sends "True" or "False".
			postData.Add("quest_invite", isQuestInvite.ToString());
			HttpClient client = new VoidHttpClient(url);
			yield return client.Execute(postData, true, true, null, true);
		}

		public IEnumerator RequestGuildChatHistory()
		{
			string url = "/guild/chathistory";
			var client = new HttpClient<ResponseGuildChathistory>(url);
			yield return client.Execute(null, true, true, null, true);

			responseGuildChatMessage = client.GetResult().chat;
		}

		public IEnumerator RequestChatStatus()
		{
			string url = "/channel/chatstatus";
			var client = new HttpClient<ResponseChatStatus>(url);
			yield return client.Execute(null, true, true, null, true);

			responseChatStatus = client.GetResult().status;
		}

		private class ResponseChannelList
		{
			public Channel[] channels;

			/// <summary>
			/// Maps the JSON key to this field; the other response classes rely on matching field
			/// names instead.
			/// </summary>
			[JsonFx.JsonName(Name = "group_max_num")]
			public int maxGroupChatMemberNum;

			[JsonFx.JsonName(Name = "open_max_id")]
			public int maxOpenChannelNum;
		}

		private class ResponseChannel
		{
			public Channel channel;
		}

		private class ResponseChannelId
		{
			public int channel_id;
		}

		private class ResponseChatStatus
		{
			public bool status;
		}

		private class ResponseChatHistory
		{
			public string[] chat;
		}

		private class ResponseGuildChathistory
		{
			public string[] chat;
		}
	}
}
