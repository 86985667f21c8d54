// Stand-in for Photon Chat (ExitGames.Client.Photon.Chat: ChatClient, IChatClientListener, ChatState,
// AuthenticationValues). Photon's chat cloud can't be had: the clients of this process meet in one
// in-process chat server. A message published to a channel reaches every client subscribed to it, a
// private message every client of the named user, and a status every client that added that user as
// a friend; each client's listener hears of it on that client's next Service() call, with the
// sender's user id. It uses CustomAuthenticationType from src/CustomAuthenticationType.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

namespace ExitGames.Client.Photon.Chat
{
	public enum ChatState
	{
		Uninitialized,
		ConnectingToFrontEnd,
		ConnectedToFrontEnd,
		Disconnecting,
		Disconnected,
	}

	public interface IChatClientListener
	{
		void DebugReturn(DebugLevel level, string message);
		void OnDisconnected();
		void OnConnected();
		void OnChatStateChange(ChatState state);
		void OnGetMessages(string channelName, string[] senders, object[] messages);
		void OnPrivateMessage(string sender, object message, string channelName);
		void OnSubscribed(string[] channels, bool[] results);
		void OnUnsubscribed(string[] channels);
		void OnStatusUpdate(string user, int status, bool gotMessage, object message);
	}

	public class AuthenticationValues
	{
		public string UserId;
		public CustomAuthenticationType AuthType = CustomAuthenticationType.None;

		/// <summary>The chat server of this process asks no authentication: parameters are not kept.</summary>
		public void AddAuthParameter(string key, string value)
		{
		}
	}

	public class ChatClient
	{
		/// <summary>The chat server of this process: its connected clients and its channels' messages.</summary>
		static readonly List<ChatClient> clients = new List<ChatClient>();
		static readonly Dictionary<string, List<KeyValuePair<string, object>>> history = new Dictionary<string, List<KeyValuePair<string, object>>>();

		readonly IChatClientListener listener;
		readonly Queue<Action> incoming = new Queue<Action>();
		readonly HashSet<string> channels = new HashSet<string>();
		readonly HashSet<string> friends = new HashSet<string>();
		string userId;
		int status;
		object statusMessage;

		ChatState state;

		public string ChatRegion;

		public ChatClient(IChatClientListener listener, ConnectionProtocol protocol)
		{
			this.listener = listener;
		}

		public ChatState State
		{
			get { return state; }
		}

		bool CanChat
		{
			get { return state == ChatState.ConnectedToFrontEnd; }
		}

		public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
		{
			if (CanChat || authValues == null || string.IsNullOrEmpty(authValues.UserId))
				return false;
			userId = authValues.UserId;
			SetState(ChatState.ConnectingToFrontEnd);
			clients.Add(this);
			SetState(ChatState.ConnectedToFrontEnd);
			incoming.Enqueue(listener.OnConnected);
			return true;
		}

		/// <summary>Hands what arrived since the last call to the listener.</summary>
		public void Service()
		{
			for (int n = incoming.Count; n > 0; n--) incoming.Dequeue()();
		}

		public void Disconnect()
		{
			if (!clients.Remove(this)) return;
			SetState(ChatState.Disconnecting);
			channels.Clear();
			// The client is Disconnected only once Service hands the disconnect to the listener.
			incoming.Enqueue(() => { state = ChatState.Disconnected; listener.OnChatStateChange(state); listener.OnDisconnected(); });
		}

		public bool Subscribe(string[] channels, int messagesFromHistory)
		{
			if (!CanChat) return false;
			foreach (var channel in channels) this.channels.Add(channel);
			incoming.Enqueue(() => listener.OnSubscribed(channels, channels.Select(c => true).ToArray()));
			foreach (var channel in channels)
			{
				List<KeyValuePair<string, object>> kept;
				if (messagesFromHistory == 0 || !history.TryGetValue(channel, out kept) || kept.Count == 0) continue;
				var last = messagesFromHistory < 0 ? kept.ToList() : kept.Skip(Math.Max(0, kept.Count - messagesFromHistory)).ToList();
				string name = channel;
				incoming.Enqueue(() => listener.OnGetMessages(name, last.Select(m => m.Key).ToArray(), last.Select(m => m.Value).ToArray()));
			}
			return true;
		}

		public bool Unsubscribe(string[] channels)
		{
			if (!CanChat) return false;
			foreach (var channel in channels) this.channels.Remove(channel);
			incoming.Enqueue(() => listener.OnUnsubscribed(channels));
			return true;
		}

		public bool PublishMessage(string channelName, object message)
		{
			if (!CanChat) return false;
			List<KeyValuePair<string, object>> kept;
			if (!history.TryGetValue(channelName, out kept)) history[channelName] = kept = new List<KeyValuePair<string, object>>();
			kept.Add(new KeyValuePair<string, object>(userId, message));
			string sender = userId;
			foreach (var client in clients.Where(c => c.channels.Contains(channelName)))
				client.Deliver(l => l.OnGetMessages(channelName, new[] { sender }, new[] { message }));
			return true;
		}

		public bool SendPrivateMessage(string target, object message)
		{
			if (!CanChat) return false;
			string sender = userId;
			string channelName = sender + ":" + target;
			foreach (var client in clients.Where(c => c.userId == target))
				client.Deliver(l => l.OnPrivateMessage(sender, message, channelName));
			return true;
		}

		public bool SetOnlineStatus(int status, object message)
		{
			if (!CanChat) return false;
			this.status = status;
			statusMessage = message;
			string user = userId;
			foreach (var client in clients.Where(c => c.friends.Contains(user)))
				client.Deliver(l => l.OnStatusUpdate(user, status, true, message));
			return true;
		}

		/// <summary>Friends online now report their status at once; later changes follow.</summary>
		public bool AddFriends(string[] friends)
		{
			if (!CanChat) return false;
			foreach (var friend in friends)
			{
				this.friends.Add(friend);
				foreach (var client in clients.Where(c => c.userId == friend))
				{
					int friendStatus = client.status;
					object friendMessage = client.statusMessage;
					incoming.Enqueue(() => listener.OnStatusUpdate(friend, friendStatus, true, friendMessage));
				}
			}
			return true;
		}

		void Deliver(Action<IChatClientListener> callback)
		{
			incoming.Enqueue(() => callback(listener));
		}

		void SetState(ChatState state)
		{
			this.state = state;
			incoming.Enqueue(() => listener.OnChatStateChange(state));
		}
	}
}
