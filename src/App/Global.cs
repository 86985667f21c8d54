using UnityEngine;
using System.Collections;
using Sollevik;
using App.Model.Friend;
using App.Controller;
using App.Controller.Friend;
using App.Controller.Guild;
using App.Controller.Shop;
using App.Model;
using static App.Model.Guild;
using App.Service;
using App.Util;
using App.View;
using BattleServer.Shared.Logic;
using PhotonClient;
using App.View.Scenario;




namespace App
{


	public static class Global
	{
		public static Session bridgeSession;
		private static App.Util.VirtualScreen VirtualScreen;

		public static App.Controller.ControllerHistory History;
		public static ChatCommandManager chatCommandManager;

		private static bool canDisplayDebugObject;
		public static bool CanDisplayDebugObject
		{
			get { return canDisplayDebugObject && Debug.isDebugBuild; }
			set { canDisplayDebugObject = value; }
		}
		public static Util.SceneManager SceneManager { get; private set; }

		public static UserService UserService { get; private set; }
		public static OptionService OptionService { get; private set; }
		public static QuestService QuestService { get; private set; }
		public static MasterService MasterService { get; private set; }
		public static ArtifactService ArtifactService { get; private set; }
		public static LoginBonusService LoginBonusService { get; private set; }

		public static FriendService FriendService { get; private set; }
		public static GuildService GuildService { get; private set; }
		public static FootPrintService FootPrintService { get; private set; }
		public static ChatService ChatService { get; private set; }
		public static RuneService RuneService { get; private set; }
		public static PhraseService PhraseService { get; private set; }

		public static FeatureService FeatureService { get; private set; }
		public static ReviewService ReviewService { get; private set; }
		public static SalonService SalonService { get; private set; }
		public static StainService StainService { get; private set; }
		public static OfferwallService OfferwallService { get; private set; }

		public static PopupService InitialPopUpService { get; private set; }

		public static InvitationService InvitationService { get; private set; }

		public static GachaService GachaService { get; private set; }

		public static TreasureboxService TreasureboxService { get; private set; }

		public static BulletinBoardService BulletinBoardService{ get; private set; }
	

		public static App.View.Scenario.ScenarioScriptView ScenarioManager = null;

		static Global(){
			History = new App.Controller.ControllerHistory();
			chatCommandManager = new ChatCommandManager();
			PhotonClient.ChatManager.Instance.OnChangeMembers += OnChangeMembers;
			PhotonClient.ChatManager.Instance.OnRequestFriend += OnRequestFriend;
			PhotonClient.ChatManager.Instance.OnAcceptFriend  += OnAcceptFriend;
			VirtualScreen = new App.Util.VirtualScreen ();
			VirtualScreen.SetScreenHeight (640);
			SceneManager = new Util.SceneManager();
			Initialize();
		}
		
		public static void Initialize()
		{
			UserService		= new UserService();
			OptionService	= new OptionService();
			QuestService	= new QuestService();
			MasterService	= new MasterService();
			ArtifactService	= new ArtifactService();
			LoginBonusService = new LoginBonusService();
			
			FriendService	= new FriendService();
			GuildService	= new GuildService();
			FootPrintService = new FootPrintService();
			ChatService		 = new ChatService();
			RuneService      = new RuneService();
			PhraseService    = new PhraseService();

			FeatureService	= new FeatureService();
			ReviewService	= new ReviewService();
			SalonService	= new SalonService();
			StainService	= new StainService();
			OfferwallService = new OfferwallService();

			InitialPopUpService = new PopupService();
			
			InvitationService = new InvitationService ();

			GachaService = new GachaService ();

			TreasureboxService = new TreasureboxService ();

			BulletinBoardService = new BulletinBoardService ();
		}
		
		public static Vector3 Vector3ToScreenPosition(Camera camera, Vector3 position)
		{
			position = camera.WorldToScreenPoint(position);
			position.x -= SafeScreen.width/2;
			position.y -= SafeScreen.height/2;
			position.x *= VirtualScreen.REAL2VIRTUAL;
			position.y *= VirtualScreen.REAL2VIRTUAL;

			return position;
		}

		private static void OnRequestFriend(Model.Chat.ChannelMessage obj)
		{
			CoroutineWrapper.BeginCoroutine(UpdateFriendList(true));
		}
		
		private static void OnAcceptFriend(Model.Chat.ChannelMessage obj)
		{
			CoroutineWrapper.BeginCoroutine(UpdateFriendList(false));
		}
		
		private static void OnChangeMembers()
		{
			CoroutineWrapper.BeginCoroutine(UpdateChannelList(false));
		}
		
		public static IEnumerator UpdateFriendList(bool reload = false)
		{
			yield return CoroutineWrapper.BeginCoroutine(FriendService.RequestFriendAllList(false));
			if (reload)
			{
				if(SceneManager.CurrentDialog is FriendDialogController)
				{
					SceneManager.CurrentDialog.Reload(null,true);
				}
			}
		}
		
		public static IEnumerator UpdateGuildMemberList(bool reload = false)
		{
			yield return CoroutineWrapper.BeginCoroutine(GuildService.RequestOwnMemberList(false));
			if (reload)
			{
				if (SceneManager.CurrentDialog is GuildOwnMemberDialogController)
				{
					SceneManager.CurrentDialog.Reload(null,true);
				}
			}
		}

		public static IEnumerator UpdateChannelList(bool reSubscribe = true)
		{
			yield return CoroutineWrapper.BeginCoroutine(ChatService.RequestChatList(false));
			if (reSubscribe)
			{
				SubscribeChannels();
			}
		}


		public static void SubscribeChannels()
		{
			int uid           = Global.UserService.OwnUser.cid;
			Model.Chat.Channel[] channels = Global.ChatService.channels;
			Model.Friend.Profile[] profiles = Global.FriendService.responseFriendAllList.friends;
			if (channels != null && profiles != null)
			{
				ChatManager.Instance.UpdateChannelList(uid, channels, profiles);
			}
		}


		// urlスキームの判定をしてパスを返す処理
		public static string FetchUrlScheme() {
			string path = null;
			#if UNITY_ANDROID
			AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject ca = up.GetStatic<AndroidJavaObject>("currentActivity");
			path = ca.Call<string>("getUrlScheme");
			#endif
			return (string.IsNullOrEmpty(path)) ? null : path;
		}

	}
}
