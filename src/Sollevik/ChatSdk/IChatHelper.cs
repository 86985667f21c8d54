/*
 * Chat helper steps: prepare a connection, prepare an outgoing channel or targeted message, filter
 * received messages paired with senders, and set keyForNgword.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Sollevik.ChatSdk{
	public interface IChatHelper{
		void prepareToConnect(Action<Model> onPrepare,Action<Error> onError);
		void prepareToSend(string channelId,string targetGuid,Hashtable message,bool isEmojiNg,bool sendLog,Action<string> onPrepare,Action<Error> onError);
		void filterMessages(string channelId,object[] messages,string[] senders,Action<ChatMessage> onMessage);
		void setKeyForNgword(string keyForNgword);
	}
}
