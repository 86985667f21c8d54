/*
 * Buffers user action events in memory and ships them in batches to an Amazon Kinesis stream, and
 * also sends single chat message records to a separate chat stream. Events enter through LogBoot,
 * LogTap and LogEvent. SendRecord runs on boot and is also handed to the attached ActionLogSender
 * as its ScheduledTimer; it serializes the buffer with device data and removes what the stream
 * accepted. refleshToken exchanges an identity token for role credentials, builds the Kinesis
 * client and calls SendRecord again. Nothing is sent until SetUserId has supplied a user id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Amazon;
using Amazon.Kinesis;
using Amazon.Kinesis.Model;
using Amazon.Util.Internal.PlatformServices;
using Amazon.Runtime;
using Amazon.SecurityToken;
using JsonFx;
using Sollevik.ChatSdk;

namespace Sollevik.Services
{
	using NetworkReachability = Amazon.Util.Internal.PlatformServices.NetworkReachability;
	public class ActionLogService : IActionLogService
	{
		/// <summary>
		/// Chat records and action records go to different streams, and each pair is chosen by the
		/// bridge mode.
		/// </summary>
		private const string StreamNameChatProduction = "bridge-chat";
		private const string StreamNameChatSandbox = "bridge-chat-sb";
		private const string StreamNameSandbox = "bridge-sb-active";
		private const string StreamNameProduction = "bridge-active";
		private const string AuthArnSandbox = "arn:aws:iam::ACCOUNT_ID:role/Cognito_sollevikBridgeJPSandboxAuth_DefaultRole";
		private const string AuthArnProduction = "arn:aws:iam::ACCOUNT_ID:role/Cognito_sollevikBridgeJPAuth_DefaultRole";

		private RegionEndpoint KinesisRegion = RegionEndpoint.APNortheast1;
		private string StreamNameChat;

		internal class ChatLogType {
			public string type {get; set;}
			public long ts {get; set;}
			public string guid {get; set;}
			[JsonName ("params")]
			public ChatMessage message {get; set;}
		}

		internal class ChatLogFormat {
			public string platform {get; set;}
			public string app_id {get; set;}
			public List<ChatLogType> log {get; set;}
		}
		
		/// <summary>
		/// One buffered action event; ts holds Unix seconds as text, and parameters are serialized
		/// under "params".
		/// </summary>
		internal class LogType {
			public string type;
			public string ts;

			[JsonName ("params")]
			public Dictionary<string, string> parameters;
		}

		/// <summary>
		/// Batch envelope that SendRecord builds once and reuses; after that, only uid and logs
		/// change.
		/// </summary>
		internal class LogFormat {
			public string uid;
			public string device_os;
			public string device_model;
			public string device_version;
			public string store;
			public string app_id;
			public string pf;
			public List<LogType> logs;
		}

		private ActionLogSender _sender;
		private IdentityTokenService tokenService;

		//Kinesis Stream
		private Amazon.Kinesis.IAmazonKinesis _kinesisClient;

		private string userId;
		private string AuthArn;
		private string StreamName;

		private const string LogTypeBoot = "app::boot";
		private const string LogTypeTap = "tap";	

		public ActionLogService()
		{
			_send = true;

			// The sender component attaches to the SDK's shared object. If the first search
			// misses, Service.Object is read and the search repeated, and the object must exist by
			// then because AddComponent is called on the result.
			GameObject sollevikSDKObject = GameObject.Find ("SollevikSDKGameObject");
			if (sollevikSDKObject == null) {
				MonoBehaviour instance = Service.Object;
				if (instance != null) {
					sollevikSDKObject = GameObject.Find ("SollevikSDKGameObject");
				}
			}		
			_sender = sollevikSDKObject.AddComponent<ActionLogSender> ();
			// The component starts disabled even though _send is true; the first LogEvent call
			// enables it.
			_sender.Enable = false;
			_sender.ScheduledTimer = new Action (SendRecord);		

			data = new List<LogType> ();

			AuthArn = null;

			SdkConfig config = SdkConfig.Config;
			// This comparison is case-sensitive, so only the exact string "production" selects the
			// production stream and role.
			if (config.BridgeMode == "production") {
				AuthArn = AuthArnProduction;
				StreamName = StreamNameProduction;
			}
			else {
				AuthArn = AuthArnSandbox;
				StreamName = StreamNameSandbox;
			}

			// HERE TO AVOID: Could not create System.Collections.Generic.Dictionary`2[System.String,System.Object] Full AOT code for
			//...KeyValuePair`2<String,Object> System.Collections.Generic.Dictionary`2<System.String,System.Object>::get_Item(System.String), Mono JIT can generate code on the fly.
			if (data.Count == int.MaxValue)
			{
				// data was created empty just above, so the condition is false and these
				// constructors do not run; the block only keeps the types referenced.
				new NetworkReachability();
				new ApplicationInfo();
				new ApplicationSettings();
				new EnvironmentInfo();
			}
		}
		
		/// <summary>
		/// Sends one chat message at once, bypassing the event buffer. The chat stream name is
		/// chosen while it is empty and kept after that.
		/// </summary>
		public void putRecords(ChatMessage message){
			IPlatform platform = Service.GetService<IPlatform> ();
			SdkConfig config = SdkConfig.Config;

			if (StreamNameChat == null || StreamNameChat.Length == 0) {
				if (config.BridgeMode == "production") {
					StreamNameChat = StreamNameChatProduction;
				} else {
					StreamNameChat = StreamNameChatSandbox;
				}
			}

			ChatLogFormat l = new ChatLogFormat();
			l.platform = platform.GetSession().Platform;
			l.app_id = config.ApplicationId;

			List<ChatLogType> logs = new List<ChatLogType>();
			ChatLogType lt = new ChatLogType();
			lt.guid = platform.GetGuid ();
			if (message.channelId == null) {
				lt.type = "private";
			}
			else {
				lt.type = "public";
			}
			lt.ts = (long) ((DateTime.UtcNow - new DateTime (1970, 1, 1, 0, 0, 0)).TotalSeconds);
			lt.message = message;
			logs.Add (lt);

			l.log = logs;
	
			ChatLogFormat log = l;

			using (MemoryStream stream = new MemoryStream ()) {
				using (StreamWriter writer = new StreamWriter (stream)) {
					writer.Write (JsonFx.JsonWriter.Serialize (log));
				}
				Client.PutRecordAsync(new PutRecordRequest{Data = stream, PartitionKey = platform.GetGuid(), StreamName = StreamNameChat}, (responseObject) => {
					if (responseObject.Exception == null) {
						UnityEngine.Debug.Log ("PutRecord success:" + responseObject.Response);
					}
					else {
						UnityEngine.Debug.Log ("PutRecord failed: " + responseObject.Exception.ToString ());
						AmazonServiceException amEx = (AmazonServiceException)responseObject.Exception;

						// Expired or missing tokens start a credential refresh, which ends by
						// flushing the action buffer; the chat message itself is not resent. Any
						// other error turns Send off.
						if (amEx.ErrorCode == "ExpiredTokenException" || amEx.ErrorCode == "MissingAuthenticationTokenException") {
							refleshToken();
						} else {
							Send = false;
						}
					}
				});
			}
		}

		private AWSCredentials Credentials { get; set; }
		private IAmazonKinesis Client
		{
			get
			{
				if (this._kinesisClient == null)
				{
					this._kinesisClient = new AmazonKinesisClient(Credentials, KinesisRegion);
				}

				return _kinesisClient;
			}
		}

		private bool _send;
		/// <summary>
		/// The setter writes through to _sender.Enable, so turning Send off also disables the
		/// component that holds the scheduled SendRecord.
		/// </summary>
		private bool Send {
			get {
				return _send;
			}

			set {
				_send = value;
				_sender.Enable = value;
			}
		}

		private List<LogType> data;
		
		public void SetUserId(string userId)
		{
			this.userId = userId;
			// Updates the cached envelope too, because SendRecord builds it only once and would
			// otherwise keep the old uid.
			if (commonParams != null) {
				commonParams.uid = userId;
			}
		}

		public void LogBoot()
		{
			// Boot is the only event that sends at once; other events wait for a scheduled or
			// later send.
			LogEvent (LogTypeBoot, new Dictionary<string, string>{});
			SendRecord ();
		}
		
		public void LogTap(string src, string dst)
		{
			LogEvent (LogTypeTap, new Dictionary<string, string>{
				{ "src", src },
				{ "dst", dst }
			});
		}

		public void LogEvent(string type, Dictionary<string, string> parameters)
		{
			var log = new LogType();
			// Copies the caller's dictionary, so later changes made by the caller do not alter the
			// queued event.
			log.parameters = parameters.ToDictionary (entry => entry.Key, entry => entry.Value);
			log.type = type; 
			// Unix seconds truncated to int and stored as text; for example, 1000.9 elapsed
			// seconds gives "1000".
			log.ts = ((int) DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds).ToString ();;
			
			data.Add (log);
			
			// Reasserting Send re-enables the component while sending is on. Once an error has
			// turned Send off, events keep queueing but the component stays disabled.
			if (Send) {
				Send = true;
			}
		}
		
		LogFormat commonParams;
		public void SendRecord()
		{
			// Without a user id or queued events the call returns, and the buffer is left as it
			// is.
			if (string.IsNullOrEmpty (this.userId)) {
				return;
			}

			if (data.Count == 0) {
				return;
			}

			IPlatform platform = Service.GetService<IPlatform> ();

			// The envelope is built on the first send that finds both a session and a credential;
			// until then the call returns and the events stay buffered. device_os and pf are fixed
			// values.
			if (this.commonParams == null) {
				if (platform.GetSession() == null || platform.credential == null) {
					return;
				}
				commonParams = new LogFormat();
				commonParams.uid = userId;
				commonParams.device_os = "android";
				commonParams.device_model = platform.credential.DeviceModel;
				commonParams.device_version = platform.credential.DeviceVersion;
				commonParams.store = platform.GetStore ();
				commonParams.app_id = platform.GetSession().AppId;
				commonParams.pf = "sollevik";
			}

			// Assigns a copy of the buffer, so the serialized batch is what the buffer holds at
			// this moment.
			commonParams.logs = new List<LogType> (data);
			// Holds on to this batch so the callback removes exactly these entries, even if a
			// later send replaces commonParams.logs.
			List<LogType> sent = commonParams.logs;

			// Without a client the batch is not sent here. refleshToken builds the client and
			// calls SendRecord again, which takes a new snapshot that includes any events added in
			// the meantime.
			if (this._kinesisClient == null) {
				refleshToken ();
				return;
			}

			using (MemoryStream stream = new MemoryStream ())
			{
				using(StreamWriter writer = new StreamWriter(stream)) {
					writer.Write(JsonFx.JsonWriter.Serialize(commonParams));
				}
				Client.PutRecordAsync(new PutRecordRequest{Data = stream, PartitionKey = platform.GetGuid(), StreamName = StreamName}, (responseObject) => {
					if (responseObject.Exception == null)
					{
						// Removes only the events in the sent batch; events added after
						// serialization stay queued.
						data.RemoveAll (entry => sent.Contains (entry));
					}
					else
					{
						Debug.LogError("PutRecord failed: " + responseObject.Exception.ToString());
						AmazonServiceException amEx = (AmazonServiceException)responseObject.Exception;

						//Kinesisのエラー
						if (amEx.ErrorCode == "ResourceNotFoundException" ||
						    amEx.ErrorCode == "LimitExceededException" ||
						    amEx.ErrorCode == "ProvisionedThroughputExceededException") {
							// These stream errors drop the whole buffer, including events queued
							// after this batch was taken. Because they are not token errors, the
							// branch below also turns Send off.
							data.Clear ();
						}

						if( amEx.ErrorCode == "ExpiredTokenException" || amEx.ErrorCode =="MissingAuthenticationTokenException" )
						{
							// The refresh ends by calling SendRecord, so the batch, which is still
							// buffered, is retried with new credentials.
							refleshToken();
						}
						else
						{
							Send = false;
						}
					}
				});
			}
		}

		/// <summary>
		/// Any failure, whether in the identity token or in the assume-role call, turns Send off.
		/// Success replaces the client and resends the buffer.
		/// </summary>
		private void refleshToken ()
		{
	
			if (tokenService == null) {
				tokenService = new IdentityTokenService();
			}

			tokenService.init(()=>{
				IPlatform platform = Service.GetService<IPlatform>();

				// Cleared first, so SendRecord calls made while the exchange runs find no client
				// and do not send with the old credentials.
				this._kinesisClient = null;

				//AssumeRole
				AmazonSecurityTokenServiceClient tokenClient = new AmazonSecurityTokenServiceClient(new Amazon.Runtime.AnonymousAWSCredentials(), KinesisRegion);
				var assumeRoleWithWebIdentityRequest = new Amazon.SecurityToken.Model.AssumeRoleWithWebIdentityRequest();
				assumeRoleWithWebIdentityRequest.WebIdentityToken = this.tokenService.Token.Token;
				// The "iTunes" store gives the iOS session name, and every other store gives the
				// Android one.
				if(platform.GetStore() == "iTunes")
					assumeRoleWithWebIdentityRequest.RoleSessionName = "iOS-Provider";
				else
					assumeRoleWithWebIdentityRequest.RoleSessionName = "Android-Provider";
				assumeRoleWithWebIdentityRequest.RoleArn = AuthArn;
				tokenClient.AssumeRoleWithWebIdentityAsync(assumeRoleWithWebIdentityRequest, response => {
					if (response.Exception == null)
					{
						Credentials = response.Response.Credentials;
						this._kinesisClient = new AmazonKinesisClient(Credentials, KinesisRegion);
						SendRecord();
					}
					else
					{
						Send = false;
					}
				});
			}, (error)=>{
				Send = false;
			});
		}
	}
}
