/*
 * A debug chat panel on the shared battle connection handler. Start joins a fixed single-mode room
 * and subscribes to receive, connect and failure events, and OnDestroy removes the first three.
 * Incoming Chat messages are appended as "userID text" lines to the log shown in the text area.
 */
using System;
using App.View.Battle;
using BattleClient.Connection;
using BattleServer.Shared.Message;
using BattleServer.Shared.UnityWrap;
using App.Util;
using UnityEngine;
public class DebugGUIItem_Chat : DebugGUIItem {

		static Action <bool> dzc; 
		
		// Use this for initialization
		void Start () {
		// The room id, stage 0 and a count of 1 are fixed.
		JoinRoomProperty prop = new JoinRoomProperty(){ roomId = "testtest", mode = BattleServer.Shared.Model.QuestMode.single, stageId = 0, count = 1 };
		manager = App.Util.BattleServerConnectionHandler.Instance;
		manager.JoinRoom(prop);
		manager.Receive += Receive;
		manager.Connected += Connect;
		manager.ConnectionFail += ConnectionFail;
		// This delegate is anonymous, so it can't be removed with -=.
		manager.Disconnected +=  delegate ( bool timeout ) {
			UnityEngine.Debug.Log("XXXXXX DISCONNNNN XXXXXX : ");
		};
		
		}
		void OnDestroy() {
		manager.Receive -= Receive;
		manager.Connected -= Connect;
		manager.ConnectionFail -= ConnectionFail;
		}
		
		IConnectionHandler manager;
		string strText = string.Empty;
		string strChatLog = string.Empty;
		public override void GUIMain() {
		//should not send in update or fixedupdate. sendmessage should fitted on send rate
		//(every frame create byte[] too much gc allocate. hv to around 256byte)
		// network game require different thing compered to UI or logic.
		GUILayout.TextArea(strChatLog,GUILayout.Width( 400 ),GUILayout.Height( 400 ));
		strText = GUILayout.TextField (strText);
		if( GUILayout.Button ("Chat") ) {
		// The Chat button sends with the caller's cid and leaves the text field unchanged.
		RpcChat(strText);
		}    
			
		if ( PhotonNetwork.connected ) {
		
		// The Leave button is only drawn while PhotonNetwork reports a connection.
		if( GUILayout.Button ("Leave") ) {
		Leave();
		}   
		
		} else {
		}
		
			if( GUILayout.Button ("Talk") ) {
				// The Talk button sends with user id 0 and then clears the text field.
				App.Util.BattleServerConnectionHandler.Instance.Send(new ChatMessage( 0, strText, false, false, false));
				strText = string.Empty;
		}
		}
		
		private void RpcChat(string sendMessage ) {
		// Uses 999999 as the sender id when no user service is available.
		int cid = App.Global.UserService == null ? 999999 : App.Global.UserService.OwnUser.cid;
		ChatMessage message = new ChatMessage(cid, sendMessage,false,false,false);
		manager.Send(message);
		}
		
		private void Leave() {
		manager.LeaveRoom();
		}
		
		/**
		* 受信
		*/
		private void Receive( IMessage message ) {
			// Non-chat commands are ignored, so the cast below only sees chat messages.
			if( message.command != Command.Chat ) {
				return;
			}
		ChatMessage cm = message  as ChatMessage;
		strChatLog = strChatLog + cm.userID + " " + cm.message + "\n";
		}
		
		/**
		* 接続完了
		*/
		private void Connect() {
		// 接続完了しました
		DebugWrap.Log( "Connected" );
		}
		
		/**
		* ルーム入室失敗
		*/
		private void ConnectionFail(string message) {
		DebugWrap.Log(message);
		}
}
