/*
 * Loads a server list of blocked senders and blocked messages once, then drops incoming chat
 * messages that match either list. init fetches every filter with a GET request and sorts the
 * entries into the two lists by type. filter decodes a base64 JSON payload into a ChatMessage and
 * returns null for blocked ones. Until init succeeds, both lists are empty and filter lets
 * everything through.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sollevik.Util;
using JsonFx;
using System.Text;

namespace Sollevik.ChatSdk
{
	public class FilterService
	{
		private List<string> filteredUsers;
		private List<string> filteredMessages;

		private bool _initialized;

		public FilterService () {
			filteredUsers = new List<string> ();
			filteredMessages = new List<string> ();

			_initialized = false;
		}

		public MonoBehaviour service {
			get;
			set;
		}
		
		public bool initialized {
			get {
				return _initialized;
			}
		}

		public void init(Action onSuccess, Action<Error> onFailure){

			if (initialized) {
				onSuccess.Invoke ();	
				return;
			}

			HttpClient client = new HttpClient (HttpClient.HttpMethod.GET, "/chatfilters", new Dictionary<string, string> () {
				{"type", "all"}
			});

			client.Request (
				(WWW www) => {
					ModelList<Filter> obj = JsonReader.Deserialize<ModelList<Filter>>(www.text);

					// A null list still counts as success, and entries whose type is neither
					// "message" nor "guid" are ignored.
					if(obj.List != null){
						foreach(var item in obj.List){
							if(item.Type == "message"){
								filteredMessages.Add(item.MessageId);
							}else if(item.Type == "guid"){
								filteredUsers.Add(item.Guid);
							}
						}
					}

					_initialized = true;
					onSuccess.Invoke();
				}, 
				(WWW www) => {
					onFailure.Invoke(new Error(www));
				},
				() => {
					onFailure.Invoke(Error.Timeout);
				}
			);
		}

		/// <summary>
		/// Throws on input that is not valid base64; callers must treat a null return as a blocked
		/// message.
		/// </summary>
		public ChatMessage filter(string base64){
			byte[] byteData	= System.Convert.FromBase64String (base64);
			ChatMessage obj	= JsonReader.Deserialize<ChatMessage> (UTF8Encoding.UTF8.GetString(byteData));

			if(filteredUsers.Contains(obj.guid) || filteredMessages.Contains(obj.messageId)){
				return null;
			}

			return obj;
		}
	}
}
