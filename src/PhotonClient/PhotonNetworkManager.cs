/*
 * Carries battle messages between players over Photon as a Unity component. JoinRoom stores the
 * join property and connects to the master server, or reuses a live connection.
 * OnConnectedToMaster then publishes player properties and joins or creates the room named by
 * roomId, and OnJoinedRoom raises Connected. Send stamps, packs and broadcasts a message by RPC to
 * every client, the sender included. Each received copy is deserialized asynchronously and raised
 * through Receive. A coroutine started in Awake polls once a second and disconnects when no
 * message has arrived for over eight seconds while in a room.
 */
using Photon;
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace PhotonClient
{
	public class PhotonNetworkManager : PunBehaviour, BattleClient.Connection.IConnectionHandler
	{
		//=============================================================================
		// Shared/BattleClient.IConnectionHandler implementation
		//=============================================================================
		public event Action Connected;

		/// <summary>
		/// Raised from OnDeserializedJson once the asynchronous deserializer hands back a decoded
		/// message.
		/// </summary>
		public event Action<BattleServer.Shared.Message.IMessage> Receive;

		/// <summary>
		/// Raised with a short reason string when ConnectUsingSettings returns false, when the
		/// connection to Photon fails (with the cause name), or when joining the room fails.
		/// </summary>
		public event Action<string> ConnectionFail;

		/// <summary>
		/// Raised only with false in this class, either at once from LeaveRoom when there is no
		/// connection or from OnDisconnectedFromPhoton.
		/// </summary>
		public event Action<bool> Disconnected;

		//=============================================================================
		// Private fields
		//=============================================================================
		private string _userAgent;

		/// <summary>
		/// Set by JoinRoom and read later by Send and OnConnectedToMaster, so JoinRoom must run
		/// before either uses it.
		/// </summary>
		private BattleServer.Shared.Message.JoinRoomProperty _property;

		/// <summary>
		/// Time of the last decoded message or of the room join, whichever is later; WatchPing
		/// measures the timeout from it.
		/// </summary>
		private DateTime lasttimeReceived;

		/// <summary>
		/// Timeout threshold; the check uses strict greater-than and polls every second, so a
		/// silent room is dropped somewhere between 8 and about 9 seconds after the last message.
		/// </summary>
		private TimeSpan interval = TimeSpan.FromMilliseconds(8000);

		//=============================================================================
		// public methods
		//=============================================================================

		void Awake()
        {
			// Keeps only error output from the Photon client.
			PhotonNetwork.logLevel = PhotonLogLevel.ErrorsOnly;

            // Loads the settings asset from Resources and installs it; the Domain and Port setters
            // write into this object, and ConnectUsingSettings reads it.
            ServerSettings serverSettings = (ServerSettings)Resources.Load(PhotonNetwork.serverSettingsAssetFile, typeof(ServerSettings));
            PhotonNetwork.PhotonServerSettings = serverSettings;

            // we don't join the lobby. There is no need to join a lobby to get the list of rooms.
            PhotonNetwork.autoJoinLobby = false;

            // Without a PhotonView, RPC has no view to send through, so one is added with a fixed
            // viewID of 1; PUN routes an RPC by viewID, so every client needs the same id for
            // OnReceive to be matched.
            if (this.photonView == null)
            {
                PhotonView v = gameObject.AddComponent<PhotonView>();
                v.viewID = 1;
            }

            // Starts the once-per-second timeout and state-logging loop.
            App.Util.CoroutineWrapper.BeginCoroutine(WatchPing(), this);
		}

		public bool InRoom { get { return PhotonNetwork.inRoom; } }

		public bool IsConnected { get { return PhotonNetwork.connected; } }

        /// <summary>
        /// Write-only; takes effect on the next ConnectToMaster, so set it before JoinRoom.
        /// </summary>
        public string Domain { set { PhotonNetwork.PhotonServerSettings.ServerAddress = value; } }

        public int Port { set { PhotonNetwork.PhotonServerSettings.ServerPort = value; } }

		/// <summary>
		/// Broadcasts a message to the room as packed bytes and stamps the sender uid and room id
		/// from the stored join property first.
		/// </summary>
		public void Send(BattleServer.Shared.Message.IMessage msg)
		{
			msg.senderUid = _property.uid;
			msg.roomId = _property.roomId;
			var bytes = BattleServer.Shared.Packer.PackerManager.Pack(msg);
			// The method name must match the [PunRPC] OnReceive below. With AllViaServer the
			// sender also gets its own message back, which refreshes lasttimeReceived as well.
			RPC("OnReceive", bytes);
		}

		/// <summary>
		/// Starts joining in one of three ways, depending on the detailed connection state.
		/// </summary>
		public void JoinRoom(BattleServer.Shared.Message.JoinRoomProperty property)
		{
			_userAgent = Sy.SyDevice.GetPlatform();
			_property = property;
			
			// Uses the uid as the Photon player name, so each player appears under its uid.
			PhotonNetwork.playerName = _property.uid.ToString();

			// Already at the master server, so the join step is run directly instead of waiting
			// for a connect callback.
			if (PhotonNetwork.connectionStateDetailed == PeerState.ConnectedToMaster)
			{
				BattleServer.Shared.UnityWrap.DebugWrap.Log("[PUN] Already connected.");
				this.OnConnectedToMaster();
				return;

			}
			else if (PhotonNetwork.connectionStateDetailed == PeerState.ConnectingToMasterserver)
			{
				BattleServer.Shared.UnityWrap.DebugWrap.Log("[PUN] Connecting");
				return;
			}

			this.ConnectToMaster();
		}

		/// <summary>
		/// Disconnects from Photon entirely rather than only leaving the room; Disconnected then
		/// comes from OnDisconnectedFromPhoton.
		/// </summary>
		public void LeaveRoom()
		{
            // With no connection there is nothing to tear down, so callers are notified at once.
            if (!PhotonNetwork.connected)
            {
                BattleServer.Shared.UnityWrap.DebugWrap.Log("[PUN] Not connected.");
                
                if (Disconnected != null) Disconnected(false);

                return;

            }
            else if (PhotonNetwork.connectionStateDetailed != PeerState.Disconnecting)
            {
                PhotonNetwork.Disconnect();
            }
            else 
            {
                BattleServer.Shared.UnityWrap.DebugWrap.Log("[PUN] Disconnecting");
            }
		}

		//=============================================================================
		// private methods
		//=============================================================================

		private void ConnectToMaster()
		{
			// "1" is the game version string passed to PUN; clients only meet peers that use the
			// same version. A false return is reported through ConnectionFail, and success
			// continues in OnConnectedToMaster.
			if (!PhotonNetwork.ConnectUsingSettings("1"))
			{
				if (ConnectionFail != null) ConnectionFail("Failed PhotonNetwork.ConnectUsingSettings");

				return;
			}
		}

		/// <summary>
		/// 全員にコール.
		/// </summary>
		private void RPC(string method, params object[] parameters)
		{
			// AllViaServer relays the call through the server to all clients, this one included,
			// so every client receives the same copy.
			photonView.RPC(method, PhotonTargets.AllViaServer, parameters);
		}

		/// <summary>
		/// 受信.
		/// </summary>
		[PunRPC]
		void OnReceive(byte[] bytes)
		{
			// Decoding is asynchronous; the result arrives in OnDeserializedJson.
			DeserializeThread(bytes);
		}

		//=============================================================================
		// Unity overrides
		//=============================================================================

		/// <summary>
		/// マスタサーバへ
		/// </summary>
		public override void OnConnectedToMaster()
		{
			// Already in a room, so the caller is simply told the connection is up.
			if (PhotonNetwork.inRoom)
			{
				BattleServer.Shared.UnityWrap.DebugWrap.Log("[PUN] Already joined room.");
				if (this.Connected != null) this.Connected();
				return;
			}
			else if (PhotonNetwork.connectedAndReady)
			{
				BattleServer.Shared.UnityWrap.DebugWrap.Log(string.Format("[PUN] JoinRoom RoomId={0}, Phase={1}, SyncState={2}", _property.roomId, _property.phase, _property.syncState));

				// プレイヤーのプロパティ
				ExitGames.Client.Photon.Hashtable playerProps = new ExitGames.Client.Photon.Hashtable()
				{
					{ "PlayerUid", _property.uid.ToString() },
					{ "Cid", _property.cid },
					{ "UserAgent", _userAgent },
					{ "QuestId", _property.questId },
					{ "Helpers", _property.helpers },
					{ "MapId", _property.mapId },
					{ "WaveIndex", _property.waveIndex },
					{ "Phase", _property.phase.ToString() },
					{ "SyncState", _property.syncState.ToString() },
					{ "Motivation", _property.motivation.ToString() },
				};
				// Player properties are set before the join request; enum values are sent as
				// strings.
				PhotonNetwork.SetPlayerCustomProperties(playerProps);

				// ルームのプロパティ
				ExitGames.Client.Photon.Hashtable roomProps = new ExitGames.Client.Photon.Hashtable()
				{
					{ "Mode", _property.mode },
					{ "Count", _property.count },
					{ "StageId", _property.stageId },
					{ "FeatureId", _property.featureId},
					{ "FeatureAreaId", _property.featureAreaId},
					{ "FeatureNodeId", _property.featureNodeId},
				};

				// ルームへ参加
				PhotonNetwork.JoinOrCreateRoom(
					_property.roomId,
					new RoomOptions() { maxPlayers = 4, customRoomProperties = roomProps },
					null);

                return;
			}
			// Neither in a room nor ready, so the state is only logged; no event is raised and the
			// caller is left waiting.
			BattleServer.Shared.UnityWrap.DebugWrap.LogError("[PUN] Unknown status:" + PhotonNetwork.connectionStateDetailed);
		}

		/// <summary>
		/// 切断時
		/// </summary>
		/// <param name="cause"></param>
		public override void OnConnectionFail(DisconnectCause cause)
		{
			// Only logs; ConnectionFail is not raised from here.
			BattleServer.Shared.UnityWrap.DebugWrap.LogWarning("[PUN] OnConnectionFail:" + cause);

		}

		/// <summary>
		/// 切断
		/// </summary>
		public override void OnDisconnectedFromPhoton()
		{
			BattleServer.Shared.UnityWrap.DebugWrap.Log("[PUN] OnDisconnectedFromPhoton");

            if (Disconnected != null) Disconnected(false);
		}

		/// <summary>
		/// 失敗時
		/// </summary>
		/// <param name="cause"></param>
		public override void OnFailedToConnectToPhoton(DisconnectCause cause)
		{
			BattleServer.Shared.UnityWrap.DebugWrap.LogWarning("[PUN] OnFailedToConnectToPhoton: " + cause);

			if (ConnectionFail != null) ConnectionFail(cause.ToString());
		}

		/// <summary>
		/// ルーム入室成功.
		/// </summary>
		public override void OnJoinedRoom()
		{
			BattleServer.Shared.UnityWrap.DebugWrap.Log("[PUN] OnJoinedRoom() called by PUN.");

			// Resets the timestamp so the timeout counts from the join and not from an older
			// message or the field's default value.
			lasttimeReceived = DateTime.Now;

			if (Connected != null) Connected();
		}

		/// <summary>
		/// ルームから退室
		/// </summary>
		public override void OnLeftRoom()
		{
			BattleServer.Shared.UnityWrap.DebugWrap.Log("[PUN] OnLeftRoom() called by PUN.");

		}

		/// <summary>
		/// 他ユーザ入室
		/// </summary>
		/// <param name="player"></param>
		public override void OnPhotonPlayerConnected(PhotonPlayer player)
		{
			BattleServer.Shared.UnityWrap.DebugWrap.Log(string.Format("[PUN] OnPhotonPlayerConnected() called by PUN.\n player.name={0}, player.name={1}", player.ID, player.name));   // not seen if you're the player connecting

		}

		/// <summary>
		/// ルーム入室失敗.
		/// </summary>
		/// <param name="codeAndMsg"></param>
		public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
		{
			BattleServer.Shared.UnityWrap.DebugWrap.Log(string.Format("[PUN] OnPhotonJoinRoomFailed() called by PUN."));   

			// Reported as a connection failure; the code and message from PUN are not passed on.
			if (ConnectionFail != null) ConnectionFail("OnPhotonJoinRoomFailed");
		}

		/// <summary>
		/// 他ユーザ退室
		/// </summary>
		/// <param name="player"></param>
		public override void OnPhotonPlayerDisconnected(PhotonPlayer player)
		{
			BattleServer.Shared.UnityWrap.DebugWrap.Log(string.Format("[PUN] OnPhotonPlayerDisconnected() called by PUN.\n player.name={0}, player.name={1}", player.ID, player.name));   // seen when other disconnects
		}

		/// <summary>
		/// ロビー入室
		/// </summary>
		public override void OnJoinedLobby()
		{
			// Only logs, since Awake turns off automatic lobby joining.
			BattleServer.Shared.UnityWrap.DebugWrap.Log("[PUN] OnJoinedLobby(). Use a GUI to show existing rooms available in PhotonNetwork.GetRoomList().");
		}

		/// <summary>
		/// 非同期デシリアライズ.
		/// </summary>
		/// <param name="bytes"></param>
		private void DeserializeThread(byte[] bytes)
		{
			// Hands the bytes off with OnDeserializedJson as the completion callback.
			App.Util.AsyncJsonSerializer.DeserializeMessageAsync(bytes, OnDeserializedJson);
		}

		/// <summary>
		/// デシリアライズ完了時.
		/// </summary>
		/// <param name="message"></param>
		private void OnDeserializedJson(BattleServer.Shared.Message.IMessage message)
		{
			// Each decoded message pushes the timeout back.
			lasttimeReceived = DateTime.Now;

			if (this.Receive != null) this.Receive(message);
		}

		/// <summary>
		/// Runs without end. For example, if the last message came at 10:00:00, the poll at
		/// 10:00:09 sees 9 s &gt; 8 s while inRoom and calls LeaveRoom. Later polls that happen
		/// while PUN still reports inRoom call LeaveRoom again, which then only logs. State changes
		/// are logged once each by comparing against the state from the previous poll.
		/// </summary>
		private IEnumerator WatchPing()
		{
			var currentState = PhotonNetwork.connectionStateDetailed;
			while (true)
			{
				// 経過時間
				TimeSpan timespan = DateTime.Now - lasttimeReceived;

				if (timespan > interval && PhotonNetwork.inRoom)
				{
					BattleServer.Shared.UnityWrap.DebugWrap.LogWarning("[PUN] Timeout!!");
					this.LeaveRoom();
				}

				if (currentState != PhotonNetwork.connectionStateDetailed)
				{
					BattleServer.Shared.UnityWrap.DebugWrap.Log(string.Format("[PUN] {0} state changed ={1}", System.DateTime.Now, PhotonNetwork.connectionStateDetailed));
					currentState = PhotonNetwork.connectionStateDetailed;
				}
				yield return new WaitForSeconds(1.0f);
			}
		}
	}
}
