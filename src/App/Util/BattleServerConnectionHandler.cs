/*
 * Keeps one static battle connection handler, chosen between a Photon network manager and a local
 * battle server. Each lives on its own GameObject that is kept across scene loads. Init builds
 * both once and selects by SyConfig.BattleServer, and switching sets this handler and Room's
 * handler together.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace App.Util
{
	//ゲーム内でやりとりする際に利用するIConnectionHandlerで管理するクラス
	public class BattleServerConnectionHandler
	{
		public enum ServerType
		{
			None,
			Network,
			Local,
		}

		private static BattleClient.Connection.IConnectionHandler _instance;
		static Dictionary<ServerType,ServerGameObject> dictServer = new Dictionary<ServerType, ServerGameObject>();
		/// <summary>
		/// Domain and Port write straight to the current handler, so Init, Instance or
		/// SelectServerType must have run first.
		/// </summary>
		public static string Domain {set{_instance.Domain = value;}}
		public static int Port {set{_instance.Port = value;}}
		public static BattleClient.Connection.IConnectionHandler Instance
		{
			get
			{
				Init();

				return _instance;
			}
		}

        public static BattleClient.Logic.LocalBattleServer LocalBattleServer
        {
            get;
            protected set;
        }

		public static string[] ServerObjectNames
		{
			get
			{
				return Array.ConvertAll(new List<ServerGameObject>(dictServer.Values).ToArray(), (s)=>s.gameObject.name);
			}
		}
		
		public static void Init()
		{
			if(dictServer.Count > 0)	return;
			
			var network = new ServerGameObject("NetworkServer");
			// ServerGameObject is a struct, so the handler is set on the local copy before that
			// copy is stored.
			network.handler = network.gameObject.AddComponent<PhotonClient.PhotonNetworkManager>();
			dictServer[ServerType.Network] = network;
			
			var local = new ServerGameObject("LocalServer");
			LocalBattleServer = local.gameObject.AddComponent<BattleClient.Logic.LocalBattleServer>();
			local.handler = LocalBattleServer.ClientConnectionHandler;
			dictServer[ServerType.Local] = local;


			var type = Sy.SyConfig.BattleServer == "local" ? ServerType.Local : ServerType.Network;
            ChangeToCurrentServerType(type);
		}
		
		public static void SelectServerType(ServerType serverType)
		{
			Init();
			// A "local" configuration overrides any requested type.
			if(Sy.SyConfig.BattleServer == "local")	serverType = ServerType.Local;
			ChangeToCurrentServerType(serverType);
		}
		
		private static void ChangeToCurrentServerType(ServerType type)
		{

			// Only the local server object is toggled; the network object stays active. None has
			// no entry, so passing it throws.
			dictServer[ServerType.Local].gameObject.SetActive(type == ServerType.Local);
			_instance = dictServer[type].handler;
			BattleClient.Logic.Room.Instance.ConnectionHandler = _instance;
		}
		
		private struct ServerGameObject
		{
			public GameObject gameObject;
			public BattleClient.Connection.IConnectionHandler handler;
			public ServerGameObject(string gameObjectName, BattleClient.Connection.IConnectionHandler handler = null)
			{
				gameObject = new GameObject(gameObjectName);
				this.handler = handler;
				GameObject.DontDestroyOnLoad(gameObject);
			}
		}
	}
}
