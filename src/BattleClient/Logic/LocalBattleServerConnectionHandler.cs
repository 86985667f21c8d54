/*
 * Stands in for a network connection by turning IConnectionHandler calls into delegate calls that
 * LocalBattleServer wires up. Send stamps a message and forwards it through OnSend, JoinRoom and
 * LeaveRoom call OnJoin and OnLeave, and OnReceive raises Receive for client listeners.
 */
using System;
using BattleClient.Connection;
using static BattleServer.Logic.Room;
using BattleServer.Shared.Message;
using BattleServer.Shared.UnityWrap;

namespace BattleClient.Logic
{
	public class LocalBattleServerConnectionHandler : IConnectionHandler
	{			
		public Action<IMessage> OnSend;
		public OnJoinDelegate OnJoin;
		public Action<string> OnLeave;

		public event Action Connected;
		public event Action<IMessage> Receive;
    	public event Action<string> ConnectionFail;
    	public event Action<bool> Disconnected;
    	
		public string Domain { get; set; }
	    public int Port { get; set; }
    	public bool InRoom { get; private set; }
    	public bool IsConnected { get; private set; }
    	
    	public void Send(IMessage message)
    	{
    		// Every outgoing message is stamped with the local user's uid, overwriting any sender
    		// already set.
    		message.senderUid = App.Global.UserService.OwnUser.uid;
    		if(OnSend != null) OnSend(message);
    	}

		public void OnReceive(IMessage message)
		{
    		if(Receive != null) Receive(message);
		}
    	
		public void JoinRoom(JoinRoomProperty property)
		{
			DebugWrap.Log("#### Join Room => " + property.roomId + " : " + property.questId);
			if(OnJoin != null) OnJoin(property);

			// These flags are set only after OnJoin returns, so the room exists before InRoom lets
			// LocalBattleServer tick it.
			InRoom = true;
			IsConnected = true;

			if(Connected != null) Connected();
		}

		public void LeaveRoom()
		{
			DebugWrap.Log("#### Leave Room");
			string userId = App.Global.UserService.OwnUser.uid.ToString();
			
			InRoom = false;
			IsConnected = false;
			if(OnLeave != null) OnLeave(userId);
		}
		
		public delegate void OnJoinDelegate(JoinRoomProperty property);
	}
}
