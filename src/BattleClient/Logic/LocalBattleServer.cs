/*
 * Hosts a battle room inside the client so a quest can run without a network server. Awake builds
 * a LocalBattleServerConnectionHandler, and joining through it creates a LocalBattleServerRoom.
 * Each message in either direction passes through AsyncJsonSerializer.DuplicateMessageAsync before
 * reaching the other side's OnReceive. The room is ticked each frame only while the handler
 * reports InRoom, and leaving closes it.
 */
using BattleClient.Connection;
using BattleServer.Logic;
using static BattleServer.Logic.Room;
using BattleServer.Shared.Message;
using BattleServer.Shared.Model;
using UnityEngine;
using BattleServer.Shared;
using BattleServer.Shared.UnityWrap;
using Sy;
using App.Util;
using static App.Global;

namespace BattleClient.Logic
{
	public class LocalBattleServer : MonoBehaviour
	{	
		public LocalBattleServerConnectionHandler ClientConnectionHandler { get; protected set; }	
		public LocalBattleServerRoom ServerRoom { get; protected set; }
		QuestMode roomMode;

		/// <summary>
		/// These flags are kept here as well as on the room because the room exists only after a
		/// join: OnJoin copies them onto each new room, and the setters forward later changes.
		/// </summary>
		private bool _TutorialEnabled;
		public bool TutorialEnabled 
		{ 
			get { return _TutorialEnabled; }
			set
			{
				_TutorialEnabled = value;
				if(ServerRoom != null)
				{
					ServerRoom.TutorialEnabled = _TutorialEnabled;
				}
			}
		}

		private bool _PauseBattleEnabled;
		public bool PauseBattleEnabled
		{ 
			get { return _PauseBattleEnabled; }
			set
			{
				_PauseBattleEnabled = value;
				if(ServerRoom != null)
				{
					ServerRoom.PauseBattleEnabled = _PauseBattleEnabled;
				}
			}
		}

		private bool _AutoAttackEnabled;
		public bool AutoAttackEnabled
		{
			get { return _AutoAttackEnabled; }
			set
			{
				_AutoAttackEnabled = value;
				if(ServerRoom != null)
				{
					ServerRoom.AutoAttackEnabled = _AutoAttackEnabled;
				}
			}
		}

		void Awake()
		{
			CreateRoom();
		}
		
		public void CreateRoom()
		{
			ClientConnectionHandler = new LocalBattleServerConnectionHandler();
			ClientConnectionHandler.OnSend += SendClientToServer;
			ClientConnectionHandler.OnJoin = (JoinRoomProperty property) =>
				{
					ServerRoom = new LocalBattleServerRoom(property);
					roomMode = property.mode;
					ServerRoom.TutorialEnabled = TutorialEnabled;
					ServerRoom.PauseBattleEnabled = PauseBattleEnabled;
					ServerRoom.AutoAttackEnabled = AutoAttackEnabled;
					
					// Subscribed before OnJoin, so messages the room sends during OnJoin
					// reach the client.
					ServerRoom.OnSend += SendServerToClient;
					ServerRoom.OnJoin(property);
					// LocalサーバのメッセージにないFlag
					ServerRoom.IsEnableSkillLog = Sy.SyPlayerPrefs.GetBool("SkillCheck", false);
				};

			ClientConnectionHandler.OnLeave = (string userId) =>
				{
					ServerRoom.OnClose(userId);
				};
		}
		
		void SendClientToServer(IMessage message)
		{
			App.Util.AsyncJsonSerializer.DuplicateMessageAsync(message, ServerRoom.OnReceive);
		}
		
		void SendServerToClient(IMessage message)
		{
			App.Util.AsyncJsonSerializer.DuplicateMessageAsync(message, received =>
				{
					ClientConnectionHandler.OnReceive(received);
					// The player's stay ends with the quest's result (only a closed room goes back to its
					// lobby, RoomClosedMulti) or its own retire: it leaves the room, which stops.
					var retire = received as QuestRetireMessage;
					// A QuestResult in closed mode keeps the player in the room, and retire
					// messages from other users are ignored here.
					if ((received.command == Command.QuestResult && roomMode != QuestMode.closed) || (retire != null && retire.UserID == App.Global.UserService.OwnUser.uid))
					{
						ClientConnectionHandler.LeaveRoom();
					}
				});
		}

		void Update ()
		{
			if (ServerRoom != null && ClientConnectionHandler.InRoom)
			{
				// Dividing by timeScale undoes Unity's time scaling, so the room runs at real
				// time: at timeScale 0.5, a scaled delta of 0.008 s becomes 0.016 s.
				ServerRoom.RunUpdate(Time.deltaTime / Time.timeScale);
			}
		}

		/// <summary>
		/// Returns the room created by the last join, or null before any join.
		/// </summary>
		public LocalBattleServerRoom BattleSimulatorInitialize()
		{
			return ServerRoom;
		}
	}
}
