/*
 * Wraps a Photon chat client for a Unity app. connect waits until both the word-check and filter
 * services report initialized, then authenticates with platform session values, and Update pumps
 * the client each frame. Outgoing messages go through _prepareToSend, which serialises them to
 * JSON, Base64-encodes them and runs non-system ones through the word check and action log before
 * they are published. Incoming messages are filtered and routed to per-channel callbacks kept in
 * messageEvents, which subscribe fills in before calling the client. The subscribe and send
 * methods use the client, platform and services that connect sets up, so connect must run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using ExitGames.Client.Photon.Chat;
using ExitGames.Client.Photon;

using JsonFx;
using System.Text;

using Hashtable = System.Collections.Hashtable;

namespace Sollevik.ChatSdk {

	public partial interface IChatService {
		/// <summary>
		/// Returns the id of every channel that has an entry in messageEvents; entries are added by
		/// subscribe and never removed in this class.
		/// </summary>
		List<string> getSubscribeChannels ();
	}

	/// <summary>
	/// Receives Photon chat callbacks as IChatClientListener and passes them on to the delegates
	/// given to connect and subscribe.
	/// </summary>
	public class ChatService : MonoBehaviour, IChatService, IChatClientListener {

		/// <summary>
		/// Created by connect; it is null before that, so Update does nothing.
		/// </summary>
		protected ChatClient client;
		protected IPlatform platform;

		//NGワード設定
		private string _keyForNgword;

		//フレンド
		private List<string> _friends;

		protected NgwordService ngwordService;
		protected FilterService filterService;

		//アクションログサービス
		protected IActionLogService logService;

		/// <summary>
		/// Per-channel callbacks keyed by channel id. OnGetMessages, OnSubscribed and
		/// OnUnsubscribed look names up here and ignore any channel without an entry.
		/// </summary>
		protected Dictionary<string, ChannelEvent> messageEvents;
		/// <summary>
		/// Each invoke method skips a null callback; subscribe and unsubscribe handlers receive a
		/// new empty Model.
		/// </summary>
		protected class ChannelEvent {

			public Action<Model> onSubscribeEvent;
			public Action<Model> onUnsubscribeEvent;
			public Action<ChatMessage> onMessageEvent;

			public ChannelEvent (){}

			public void invokeSubscribe () {
				if (onSubscribeEvent != null) {
					onSubscribeEvent (new Model ());
				}
			}
			public void invokeUnsubscribeEvent () {
				if (onUnsubscribeEvent != null) {
					onUnsubscribeEvent (new Model ());
				}
			}
			public void invokeMessageEvent (ChatMessage m) {
				if (onMessageEvent != null) {
					onMessageEvent (m);
				}
			}
		}

		protected event Action<Model> onConnectEvent;
		protected event Action<Model> onDisconnectEvent;
		protected event Action<Error> onFailEvent;
		protected event Action<ChatMessage> onPrivateMessageEvent;
		protected event Action<string, int, string> onUpdateOnlineStatusEvent;

		public ChatRegion Region {
			get;
			set;
		}

		public bool isConnected {
			get;
			protected set;
		}
		public bool isConnecting {
			get;
			protected set;
		}
		public bool isEmojiNg {
			get;
			set;
		}
		/// <summary>
		/// Names the key in an outgoing message Hashtable whose value is checked for NG words; when
		/// it is null, the check is skipped.
		/// </summary>
		public string keyForNgword {
			get { return this._keyForNgword; }
			set { setNgwordCheck (value); }
		}
		public List<string> Friends {
			get { 
				return this._friends; 
			}
			// When already connected, the new list is pushed to the client at once; otherwise
			// OnConnected adds it once the connection is made.
			set { 
				this._friends = value;
				if (this.isConnected && this._friends != null)
					this.client.AddFriends (this._friends.ToArray ());
			}
		}

		public bool isService { get; set;}

		public ChatService() {
			this.platform = null;
			this.isConnected = false;
			this.isConnecting = false;
			this.isEmojiNg = true;
			this._friends = new List<string> ();
			this.messageEvents = new Dictionary<string, ChannelEvent> ();
		}

		void Update () {
			if (this.client != null) {
				// Both flags are cleared by disconnect, so Service keeps being called from the
				// client state until the disconnect has been handled.
				if (this.isConnected || this.isConnecting
					|| (this.client.State != ChatState.Disconnected && this.client.State != ChatState.Uninitialized)) {
					// isService lets callers pause pumping; connect sets it to true.
					if (this.isService)
						this.client.Service ();
				}
			}
		}

		public void setNgwordCheck (string key) {
			this._keyForNgword = key;
		}

		/// <summary>
		/// On the first call both services are null, so the immediate-connect test fails. Each
		/// service is then created and initialised, and each init success callback runs
		/// connectAction only if the other service is already initialized. On later calls the
		/// existing services are reused, and connectAction runs at once once both are initialized
		/// and logService is set.
		/// </summary>
		public void connect (Action<Model> onConnect,
		                     Action<Model> onDisconnect,
		                     Action<ChatMessage> onPrivateMessage,
		                     Action<string, int, string> onUpdateOnlineStatus,
							Action<Error> onError) {

			var config = SdkConfig.Config;
			this.platform = Service.GetService<IPlatform> ();

			this.client = new ChatClient (this, ConnectionProtocol.Udp);
			this.isService = true;
			
			this.onConnectEvent = onConnect;
			this.onDisconnectEvent = onDisconnect;
			this.onPrivateMessageEvent = onPrivateMessage;
			this.onUpdateOnlineStatusEvent = onUpdateOnlineStatus;
			this.onFailEvent = onError;

			if (this._friends != null && this.Friends.Count == Int32.MaxValue) {
				Amazon.Util.Internal.PlatformServices.NetworkReachability n = new Amazon.Util.Internal.PlatformServices.NetworkReachability ();
				Amazon.Util.Internal.PlatformServices.ApplicationInfo a = new Amazon.Util.Internal.PlatformServices.ApplicationInfo ();
				Amazon.Util.Internal.PlatformServices.ApplicationSettings sett = new Amazon.Util.Internal.PlatformServices.ApplicationSettings ();
				Amazon.Util.Internal.PlatformServices.EnvironmentInfo info = new Amazon.Util.Internal.PlatformServices.EnvironmentInfo ();
			}

			// Uses the platform GUID as the user id and sends the session id and platform name as
			// custom auth parameters. It connects to the session's Photon app id in Region, and
			// isConnecting makes Update start pumping.
			Action connectAction = () => {
				AuthenticationValues authValues = new AuthenticationValues (); 
				authValues.UserId = this.platform.GetGuid();
				authValues.AddAuthParameter("session_id", this.platform.GetSession().SessionId);
				authValues.AddAuthParameter("platform", this.platform.GetSession().Platform);
				authValues.AuthType = CustomAuthenticationType.Custom;

				this.client.ChatRegion = this.Region.ToString ();
				this.client.Connect (this.platform.GetSession().PhotonAppId, config.Version, authValues);

				this.isConnecting = true;
				Debug.Log ("platform : " + this.platform.GetSession().Platform);
				Debug.Log ("appId : " + this.platform.GetSession().PhotonAppId);
				Debug.Log ("region : " + this.Region.ToString ());

			};
			if (this.ngwordService != null 
				&& this.ngwordService.initialized 
				&& this.filterService != null 
				&& this.filterService.initialized
				&& this.logService != null)
				connectAction ();

			if (this.ngwordService == null) {
				this.ngwordService = new NgwordService ();
				ngwordService.init (() => {
						if (this.filterService.initialized)
							connectAction ();
					}, (Error error) => {
						onError (error);
					});
			}
			if (this.filterService == null) {
				this.filterService = new FilterService ();
				filterService.init (() => {
					if (this.ngwordService.initialized)
						connectAction ();
				}, (Error error) => {
					onError (error);
				});
			}
			if (this.logService == null) {
				this.logService = Service.GetService<IActionLogService> ();
			}
		}
		public void disconnect () {
			this.isConnected = false;
			this.isConnecting = false;
			if (this.client != null) {
				this.client.Disconnect ();
			}
		}

		/// <summary>
		/// The callbacks are stored before the client subscribes, so OnSubscribed and incoming
		/// messages can find the entry. Calling again for the same channel replaces its callbacks.
		/// </summary>
		public void subscribe (string channelId,
							   int history,
							   Action<Model> onSubscribe, 
							   Action<Model> onUnsubscribe, 
							   Action<ChatMessage> onMessage) {

			if (!this.messageEvents.ContainsKey (channelId)) {
				ChannelEvent channelEvent = new ChannelEvent ();
				channelEvent.onSubscribeEvent = onSubscribe;
				channelEvent.onUnsubscribeEvent = onUnsubscribe;
				channelEvent.onMessageEvent = onMessage;
				this.messageEvents.Add (channelId, channelEvent);
			} else {
				ChannelEvent channelEvent = this.messageEvents [channelId];
				channelEvent.onSubscribeEvent = onSubscribe;
				channelEvent.onUnsubscribeEvent = onUnsubscribe;
				channelEvent.onMessageEvent = onMessage;
				this.messageEvents [channelId] = channelEvent;
			}
			this.client.Subscribe (new string[] { channelId }, history);
		}
		/// <summary>
		/// Only the client leaves the channel; its entry stays in messageEvents, so OnUnsubscribed
		/// can still invoke it and resubscribe includes it again.
		/// </summary>
		public void unsubscribe (string channelId) {
			this.client.Unsubscribe (new string[] { channelId });
		}
		/// <summary>
		/// Subscribes every channel with an entry in messageEvents in a single client call.
		/// </summary>
		public void resubscribe (int history) {

			string[] channels = new string[this.messageEvents.Keys.Count];
			this.messageEvents.Keys.CopyTo (channels, 0);
			this.client.Subscribe (channels, history);
		}
		/// <summary>
		/// Publishes once _prepareToSend succeeds. It then decodes the Base64 it just sent back
		/// into a Hashtable, and only if that object has a "params" key does it call onSend with a
		/// ChatMessage carrying the local GUID and the original message.
		/// </summary>
		public void sendMessage (string channelId,
								 Hashtable message,
								 Action<ChatMessage> onSend,
								 Action<Error> onError) {

			this._prepareToSend (channelId, null, message, this.isEmojiNg, false, (string base64) => {
				this.client.PublishMessage (channelId, base64);
				string base64Decoded = Encoding.UTF8.GetString (Convert.FromBase64String (base64));
				Hashtable messageObj = JsonReader.Deserialize<Hashtable> (base64Decoded);
				if (messageObj.ContainsKey ("params")) {
					var mes = new ChatMessage ();
					mes.channelId = channelId; 
					mes.guid = platform.GetGuid ();
					mes.messages = message;
					onSend (mes);
				}
			}, (Error e) => {
				onError (e);
			});
		}
		/// <summary>
		/// Same flow as sendMessage, but delivered to one user by guid; the echoed ChatMessage has
		/// a null channelId.
		/// </summary>
		public void sendPrivate (string guid,
								 Hashtable message,
							  	 Action<ChatMessage> onSend,
							  	 Action<Error> onError) {

			this._prepareToSend (null, guid, message, this.isEmojiNg, false, (string base64) => {
				this.client.SendPrivateMessage (guid, base64);
				string base64Decoded = Encoding.UTF8.GetString (Convert.FromBase64String (base64));
				Hashtable messageObj = JsonReader.Deserialize<Hashtable> (base64Decoded);
				if (messageObj.ContainsKey ("params")) {
					var mes = new ChatMessage ();
					mes.channelId = null; 
					mes.guid = platform.GetGuid ();
					mes.messages = message;
					onSend (mes);
				}
			}, (Error e) => {
				onError (e);
			});
		}
		/// <summary>
		/// isSystem is true, so the word check and action log are skipped; publishing and echoing
		/// work as in sendMessage.
		/// </summary>
		public void sendSystemMessage (string channelId,
								 	   Hashtable message,
								 	   Action<ChatMessage> onSend,
								  	   Action<Error> onError) {

			this._prepareToSend (channelId, null, message, this.isEmojiNg, true, (string base64) => {

				this.client.PublishMessage (channelId, base64);
				string base64Decoded = Encoding.UTF8.GetString (Convert.FromBase64String (base64));
				Hashtable messageObj = JsonReader.Deserialize<Hashtable> (base64Decoded);
				if (messageObj.ContainsKey ("params")) {
					var mes = new ChatMessage ();
					mes.channelId = channelId; 
					mes.guid = platform.GetGuid ();
					mes.messages = message;
					onSend (mes);
				}
			}, (Error e) => {
				onError (e);
			});
		}
		/// <summary>
		/// Private counterpart of sendSystemMessage: no word check or log, sent to one user, and
		/// echoed with a null channelId.
		/// </summary>
		public void sendPrivateSystemMessage (string guid,
								  			  Hashtable message,
							  	 			  Action<ChatMessage> onSend,
							  	 			  Action<Error> onError) {

			this._prepareToSend (null, guid, message, this.isEmojiNg, true, (string base64) => {
				this.client.SendPrivateMessage (guid, base64);
				string base64Decoded = Encoding.UTF8.GetString (Convert.FromBase64String (base64));
				Hashtable messageObj = JsonReader.Deserialize<Hashtable> (base64Decoded);
				if (messageObj.ContainsKey ("params")) {
					var mes = new ChatMessage ();
					mes.channelId = null; 
					mes.guid = platform.GetGuid ();
					mes.messages = message;
					onSend (mes);
				}
			}, (Error e) => {
				onError (e);
			});
		}
		public void setOnlineStatus (int status, string message) {
			this.client.SetOnlineStatus (status, message);
		}

		public List<string> getSubscribeChannels () {
			return new List<string> (this.messageEvents.Keys);
		}

		/// <summary>
		/// Each raw message is cast to string and filtered; messages for which the filter returns
		/// null are dropped.
		/// </summary>
		public void filterMessages (object[] messages, string[] senders, Action<ChatMessage> onMessage) {

			foreach (object message in messages) {
				var m = this.filterService.filter ((string)message);
				if (m != null) {
					onMessage (m);
				}
			}
		}

		/// <summary>
		/// Runs the system path of _prepareToSend, so there is no word check or log, and returns
		/// the Base64 payload without sending it.
		/// </summary>
		public void prepareToSend (string channelId, string guid, Hashtable message, Action<string> onPrepare, Action<Error> onError) {

			this._prepareToSend (channelId, null, message, this.isEmojiNg, true, (string base64) => {
				onPrepare (base64);
			}, (Error e) => {
				onError (e);
			});
		}
		/// <summary>
		/// The messageId is the platform GUID, an underscore and the fractional seconds since the
		/// Unix epoch from DateTime.UtcNow. The whole ChatMessage is serialised to JSON, UTF-8
		/// encoded and Base64-encoded, and that string is what onPrepare receives.
		/// </summary>
		private void _prepareToSend (string channelId, string guid, Hashtable message, bool isEmojiNg, bool isSystem, Action<string> onPrepare, Action<Error> onError) {

			var mes = new ChatMessage ();
			mes.messageId = this.platform.GetGuid () + "_" + ((DateTime.UtcNow -  new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds).ToString ();
			mes.messages = message;
			mes.guid = guid;
			mes.channelId = channelId;
			string base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonWriter.Serialize(mes)));

			// For a non-system message with keyForNgword set, the value under that key is cast to
			// string and checked. Only when the check passes is the message logged and onPrepare
			// called; otherwise onError is called. Without a key, the message is logged and passed
			// on unchecked.
			if (isSystem == false) {
				if (this.keyForNgword != null) {
					this.ngwordService.isNg (
						(string)message[this.keyForNgword],
						isEmojiNg, 
						() => {
							this.logService.putRecords (mes);
							onPrepare(base64);
						},
						(Error error) => {
							onError (error);
						}
					);
				} else {
					this.logService.putRecords (mes);
					onPrepare(base64);
				}
			} else {
				onPrepare (base64);
			}
		}
		/** DebugReturn
		 * データの通信中にエラーやデバッグに出力するデータがあった時に通知するメソッド。
		 */
		public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message)
		{
			// Only ERROR-level reports are logged; all other levels are dropped.
			if (level == global::ExitGames.Client.Photon.DebugLevel.ERROR)
			{
				Debug.Log (level + " : " + message);
			}
		}
		
		/** OnDisconnected
		 * Photonへの接続が切れたときに呼ばれます。
		 * 切断されたのは自分のため、必要な処理を実行しましょう。
		 */
		public void OnDisconnected()
		{
			// Both flags are cleared before the callback, so Friends stops pushing to the client.
			this.isConnected = false;
			this.isConnecting = false;
			this.onDisconnectEvent (new Model ());
		}

		/** OnConnected
		 * Photonへの接続が成功したときに呼ばれます。
		 * Photonと接続が確立したのは自分のため、必要な処理を実行しましょう。
		 */
		public void OnConnected()
		{
			this.isConnected = true;
			this.isConnecting = false;
			this.onConnectEvent (new Model ());
			// Friends assigned before the connection existed were only stored, so they are added
			// to the client here.
			if (this._friends != null && this._friends.Count != 0)
				this.client.AddFriends (this._friends.ToArray ());
		}

		/** OnChatStateChange
		 * チャットサーバーとの接続状態がかわった時によばれる。
		 */
		public void OnChatStateChange (ChatState state) {

			Debug.Log ("On Photon Status Changed : " + ((int)state));
		}

		/** OnGetMessages
		 * ChatChannel内のメッセージを受け取ったときに呼ばれます。
		 * メッセージに対する必要な処理を実行しましょう。
		 */
		public void OnGetMessages(string channelName, string[] senders, object[] messages)
		{
			// Messages for channels never passed to subscribe are ignored.
			if (!this.messageEvents.ContainsKey (channelName))
				return;

			var messageEvents = this.messageEvents [channelName];
			foreach (object message in messages) {
				var m = this.filterService.filter ((string)message);
				if (m != null) {
					messageEvents.invokeMessageEvent (m);
				}
			}
		}

		/** OnPrivateMessage
		 * OnPrivateMessageを受け取ったときに呼ばれます。
		 * メッセージに対する必要な処理を実行しましょう。
		 */
		public void OnPrivateMessage(string sender, object message, string channelName)
		{
			var m = this.filterService.filter ((string)message);
			if (m != null) {
				// Every filtered private message goes to the single callback given to connect,
				// whatever the channel name.
				this.onPrivateMessageEvent (m);
			}
		}

		/** OnSubscribed
		 * チャンネルを購読したときに呼ばれます。
		 */
		public void OnSubscribed(string[] channels, bool[] results)
		{
			// results is read in step with channels; only entries with a true result and a stored
			// callback fire onSubscribe.
			for (int i = 0; i < channels.Length; i++) {
				if (results [i] && this.messageEvents.ContainsKey (channels[i])) {
					this.messageEvents [channels[i]].invokeSubscribe ();
				}
			}
		}

		/** OnUnsubscribed
		 * チャンネルの購読を解除したときに呼ばれます。
		 */
		public void OnUnsubscribed(string[] channels)
		{
			for (int i = 0; i < channels.Length; i++) {
				if (this.messageEvents.ContainsKey (channels [i])) {
					this.messageEvents [channels [i]].invokeUnsubscribeEvent ();
				}
			}
		}

		/** OnStatusUpdate
		 * 購読ユーザーのステータス更新時に呼ばれます
		 */
		public void OnStatusUpdate (string user, int status, bool gotMessage, object message) {
			// The status message is cast to string before it is passed on.
			if (this.onUpdateOnlineStatusEvent != null)
				this.onUpdateOnlineStatusEvent (user, status, (string)message);
		}
	}
}
