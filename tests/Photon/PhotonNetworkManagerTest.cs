using System.Collections.Generic;
using App.Util;
using BattleClient.Logic;
using BattleServer.Shared.Message;
using BattleServer.Shared.Model;
using Sy;
using UnityEngine;
using Xunit;

namespace Game.Tests.Photon
{
	/// <summary>PhotonNetworkManager as the quest lobby uses it (the "photon" battle server setting,
	/// BattleServerConnectionHandler, Room) over the PUN stand-in.</summary>
	[Collection("Engine")]
	public class PhotonNetworkManagerTest
	{
		/// <summary>Hears PUN's callbacks, as any behaviour of the scene does.</summary>
		class Listener : global::Photon.PunBehaviour
		{
			public readonly List<string> heard = new List<string>();
			void OnConnectedToPhoton() { heard.Add("OnConnectedToPhoton"); }
			public override void OnConnectedToMaster() { heard.Add("OnConnectedToMaster"); }
			void OnCreatedRoom() { heard.Add("OnCreatedRoom"); }
			public override void OnJoinedRoom() { heard.Add("OnJoinedRoom"); }
			public override void OnLeftRoom() { heard.Add("OnLeftRoom"); }
			public override void OnDisconnectedFromPhoton() { heard.Add("OnDisconnectedFromPhoton"); }
		}

		[Fact]
		public void RoomOfThisPlayerIsJoinedAndAMessageSentToAllComesBack()
		{
			Engine.Reset();
			// The battle server objects are built once a process; an earlier test's engine reset destroyed them.
			Play.NewBattleServerObjects();
			SyPlayerPrefs.SetString("BattleServer", "photon");
			try
			{
				var listener = new GameObject("Listener").AddComponent<Listener>();
				BattleServerConnectionHandler.SelectServerType(BattleServerConnectionHandler.ServerType.Network);
				var handler = BattleServerConnectionHandler.Instance;
				Assert.IsType<PhotonClient.PhotonNetworkManager>(handler);
				var received = new List<IMessage>();
				handler.Receive += received.Add;
				var room = Room.Instance;
				bool connected = false, disconnected = false;
				room.OnConnect = () => connected = true;
				room.OnDisconnect = timeout => disconnected = true;

				CoroutineWrapper.BeginCoroutine(room.Connect(7, 1001, "room-7", QuestMode.closed, 3, 4));
				Assert.True(Engine.RunUntil(() => room.InRoom && connected, 5f));
				Assert.Equal(new[] { "OnConnectedToPhoton", "OnConnectedToMaster", "OnCreatedRoom", "OnJoinedRoom" }, listener.heard);
				Assert.Equal("7", PhotonNetwork.playerName);

				room.SendChat("hello");
				Assert.True(Engine.RunUntil(() => received.Count > 0, 5f));
				var chat = Assert.IsType<ChatMessage>(received[0]);
				Assert.Equal("hello", chat.message);
				Assert.Equal(7, chat.senderUid);
				Assert.Equal("room-7", chat.roomId);

				CoroutineWrapper.BeginCoroutine(room.Disconnect());
				Assert.True(Engine.RunUntil(() => disconnected, 5f));
				Assert.False(room.IsConnected);
				Assert.Equal(new[] { "OnLeftRoom", "OnDisconnectedFromPhoton" }, listener.heard.GetRange(4, listener.heard.Count - 4));
			}
			finally
			{
				SyPlayerPrefs.SetString("BattleServer", null);
			}
		}

		/// <summary>A dropped connection (as the debug menu's DebugGUIItem_User makes one) reaches the game
		/// as Room.OnDisconnect, and the quest screens' Room.Reconnect connects and joins the room again.</summary>
		[Fact]
		public void DroppedConnectionReachesTheGameAndReconnectJoinsAgain()
		{
			Engine.Reset();
			var room = new Room(new GameObject("NetworkServer").AddComponent<PhotonClient.PhotonNetworkManager>());
			int connects = 0;
			bool? timeout = null;
			room.OnConnect = () => connects++;
			room.OnDisconnect = t => timeout = t;
			CoroutineWrapper.BeginCoroutine(room.Connect(7, 1001, "room-7", QuestMode.closed, 3, 4));
			Assert.True(Engine.RunUntil(() => room.InRoom, 5f));

			PhotonNetwork.networkingPeer.OnStatusChanged(ExitGames.Client.Photon.StatusCode.ExceptionOnReceive);
			Assert.True(Engine.RunUntil(() => timeout != null, 5f));
			Assert.False(timeout.Value);
			Assert.False(room.IsConnected);

			CoroutineWrapper.BeginCoroutine(room.Reconnect());
			Assert.True(Engine.RunUntil(() => room.InRoom && connects == 2, 5f));
			CoroutineWrapper.BeginCoroutine(room.Disconnect());
			Assert.True(Engine.RunUntil(() => !room.IsConnected, 5f));
		}
	}
}
