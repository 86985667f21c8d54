/*
 * Chat service contract: connection state and settings as properties; connect with callbacks for
 * connect, disconnect, private messages, online status updates and errors; channel subscription
 * with a history count; and sending channel, private and system messages, each with success and
 * error callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Sollevik.ChatSdk{
	public partial interface IChatService{
		ChatRegion Region{get;set;}
		string keyForNgword{get;set;}
		bool isConnected{get;}
		bool isConnecting{get;}
		bool isService{get;set;}
		bool isEmojiNg{get;set;}
		List<string> Friends{get;set;}
		void setNgwordCheck(string key);
		void connect(Action<Model> onConnect,Action<Model> onDisconnect,Action<ChatMessage> onPrivateMessage,Action<string,int,string> onUpdateOnlineStatus,Action<Error> onError);
		void disconnect();
		void subscribe(string channelId,int history,Action<Model> onSubscribe,Action<Model> onUnsubscribe,Action<ChatMessage> onMessage);
		void unsubscribe(string channelId);
		void resubscribe(int history);
		void sendMessage(string channelId, Hashtable message, Action<ChatMessage> onSend,Action<Error> onError);
		void sendPrivate(string guid, Hashtable message, Action<ChatMessage> onSend,Action<Error> onError);
		void sendSystemMessage(string channelId, Hashtable message, Action<ChatMessage> onSend,Action<Error> onError);
		void sendPrivateSystemMessage(string guid, Hashtable message, Action<ChatMessage> onSend,Action<Error> onError);
		void setOnlineStatus(int status,string message);
		/// <summary>
		/// Unlike IChatHelper.prepareToSend, this takes no isEmojiNg or sendLog arguments, and
		/// isEmojiNg is instead a property of this service.
		/// </summary>
		void prepareToSend(string channelId,string guid,Hashtable message, Action<string> onPrepare, Action<Error> onError);
		void filterMessages(object[] messages,string[] senders,Action<ChatMessage> onMessage);
	}
}
