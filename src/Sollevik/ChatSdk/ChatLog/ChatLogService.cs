/*
 * Sends chat messages as JSON records to an Amazon Kinesis stream, using temporary role
 * credentials obtained with a web identity token. The constructor picks the sandbox or production
 * stream and role from the SDK config. init attaches the AWS Unity initializer, fetches the
 * platform service and runs refreshToken, which exchanges the identity token for credentials and
 * sets the initialized flag. putRecords needs init to have run first, and it sends nothing while
 * the flag is false. A failed send clears the flag, so the next init call fetches credentials
 * again.
 */
using System;
using System.IO;
using System.Collections.Generic;
using JsonFx;
using UnityEngine;
using Amazon;
using Amazon.Kinesis;
using Amazon.Kinesis.Model;
using Amazon.SecurityToken;
using Amazon.Runtime;
using Amazon.Util;

namespace Sollevik.ChatSdk.ChatLog
{
	public class ChatLogService
	{
		/// <summary>
		/// One log entry; its message is serialized under the JSON key "params" instead of under
		/// its property name.
		/// </summary>
		internal class LogType {
			public string type {get; set;}
			public long ts {get; set;}
			public string guid {get; set;}

			[JsonName ("params")]
			public ChatMessage message {get; set;}
		}

		/// <summary>
		/// Record body holding the session platform, the application id and the entry list, which
		/// putRecords fills with exactly one entry.
		/// </summary>
		internal class LogFormat {
			public string platform {get; set;}
			public string app_id {get; set;}
			public List<LogType> log {get; set;}
		}

		protected string AuthArn;

		private bool _initialized;
		private IPlatform platform;
		private SdkConfig config;
		private IdentityTokenService tokenService;

		//Kinesis Stream
		private Amazon.Kinesis.IAmazonKinesis _kinesisClient;

		protected RegionEndpoint CognitoIdentityRegion = RegionEndpoint.USEast1;
		protected RegionEndpoint KinesisRegion = RegionEndpoint.APNortheast1;

		//環境によって違う
		protected string StreamName = "bridge-chat-sb";
		
		//環境によって違うID
		protected string AuthArnSandbox = "arn:aws:iam::ACCOUNT_ID:role/Cognito_sollevikBridgeJPSandboxAuth_DefaultRole";
		protected string AuthArnProduction = "arn:aws:iam::ACCOUNT_ID:role/Cognito_sollevikBridgeJPAuth_DefaultRole";

		public ChatLogService()
		{
			config = SdkConfig.Config;

			AuthArn = AuthArnSandbox;

			// The mode is lower-cased first, so "Production" or "PRODUCTION" also selects the
			// production stream and role; any other value keeps the sandbox defaults.
			if (config.BridgeMode.ToLower () == "production") {
				StreamName = "bridge-chat";
				AuthArn = AuthArnProduction;
			}
		}

		public bool initialized {
			get {
				return _initialized;
			}
		}

		public MonoBehaviour service {
			get;
			set;
		}

		private AWSCredentials Credentials { get; set; }
		/// <summary>
		/// Built lazily from the current Credentials; refreshToken nulls the cached client when new
		/// credentials arrive, so the next access builds a client that uses them.
		/// </summary>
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
		
		public void init(Action onSuccess, Action<Error> onFailure){
			
			// A repeated call after success reports success at once without touching the token.
			// Once a failed send has cleared the flag, a call goes through the full credential
			// exchange again.
			if (initialized) {
				onSuccess.Invoke ();	
				return;
			}

			// Dereferences service, so the service property must be assigned before the first
			// init.
			global::Amazon.UnityInitializer.AttachToGameObject(service.gameObject);
			
			platform = Service.GetService<IPlatform> ();

			if (tokenService == null) {
				tokenService = new IdentityTokenService ();
			}

			refreshToken (onSuccess, onFailure);
		}

		public void putRecords(ChatMessage message){

			LogFormat l = new LogFormat();
			l.platform = platform.GetSession().Platform;
			l.app_id = config.ApplicationId;

			List<LogType> logs = new List<LogType>();
			LogType lt = new LogType();
			lt.guid = platform.GetGuid ();
			// A message without a channel id is logged as private, and one with a channel id as
			// public.
			if( message.channelId == null ){
				lt.type = "private";
			}else{
				lt.type = "public";
			}
			// Whole seconds since the Unix epoch; the cast drops the fraction, so 90.7 elapsed
			// seconds becomes 90.
			lt.ts = (long) ((DateTime.UtcNow - new DateTime (1970, 1, 1, 0, 0, 0)).TotalSeconds);
			lt.message = message;
			logs.Add (lt);

			l.log = logs;

			LogFormat log = l;
			
			using (MemoryStream stream = new MemoryStream ()){

				// The message is dropped silently while the initialized flag is false.
				if( !this.initialized ){
					return;
				}

				using (StreamWriter writer = new StreamWriter (stream)) {
					writer.Write (JsonFx.JsonWriter.Serialize (log));
				}

				// The device guid is the partition key, so all records from one device share a
				// shard.
				Client.PutRecordAsync(new PutRecordRequest{Data = stream, PartitionKey = platform.GetGuid(), StreamName = StreamName}, (responseObject) => {
					if (responseObject.Exception == null) {
						UnityEngine.Debug.Log("PutRecords success: " + responseObject.Response.SequenceNumber);
						
					} else {
						UnityEngine.Debug.Log("PutRecords failed: " + responseObject.Exception);
						// Any send error clears the flag, so later putRecords calls return early
						// until init runs again.
						this._initialized = false;
					}
				});
			}
		}

		private void refreshToken (Action onSuccess, Action<Error> onFailure){

			tokenService.refresh ();
			tokenService.init (()=>{
				// Anonymous credentials suffice here because the web identity token authenticates
				// the assume-role call.
				AmazonSecurityTokenServiceClient tokenClient = new AmazonSecurityTokenServiceClient(new Amazon.Runtime.AnonymousAWSCredentials(), KinesisRegion);
				var assumeRoleWithWebIdentityRequest = new Amazon.SecurityToken.Model.AssumeRoleWithWebIdentityRequest();
				assumeRoleWithWebIdentityRequest.WebIdentityToken = this.tokenService.Token.Token;
				// The role session name depends only on the store: "iTunes" gives the iOS name,
				// and every other store gives the Android name.
				if(platform.GetStore() == "iTunes")
					assumeRoleWithWebIdentityRequest.RoleSessionName = "iOS-Provider";
				else
					assumeRoleWithWebIdentityRequest.RoleSessionName = "Android-Provider";
				assumeRoleWithWebIdentityRequest.RoleArn = AuthArn;
				tokenClient.AssumeRoleWithWebIdentityAsync(assumeRoleWithWebIdentityRequest, responseObject => {
					if (responseObject.Exception == null){
						Credentials = responseObject.Response.Credentials;
						this._kinesisClient = null;
						this._initialized = true;
						onSuccess.Invoke();
					} else{
						UnityEngine.Debug.Log("tokenRequest failed:" + responseObject.Exception);
						// On failure the initialized flag stays false, so a later init retries the
						// whole exchange.
						onFailure.Invoke( new Error(responseObject.Exception) );
					}
				});
			}, (error)=>{
				onFailure.Invoke( error );
			});
		}
	}
}
