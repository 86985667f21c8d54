/*
 * Runs the quest lobby panel, where up to four players gather in one shared room before starting a
 * battle. On load it either connects to a new or given room or, if already in one, redraws the
 * current users, and it subscribes its handlers to the Room's events. Each lobby state update runs
 * UpdateUsers, which gives every uid a stable slot index and then places avatars, status plates,
 * shadows, buttons and the invite popup to match. The leader picks a stage through the world map
 * dialog, and departure goes through GotoBattle, which checks member readiness and AP before
 * sending a departure preparation to the room. A depart message plays an effect and hands over to
 * LoadBattlePanel, while leaving goes through BackHome, which unsubscribes, disconnects and frees
 * avatars and assets.
 */
namespace App.Controller.Quest
{
	using App.Controller.ChatWindow;
	using App.Controller.Status;
	using App.Controller.WorldMap;
	using App.Model;
	using App.Model.Chat;
	using App.Model.Master;
	using App.Model.Users;
	using App.Service;
	using App.Util;
	using App.View.Actor;
	using App.View.Common;
	using App.View.Common.Button;
	using App.View.Quest;
	using BattleClient.Logic;
	using BattleServer.Shared.Logic;
	using BattleServer.Shared.Message;
	using BattleServer.Shared.Model;
	using BattleServer.Shared.UnityWrap;
	using PreviewLabs;
	using Sy;
	using Sy.Util;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	/// <summary>
	/// The panel passes itself to the world map dialog as its questProvider in SelectStage, and a
	/// chosen stage comes back through OnSelectStage.
	/// </summary>
	public class QuestLobbyPanelController : PanelController, IQuestProvider
	{
		/// <summary>
		/// Maps each user's uid to a slot 0-3, and that slot indexes avatars, playerControllers and
		/// playerShadows together. OnLoad clears it and UpdateUsers replaces it with the result of
		/// SetUpIndexes.
		/// </summary>
		private Dictionary<int, int> uidToIndex = new Dictionary<int, int>();

		[SerializeField]
		private SnsCameraView snsCamera;

		[SerializeField]
		private GameObject[] snsHideContents;

		/// <summary>
		/// Backing field for DepartToReadyFlag. Assign the property rather than this field so that
		/// the buttons and the balloon follow the change.
		/// </summary>
		private bool _isReadyToDepart;

		[SerializeField]
		private GameObject[] avatars;

		[SerializeField]
		private QuestLobbyPlayerController[] playerControllers;

		[SerializeField]
		private UITexture[] playerShadows;

		[SerializeField]
		private ButtonBase StageSelectButton;

		[SerializeField]
		private ButtonBase BackToMyPageButton;

		[SerializeField]
		private BattleChatWindowController chatWindow;

		[SerializeField]
		private GotoBattleButtonView GotoBattleButton;

		[SerializeField]
		private ButtonBase LeaderChangeButton;

		private const float SPEED = 0.28f;

		private const string UI_BATTLE_START = "ui_battle_start";

		[SerializeField]
		private GameObject CencelDepartToReadyButton;

		[SerializeField]
		private GameObject departuresMask;

		[SerializeField]
		private GameObject balloonAttentionGotoMap;

		/// <summary>
		/// Stops ShowUserStatusSummary and SelectStage from starting twice: it is set while their
		/// dialog runs and cleared when that dialog returns.
		/// </summary>
		private bool isLockedButton;

		[SerializeField]
		private UISprite eventIcon;

		[SerializeField]
		private MarkyController markyController;

		/// <summary>
		/// Once true, the own user's questlobby_in auto chat is not sent again. OnLoad sets it when
		/// coming back from a quest or feature, or when rejoining as leader with others already
		/// present.
		/// </summary>
		private bool isFinishedInAutoTalk;

		[SerializeField]
		private InviteMenuController inviteMenuController;

		[SerializeField]
		private GameObject inviteMemberPopup;

		[SerializeField]
		private TextLogController textLogController;

		[SerializeField]
		private ButtonBase GPSMatchingButton;

		[SerializeField]
		private QuestTitleView questTitleView;

		private Channel instantChannel;

		/// <summary>
		/// False while GPS matching runs. It gates the GPS button and the room's invite-join
		/// setting.
		/// </summary>
		private bool canInviteJoin;

		/// <summary>
		/// When true, SetUpIndexes does not announce the own user joining.
		/// </summary>
		private bool returnFeature;

		/// <summary>
		/// Room capacity. It is passed to Room.Connect and used for the full-room check on invites
		/// and for the smoke-test trigger in Update.
		/// </summary>
		private const int PlayerCountClosedMatch = 4;

		/// <summary>
		/// Stage id from the load request, forwarded to the world map dialog. A value of 0 makes
		/// that dialog open with notShowStageSelect set.
		/// </summary>
		private int startStageId;

		/// <summary>
		/// In smoke-test mode, makes OnClickDepartures fire only once per lobby stay. It is reset
		/// once the room is in a quest.
		/// </summary>
		private bool clickedDepartures;

		/// <summary>
		/// Leader state as of the previous UpdateUsers. A change from false to true triggers the
		/// leader announcement.
		/// </summary>
		private bool wasLeader;

		private const string DefaultBackgroundId = "lobbybg00";
		
		public QuestLobbyPanelController()
		{
			canInviteJoin = true;
		}

		/// <summary>
		/// Falls back to the localized not-selected label when the master lookup finds no stage for
		/// the id.
		/// </summary>
		private static string GetLobbyTitle(int stageId)
		{
			Stage stage = (Stage)MasterCacher<StageCacher, Stage>.Instance().FindFromID(stageId);
			if (stage == null)
			{
				return Localization.Get("QuestLobbyLabelNotSelectedStage");
			}
			return stage.LobbyText;
		}

		public string GetCurrentStageName()
		{
			// Compares against the same localized label GetLobbyTitle uses, so a lobby with no
			// stage reports an empty name instead of that label.
			return (questTitleView.text == Localization.Get("QuestLobbyLabelNotSelectedStage")) ? string.Empty : questTitleView.text;
		}

		/// <summary>
		/// Used only when the load request carries no room id. The "N" format gives 32 hex digits
		/// with no hyphens.
		/// </summary>
		private static string GenerateRoomId()
		{
			Guid g = System.Guid.NewGuid();
            

			return g.ToString("N") ?? "";

		}

		public void SnsShowContent()
		{
			GameObject[] array = snsHideContents;
			foreach (GameObject gameObject in array)
			{
				gameObject.SetActive(true);
			}
		}

		public void SnsHideContent()
		{
			GameObject[] array = snsHideContents;
			foreach (GameObject gameObject in array)
			{
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Nothing happens when the avatar is not cached or when the user has a nonzero soul_id. If
		/// no room user matches the uid, the motion is still changed.
		/// </summary>
		private static void ChangeAvatarMotion(int uid, bool ready)
		{
			GameObject avatar = AvatarCache.Instance.GetAvatar(uid);

            if (avatar == null)
            {
				 return;
            }

		

			QuestLobbyUserStatus questLobbyUserStatus = Room.Users.Values.FirstOrDefault((QuestLobbyUserStatus a) => a.status.uid == uid);
			if (questLobbyUserStatus != null && questLobbyUserStatus.status.soul_id != 0)
			{
				return;
			}
			ActorCommon componentInChildren = avatar.GetComponentInChildren<ActorCommon>();
			if (componentInChildren == null)
			{
				DebugWrap.LogError("actor == null " + uid);
				return;
			}
			if (ready)
			{
				componentInChildren.ChangeAction(1);
			}
			else
			{
				componentInChildren.ChangeAction(5);
			}
		}

		/// <summary>
		/// Because the property's name and its type are the same, Room.Instance binds to the type's
		/// static Instance, not back to this property.
		/// </summary>
		private static Room Room
		{
			get
			{
				return Room.Instance;
			}
		}

		/// <summary>
		/// Every assignment reapplies all side effects, even when the value does not change. It
		/// re-enables camera touch, greys out and disables the back-to-my-page button while ready,
		/// updates GotoBattleButton, and refreshes the stage button and balloon. GotoBattle depends
		/// on this order: it turns touch off only after the flag has been set.
		/// </summary>
		private bool DepartToReadyFlag
		{
			get
			{
				return this._isReadyToDepart;
			}
			set
			{
				this._isReadyToDepart = value;
				CameraMask.touchEnabled = true;
				TextViewSetting.FontColor fontColor = (!this._isReadyToDepart) ? TextViewSetting.FontColor.White : TextViewSetting.FontColor.Gray;
				Color color = this._isReadyToDepart ? Color.gray : Color.white;
				if (this.BackToMyPageButton != null)
				{
					this.BackToMyPageButton.buttonEnabled = !this._isReadyToDepart;
					this.BackToMyPageButton.transform.Find("Label").GetComponent<TextView>().SetTextColor(fontColor);
					this.BackToMyPageButton.transform.Find("icon").GetComponent<UISprite>().color = color;
				}
				if (this.GotoBattleButton != null)
				{
					this.GotoBattleButton.IsReadyToBattle = value;
				}
				this.ChangeDepartureState(value, QuestLobbyPanelController.Room.IsLeader, QuestLobbyPanelController.IsSelectedStage);
			}
		}

		private static bool IsSelectedStage
		{
			get
			{
				// A stage id of 0 means no stage has been chosen.
				return !(QuestLobbyPanelController.Room.StageId == 0);
			}
		}

		private bool CanDepart
		{
			get
			{
				// All three conditions must hold. For example, a leader alone in the room with a
				// stage chosen still cannot depart, because there is only one user.
				return QuestLobbyPanelController.Room.CanDepart && QuestLobbyPanelController.Room.StageId != 0 && QuestLobbyPanelController.Room.Users.Count >= 2;
			}
		}

		private bool CanChangeLeader
		{
			get
			{
				return QuestLobbyPanelController.Room.IsLeader && QuestLobbyPanelController.Room.Users.Count >= 2;
			}
		}

		private bool CanChangeStage
		{
			get
			{
				return QuestLobbyPanelController.Room.IsLeader;
			}
		}

		/// <summary>
		/// The stage button follows leadership. The go-to-map balloon appears only to a leader who
		/// has not chosen a stage yet.
		/// </summary>
		private void ChangeDepartureState(bool isReadyToDepart, bool isLeader, bool isSelectedStage)
		{
			StageSelectButton.buttonEnabled = CanChangeStage;
			if (isLeader)
			{
				balloonAttentionGotoMap.SetActive(!isSelectedStage);
			}
			else
			{
				balloonAttentionGotoMap.SetActive(false);
			}
		}

		public IEnumerator ShowUserStatusSummary(int cid)
		{
			// Does nothing while this client is ready to depart or while another locked dialog
			// flow is running.
			if (DepartToReadyFlag || isLockedButton)
			{
				yield break;
			}

			isLockedButton = true;
			// The cid must belong to a user in Room.Users, because First throws when no element
			// matches.
			UserStatus status = Room.Users.Values.First(a => a.status.cid == cid).status;
			Action statusChangeEvent = null;
			// Only the own user's summary gets a status change callback, which lets the dialog
			// push lobby status changes to the room.
			if (cid == Global.UserService.OwnUser.cid)
			{
				statusChangeEvent = Room.ChangePlayerLobbyStatus;
			}
			ControllerRequest req = ControllerRequest.Create("cid", cid, "status", status, "statusChangeEvent", statusChangeEvent);
			// If the dialog is already open, no second one is shown, but the lock is still
			// released afterwards.
			if (!Global.SceneManager.DialogIsActive(SceneManager.Prefabs.StatusSummaryDialog))
			{
				yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowAndWaitDialog(SceneManager.Prefabs.StatusSummaryDialog, req), this);
			}
			isLockedButton = false;
		}

		public void ShowPresentBoxDialog()
		{
			// Skipped while any dialog is loading, so repeated taps do not queue up extra dialogs.
			if (Global.SceneManager.dialogLoading)
			{
				return;
			}

			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.PresentBoxDialog));
		}

		public void ShowMissionDialog()
		{
			if (Global.SceneManager.dialogLoading)
			{
				return;
			}

			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.MissionLetterDialog));
		}

		private string GenerateDepartPreparationText()
		{
			return string.Format(Localization.Get("QuestLobbyDepartPreparationText"), questTitleView.text);
		}

		/// <summary>
		/// Buttons start disabled and are enabled by the first UpdateUsers through
		/// UpdateButtonStatus.
		/// </summary>
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			canInviteJoin = true;
			wasLeader = Room.IsLeader;
			StageSelectButton.buttonEnabled = false;
			LeaderChangeButton.buttonEnabled = false;
			GotoBattleButton.buttonEnabled = false;
			balloonAttentionGotoMap.SetActive(false);
			markyController.Initialize();
			uidToIndex.Clear();
			SyAudio.PlayBGM("chatroom", loop: true);
			HideAllStatus();
			snsCamera.gameObject.SetActive(Global.UserService.OwnUser.arrival_counts.sns);
			yield return CoroutineWrapper.BeginCoroutine(RimlightApplicator.LoadRimlightParameter("questlobby", "lobbybg00"));
			// Removes every cached avatar from the scene so that placements from an earlier visit
			// do not remain before the slots are rebuilt.
			AvatarCache.Instance.Iterator(delegate (int user_id, GameObject avatar)
			{
				AvatarCache.Instance.RemoveAvatarFromScene(user_id);
			});
			int stageId = request.Get<int>("stage_id");
			startStageId = stageId;
			string roomId = request.Get<string>("room_id");
			int inviteCid = request.Get<int>("inviteCid");
			bool invited = request.Get<bool>("invited");
			bool isGPS = request.Get<bool>("isGPS");
			returnFeature = request.Get<bool>("return_feature");
			isFinishedInAutoTalk = (request.Get<bool>("return_quest") || returnFeature);
			// The invite popup appears only when the menu opens and the room has fewer than
			// PlayerCountClosedMatch users.
			inviteMenuController.OnTriggerAction = delegate (bool isOpen)
			{
                if(Room.Users == null)
                {
					return;
                }

				if (isOpen && Room.Users.Count < PlayerCountClosedMatch)
				{
					inviteMemberPopup.SetActive(true);
				}
				else
				{
					inviteMemberPopup.SetActive(false);
				}
			};
			// For a new connection, handlers are subscribed before Connect so that the first lobby
			// updates from the server are handled.
			if (!Room.InRoom)
			{
				InitializeConnectionSetting();
				if (string.IsNullOrEmpty(roomId))
				{
					roomId = GenerateRoomId();
				}
				yield return CoroutineWrapper.BeginCoroutine(Connect(roomId, stageId, invited, isGPS), this);
			}
			else
			{
				// When rejoining an existing room, users are redrawn first and handlers are
				// subscribed afterwards. A leader returning to a room with others skips the
				// greeting.
				if (!isFinishedInAutoTalk && Room.Users.Count > 1 && Room.IsLeader)
				{
					isFinishedInAutoTalk = true;
				}
				yield return CoroutineWrapper.BeginCoroutine(UpdateUsers(Room.Users), this);
				InitializeConnectionSetting();
				if (isGPS)
				{
					Room.SendGPSMatching();
				}
			}
			// Uses the room's stage rather than the requested one, because the room decides the
			// stage once it is joined.
			ApplyStage(Room.StageId);
			UpdateEventIcon();
			if (inviteCid > 0)
			{
				// The invite is started without waiting for it, so loading continues alongside the
				// request.
				CoroutineWrapper.BeginCoroutine(InviteRoom(inviteCid), this);
			}
			dispatcher.Set("user", Global.UserService.OwnUser);
			yield return CoroutineWrapper.BeginCoroutine(dispatcher.NotifyAsync(), this);
			ShowDepartureMask(isEnable: false);
			ShadowsUpdate();
			// The caller's callback receives the room id, which is only known after the connection
			// above.
			if (request.Has("sendInviteMessageAction"))
			{
				request.Get<Action<string>>("sendInviteMessageAction")(Room.RoomID);
			}
			textLogController.Initialize(Room.TalkLog);
			yield return CoroutineWrapper.BeginCoroutine(Sy.Util.SyResources.WaitForLoadEnd());
		}

		/// <summary>
		/// Hands the current room id to the caller's action.
		/// </summary>
		public void SendInviteParyMessage(Action<string> action)
		{
			action(Room.RoomID);
		}

		/// <summary>
		/// Sends a single-cid invite for the room this client is currently in.
		/// </summary>
		private IEnumerator InviteRoom(int cid)
		{
			QuestService service = new QuestService();
			string roomId = Room.RoomID;
			yield return CoroutineWrapper.BeginCoroutine(service.InviteRoom(new int[1]
			{
				cid
			}, roomId), this);
		}

		/// <summary>
		/// The departure mask and the ticker are toggled together: showing the mask hides the
		/// ticker, and hiding it shows the ticker again.
		/// </summary>
		private void ShowDepartureMask(bool isEnable)
		{
			if (isEnable)
			{
				departuresMask.SetActive(true);
				TickerManager.Instance.HideTicker();
			}
			else
			{
				departuresMask.SetActive(false);
				CoroutineWrapper.BeginCoroutine(TickerManager.Instance.ShowTicker(GetType()));
			}
		}

		/// <summary>
		/// Pairs with FinalizeConnectionSetting. Each call adds one more subscription per event, so
		/// it runs once per load path.
		/// </summary>
		private void InitializeConnectionSetting()
		{
			Room.OnDepart += OnDepart;
			Room.OnUpdateQuestLobbyState += OnUpdateQuestLobbyState;
			Room.OnChangeStage += OnChangeStage;
			Room.OnPhaseChange += OnPhaseChange;
			Room.OnChatMessage += OnReceiveChatMessage;
			Room.OnError += OnError;
			Room.OnDisconnect += OnDisconnect;
			Room.CanRecieveMessage = true;
		}

		private void FinalizeConnectionSetting()
		{
			// Runs only when the room is initialized. It also stops the room from delivering
			// messages to this panel.
			if (Room.IsInitialized)
			{
				Room.OnDepart -= OnDepart;
				Room.OnUpdateQuestLobbyState -= OnUpdateQuestLobbyState;
				Room.OnChangeStage -= OnChangeStage;
				Room.OnPhaseChange -= OnPhaseChange;
				Room.OnChatMessage -= OnReceiveChatMessage;
				Room.OnError -= OnError;
				Room.OnDisconnect -= OnDisconnect;
				Room.CanRecieveMessage = false;
			}
		}

		/// <summary>
		/// The background id falls back to lobbybg00 when the landscape is missing or has no
		/// lobby_bg_id, including the default landscape id 0. The values take effect on the next
		/// dispatcher.NotifyAsync, which ApplyStage starts.
		/// </summary>
		private void SetBackground(int landscapeId = 0)
		{
			Landscape landscape = (Landscape)MasterCacher<LandscapeCacher, Landscape>.Instance().FindFromID(landscapeId);
			if (landscape != null && !string.IsNullOrEmpty(landscape.lobby_bg_id))
			{
				dispatcher.Set("backgroundId", landscape.lobby_bg_id);
			}
			else
			{
				dispatcher.Set("backgroundId", "lobbybg00");
			}
			dispatcher.Set("backgroundType", GetType());
		}

		private void AutoKickAlert()
		{
		}

		/// <summary>
		/// Waits 20 seconds and shows the alert only if there is no departure mask, the client is
		/// not ready and no dialog is open. It then starts itself again, so it has no exit of its
		/// own.
		/// </summary>
		private IEnumerator AutoKickAlertLoop()
		{
			yield return new WaitForSeconds(20f);
			if (!departuresMask.activeSelf && !DepartToReadyFlag && !Global.SceneManager.DialogIsActive())
			{
				yield return CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog(string.Format(Localization.Get("AutoKickMessage"), 999), "OK", null, isCancel: true), this);
			}
			yield return CoroutineWrapper.BeginCoroutine(AutoKickAlertLoop(), this);
		}

		public override YieldInstruction Unload()
		{
			// Handlers are removed here even when the room is no longer initialized.
			// FinalizeConnectionSetting below also clears CanRecieveMessage when it is
			// initialized.
			Room.OnDepart -= OnDepart;
			Room.OnUpdateQuestLobbyState -= OnUpdateQuestLobbyState;
			Room.OnChangeStage -= OnChangeStage;
			Room.OnPhaseChange -= OnPhaseChange;
			Room.OnChatMessage -= OnReceiveChatMessage;
			Room.OnError -= OnError;
			Room.OnDisconnect -= OnDisconnect;
			FinalizeConnectionSetting();
			// Removes the battle start effect that DepartEffect may have created as a child of
			// this panel.
			Transform transform = base.transform.FindChild("ui_battle_start");
			if (transform != null)
			{
				UnityEngine.Object.Destroy(transform.gameObject);
			}
			ConfirmDialogManager.Instance.CloseDialog();
			BackToMyPageButton.buttonEnabled = true;
			BackToMyPageButton.transform.Find("Label").GetComponent<TextView>().SetTextColor(TextViewSetting.FontColor.White);
			BackToMyPageButton.transform.Find("icon").GetComponent<UISprite>().color = Color.white;
            
			// Goes through the property setter, so GotoBattleButton and the stage state are reset
			// as the panel unloads.
			DepartToReadyFlag = false;
			return base.Unload();
		}

		private IEnumerator Connect(string roomId, int stageId, bool invited, bool isGPS)
		{
			BattleServerConnectionHandler.SelectServerType(BattleServerConnectionHandler.ServerType.Network);
			// The join motivation is create when not invited, and qr or gps when invited. For
			// example, invited true with isGPS false gives qr.
			JoinMotivation joinMotivation = JoinMotivation.create;
			if (invited)
			{
				joinMotivation = ((!isGPS) ? JoinMotivation.qr : JoinMotivation.gps);
			}
			int user_id = Global.UserService.OwnUser.uid;
			int cid = Global.UserService.OwnUser.cid;
			IEnumerator coroutine = Room.Connect(user_id, cid, roomId, QuestMode.closed, stageId, PlayerCountClosedMatch, 0, null, joinMotivation);
			yield return CoroutineWrapper.BeginCoroutine(coroutine, this);
			// GPS matching is sent only after Room.Connect finishes, because the room must exist
			// first.
			if (isGPS)
			{
				Room.SendGPSMatching();
			}
			AutoKickAlert();
		}

		/// <summary>
		/// This is the yes callback of the reconnect dialog in OnDisconnect. The reconnect is
		/// started without waiting for it.
		/// </summary>
		private IEnumerator Reconnect()
		{
			CoroutineWrapper.BeginCoroutine(Room.Reconnect(), this);
			CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.CloseDialog());
			CoroutineWrapper.BeginCoroutine(TickerManager.Instance.ShowTicker(GetType()));
			AutoKickAlert();
			yield break;
		}

		private void ShowStatus(int index, UserStatus user, bool isLeader)
		{
			BattleParams battleParams = BattleParams.Create(user);
			int num = user.uid;
			string text = user.nickname;
			int job_id = user.job_id;
			// Level comes from the user's jobs entry whose id equals job_id. That entry must
			// exist, or reading .level on the null result throws.
			int level = Array.Find(user.jobs, (JobModel a) => a.id == user.job_id).level;
			int hp = battleParams.hp;
			int mp = battleParams.mp;
			QuestLobbyPlayerController questLobbyPlayerController = playerControllers[index];
			questLobbyPlayerController.SetUp(num, text, user.avatar, hp, mp, job_id, level);
			questLobbyPlayerController.VisibleStatus(isEnable: true);
			questLobbyPlayerController.IsLeader = isLeader;
		}

		/// <summary>
		/// playerShadows must be at least as long as playerControllers, because both are indexed by
		/// the same slot.
		/// </summary>
		private void ShadowsUpdate()
		{
			for (int i = 0; i < playerControllers.Length; i++)
			{
				QuestLobbyPlayerController questLobbyPlayerController = playerControllers[i];
				playerShadows[i].transform.position = questLobbyPlayerController.shadowPosition.transform.position;
			}
		}

		private void HideAllStatus()
		{
			for (int i = 0; i < playerControllers.Length; i++)
			{
				QuestLobbyPlayerController questLobbyPlayerController = playerControllers[i];
				questLobbyPlayerController.Hide();
			}
		}

		/// <summary>
		/// Keeps the own user's plate, which SetUpIndexes always pins to slot 0.
		/// </summary>
		private void HideOtherStatus()
		{
			for (int i = 0; i < playerControllers.Length; i++)
			{
				QuestLobbyPlayerController questLobbyPlayerController = playerControllers[i];
				if (questLobbyPlayerController.UserId != Global.UserService.OwnUser.uid)
				{
					questLobbyPlayerController.Hide();
				}
			}
		}

		/// <summary>
		/// Returns the lowest slot from 0 to 3 that no uid holds. For example, {a:0, b:2} gives 1.
		/// It throws when all four slots are taken.
		/// </summary>
		private static int GetEmptyIndex(Dictionary<int, int> dict)
		{
			for (int i = 0; i < 4; i++)
			{
				if (!dict.ContainsValue(i))
				{
					return i;
				}
			}
			throw new Exception();
		}

		/// <summary>
		/// Recomputes the uid-to-slot map so each player keeps the slot they already had. The own
		/// user is pinned to slot 0, new uids take the lowest free slot, and uids absent from
		/// userIds are dropped. Example: {own:0, 7:1}, userIds [own, 9] gives {own:0, 9:1}, because
		/// 7 is removed before 9 takes the lowest free slot.
		/// </summary>
		private static Dictionary<int, int> SetUpIndexes(Dictionary<int, int> dict, int[] userIds, int ownUserId, bool returnFeature)
		{
			// Works on a copy and returns it, and the caller assigns the result to uidToIndex.
			Dictionary<int, int> result = new Dictionary<int, int>(dict);
			if (!result.ContainsKey(ownUserId))
			{
				result.Add(ownUserId, 0);
				// The join announcement goes through the current panel because this method is
				// static. It is sent only when the own uid first enters the map and the lobby is
				// showing.
				if (Global.SceneManager.CurrentPanelIs<QuestLobbyPanelController>() && !returnFeature)
				{
					(Global.SceneManager.GetCurrentPanel() as QuestLobbyPanelController).PublishInstantMessage(string.Format(Localization.Get("JoinMemberMarkyMessage"), Global.UserService.OwnUser.nickname));
				}
			}
			// Keys to remove are collected first, because removing from the dictionary while
			// enumerating its Keys would throw.
			List<int> list = new List<int>();
			foreach (int key in result.Keys)
			{
				if (!Array.Exists(userIds, (int a) => a == key))
				{
					list.Add(key);
				}
			}
			foreach (int item in list)
			{
				result.Remove(item);
			}
			int[] array = userIds;
			// Departed uids are removed before new ones are added, so their slots are free again.
			foreach (int num in array)
			{
				if (!result.ContainsKey(num))
				{
					int emptyIndex = GetEmptyIndex(result);
					result.Add(num, emptyIndex);
				}
			}
			return result;
		}

		/// <summary>
		/// Users are keyed by the uid as a string. A cached avatar whose uid is no longer a key is
		/// freed, with the leave sound unless the animation-cut preference is set.
		/// </summary>
		private void CheckUserAlreadyOutFromLobby(Dictionary<string, QuestLobbyUserStatus> users)
		{
			AvatarCache.Instance.Iterator(delegate (int uid, GameObject go)
			{
				if (!users.ContainsKey(uid.ToString()))
				{
					if (!PreviewLabs.PlayerPrefs.GetBool("IsLobbyAvatarAnimCut"))
					{
						SyAudio.PlaySystemSE("sys_lobby_out_c");
					}
					AvatarCache.Instance.FreeAvatarObject(uid);
				}
			});
		}

		/// <summary>
		/// A shadow shows only on an empty slot. For example, {own:0, 9:1} turns on shadows 2 and
		/// 3.
		/// </summary>
		private void UpdatePlayerShadow()
		{
			for (int i = 0; i < playerControllers.Length; i++)
			{
				var isActive = !this.uidToIndex.ContainsValue(i);
				this.playerShadows[i].gameObject.SetActive(isActive);
			}
		}

		private void UpdateInvitePopup(Dictionary<string, QuestLobbyUserStatus> users)
		{
			// A full room hides the popup and disables invites. Otherwise the popup shows only
			// while the invite menu is closed.
			if (users.Count == PlayerCountClosedMatch)
			{
				inviteMemberPopup.SetActive(false);
				inviteMenuController.DisableInvite();
			}
			else
			{
				inviteMemberPopup.SetActive(!inviteMenuController.IsOpen);
				inviteMenuController.EnableInvite();
			}
		}

		private void UpdateButtonStatus()
		{
			StageSelectButton.buttonEnabled = CanChangeStage;
			LeaderChangeButton.buttonEnabled = CanChangeLeader;
			GotoBattleButton.buttonEnabled = CanDepart;
			GotoBattleButton.IsLeader = Room.IsLeader;
			// GPS matching is offered only to the leader and only when no matching is in progress.
			GPSMatchingButton.buttonEnabled = (canInviteJoin && Room.IsLeader);
		}

		private IEnumerator UpdateUserAvatarStatus(Dictionary<string, QuestLobbyUserStatus> users)
		{
			foreach (QuestLobbyUserStatus user in users.Values)
			{
				// Users with no status and uids with no slot are skipped.
				if (user.status == null)

				{

				}
				else
				{
					int uid = user.status.uid;
					if (!uidToIndex.ContainsKey(uid))
					{

					}
					else
					{
						int index = uidToIndex[uid];
						GameObject objAvatar = avatars[index];
						// Avatars are built one at a time, each awaited before the next user's
						// touch handler and status plate are set.
						yield return CoroutineWrapper.BeginCoroutine(UpdateAvatar(user, objAvatar));
						SetAvatarTouchEvent(uid);
						ShowStatus(index, user.status, user.is_leader);
						// The greeting auto chat is sent once, only for the own user and only when
						// someone else is present, after a random delay from 0 to 2.
						if (uid == Global.UserService.OwnUser.uid && !isFinishedInAutoTalk && users.Count > 1)
						{
							chatWindow.SendChatMessage(AutoTalkType.questlobby_in, UnityEngine.Random.value * 2f);
							isFinishedInAutoTalk = true;
						}
					}
				}
			}
			// Ready states are synced after all avatars exist, so ChangeAvatarMotion can find
			// them.
			ChangeDepartToReadyAllUser();
		}

		private void UpdateUserStatusSummry(Dictionary<string, QuestLobbyUserStatus> users)
		{

            // Acts only when a status summary dialog is open. If that dialog's user has left, it
            // is closed.
            if (!Global.SceneManager.DialogIsActive(SceneManager.Prefabs.StatusSummaryDialog))
            {
				 return;
            }



			var a = Global.SceneManager.FindDialog(SceneManager.Prefabs.StatusSummaryDialog) as StatusSummaryDialogController;
			int cid = a.request.Get<int>("cid");
			if (users.Values.Any((QuestLobbyUserStatus user) => user.status.cid == cid))
			{
				CoroutineWrapper.BeginCoroutine(ShowUserStatusSummary(cid));
			}
			else
			{
				Global.SceneManager.CloseDialog(a);
			}
			
		}

		private IEnumerator UpdateUsers(Dictionary<string, QuestLobbyUserStatus> users)
		{

			// Clearing the flag first means that ChangeDepartToReadyAllUser, at the end of
			// UpdateUserAvatarStatus, restores it from the room's current state.
			DepartToReadyFlag = false;
			// Avatars of users who left are freed before the slots are recomputed, so a freed slot
			// can be reused in the same update.
			CheckUserAlreadyOutFromLobby(users);
			HideOtherStatus();
			int uidToIndexCount = this.uidToIndex.Count;
			List<string> userIds = new List<string>(users.Keys);
			// Room user keys are parsed as ints, and a key that is not numeric makes int.Parse
			// throw.
			uidToIndex = SetUpIndexes(uidToIndex, userIds.ConvertAll((string a) => int.Parse(a)).ToArray(), Global.UserService.OwnUser.uid, returnFeature);
			yield return CoroutineWrapper.BeginCoroutine(UpdateUserAvatarStatus(users), this);
			UpdateInvitePopup(users);
			UpdatePlayerShadow();
			UpdateButtonStatus();
			UpdateUserStatusSummry(users);
			// Leadership as of the last update, so a handover to this client with others in the
			// room is announced once.
			if (!wasLeader && CanChangeLeader)
			{
				PublishInstantMessage(string.Format(Localization.Get("ChangeLeaderMarkyMessage"), Global.UserService.OwnUser.nickname));
			}
			wasLeader = Room.IsLeader;
		}

		private IEnumerator UpdateAvatar(QuestLobbyUserStatus user, GameObject objAvatar)
		{
			int ownerUid = Global.UserService.OwnUser.uid;
			// The own avatar is left alone while the equipment dialog is open.
			if (user.status.uid == ownerUid && Global.SceneManager.DialogIsActive(SceneManager.Prefabs.EquipmentDialog))
			{
				yield break;
			}
			// The cache check runs before CreateAndPut, which is given the timestamp too. A cache
			// hit rebuilds the avatar directly; otherwise the loading animation plays until the
			// build ends.
			bool usedCache = AvatarCache.Instance.CanUseCache(user.status, user.timestamp);
			GameObject avatarGameObject = AvatarCache.Instance.CreateAndPut(user.status, objAvatar.transform, user.timestamp);
			App.View.Common.Avatar avatar = avatarGameObject.GetComponent<App.View.Common.Avatar>();
			if (avatar == null)
			{
				yield break;
			}
			if (usedCache)
			{
				avatar.Build(user.status.dress, user.status.avatar, user.status.job_id, null);
			}
			else
			{
				avatar.RunAvatarLoadingAnim();
			}
			yield return CoroutineWrapper.BeginCoroutine(WaitBuiltAndSetActive(avatar));
		}

		public void ReactiveAvatar(User user)
		{
			// Does nothing for a uid with no slot. DateTime.Now is used as the avatar timestamp.
			if (!uidToIndex.ContainsKey(user.uid))
			{
				return;
			}
			int index = uidToIndex[user.uid];
			GameObject avatarGameObject = AvatarCache.Instance.CreateAndPut(user.status, avatars[index].transform, DateTime.Now);
			App.View.Common.Avatar component = avatarGameObject.GetComponent<App.View.Common.Avatar>();
			if (!(component == null))
			{
				component.SetAvatarActive(active: true);
			}
		}

		public void SetAvatarTouchEvent(int uid)
		{
			// Passes the name of OnTouchAvatar and this panel's GameObject, so renaming that
			// method would break avatar touches.
			AvatarCache.Instance.SetTouchEventHandler(uid, "OnTouchAvatar", base.gameObject, 9f);
		}

		public IEnumerator UpdateAvatarTouchEvent(int uid)
		{
			// The uid needs both a slot and a room entry, because the slot picks the avatar parent
			// and the room entry supplies the status.
			if (uidToIndex.ContainsKey(uid) && Room.Users.ContainsKey(uid.ToString()))
			{
				int index = uidToIndex[uid];
				yield return CoroutineWrapper.BeginCoroutine(UpdateAvatar(Room.Users[uid.ToString()], avatars[index]));
				SetAvatarTouchEvent(uid);
			}
		}

		private IEnumerator WaitBuiltAndSetActive(App.View.Common.Avatar avatar)
		{
			// The avatar is activated, with the entry sound, only after its build has finished.
			yield return CoroutineWrapper.BeginCoroutine(avatar.WaitForBuildEnd());
			if (!PreviewLabs.PlayerPrefs.GetBool("IsLobbyAvatarAnimCut"))
			{
				SyAudio.PlaySystemSE("sys_lobby_in_c");
			}
			avatar.SetAvatarActive(active: true);
		}

		private void OnSendChatMessage(Message chatMessage)
		{
			// Player chat goes to the room as a normal message, not as a marky message.
			Room.SendChat(chatMessage.message, chatMessage.isAutoTalk, isMarkyMessage: false);
		}

		private void OnError(ErrorMessage message)
		{
			// Handlers are removed first so that no further room events reach the panel while the
			// error dialog is shown.
			FinalizeConnectionSetting();
			Global.SceneManager.CloseAllDialog();
			ShowDepartureMask(isEnable: false);
			// Every error type must have a key in ErrorTypeToLocalizeKey, or the dictionary
			// indexer throws. OK leads to Retire and then BackHome.
			string key = Room.ErrorTypeToLocalizeKey[message.errorType];
			IEnumerator request = ConfirmDialogManager.Instance.ShowDialog(key, "QuestAlertErrorOkButton", Retire, isCancel: false, hasNoCloseDelegate: true);
			CoroutineWrapper.BeginCoroutine(request, this);
		}

		public void PublishInstantMessage(string text)
		{
			// Marky messages go through room chat, so every member receives them in
			// OnReceiveChatMessage and shows them in markyController.
			Room.SendChat(text, isAutoTalk: false, isMarkyMessage: true);
		}

		private void OnReceiveChatMessage(ChatMessage chat)
		{
			// Uses Unity's overloaded equality, so a destroyed panel compares equal to null and
			// ignores late messages.
			if (this == null || chat == null || !Global.SceneManager.CurrentPanelIs<QuestLobbyPanelController>())
			{
				return;
			}
			// Messages from a user with no status plate are dropped.
			int index = Array.FindIndex(playerControllers, (QuestLobbyPlayerController a) => a.UserId == chat.userID);
			if (index >= 0)
			{
				QuestLobbyPlayerController questLobbyPlayerController = playerControllers[index];
				if (!string.IsNullOrEmpty(chat.message))
				{
					// Only ordinary player chat is added to the talk log. The result is stored
					// back in Room.TalkLog, which OnLoad reuses when the lobby is shown again.
					if (!chat.isAutoTalk && !chat.isMarkyMessage)
					{
						Room.TalkLog = textLogController.AddLog(chat.message, Room.Users[chat.userID.ToString()].status.nickname);
					}
					if (!chat.isMarkyMessage)
					{
						// Bubble offset alternates by slot: even slots get 0 and odd slots get 40.
						// For example, slot 1 gets 40.
						questLobbyPlayerController.PlayChatMessage(chat.message, (index % 2 == 0) ? 0f : 40f);
					}
					else
					{
						markyController.AddMarky(chat.message);
					}
				}
				// The typing icon is updated even when the message is empty, so a message with
				// only input state still toggles it.
				questLobbyPlayerController.ChatInputIconVisible(chat.isInputStart);
			}
		}

		/// <summary>
		/// Applies the stage before redrawing users. Message reception is switched off around the
		/// start of UpdateUsers and then on again.
		/// </summary>
		private void OnUpdateQuestLobbyState(int userId = 0, int stageId = 0)
		{
			ApplyStage(stageId);
			Room.CanRecieveMessage = false;
			CoroutineWrapper.BeginCoroutine(UpdateUsers(Room.Users), this);
			Room.CanRecieveMessage = true;
			UpdateEventIcon();
		}

		/// <summary>
		/// A stage change clears this client's ready flag and rechecks whether departure is
		/// possible.
		/// </summary>
		private void OnChangeStage(int stageId)
		{
			ApplyStage(stageId);
			GotoBattleButton.buttonEnabled = CanDepart;
			DepartToReadyFlag = false;
		}

		private void ApplyStage(int stageId)
		{
			int landscapeId = 0;
			Stage stage = null;
			// Stage id 0 leaves the stage null and the landscape at 0, which gives the default
			// background. A nonzero id must exist in the master data, or reading landscape_id
			// throws.
			if (stageId != 0)
			{
				stage = (Stage)MasterCacher<StageCacher, Stage>.Instance().FindFromID(stageId);
				landscapeId = stage.landscape_id;
			}
			GotoBattleButton.IsLeader = Room.IsLeader;
			GotoBattleButton.Stage = stage;
			questTitleView.stageId = stageId;
			SetBackground(landscapeId);
			CoroutineWrapper.BeginCoroutine(dispatcher.NotifyAsync(), this);
		}

		private void OnTouchAvatar(GameObject touchObj)
		{
			// Touches are ignored while the invite menu is open. A negative uid means the object
			// is not a known avatar.
			if (!inviteMenuController.IsOpen)
			{
				int uid = AvatarCache.Instance.GetUid(touchObj);
				if (uid >= 0)
				{
					int cidWithUid = AvatarCache.Instance.GetCidWithUid(uid);
					CoroutineWrapper.BeginCoroutine(ShowUserStatusSummary(cidWithUid));
					DebugWrap.Log("Touch Avatar User cid => " + cidWithUid);
				}
			}
		}

		private void OnDisconnect(bool timeout)
		{
			ShowDepartureMask(isEnable: false);
			Global.SceneManager.CloseAllDialog();
			// Yes reconnects through Reconnect, and No leaves through Retire. The dialog cannot be
			// closed any other way.
			IEnumerator request = ConfirmDialogManager.Instance.ShowDialog("QuestLobbyConfirmReconnectTitle", "QuestLobbyConfirmReconnectText", "QuestLobbyConfirmReconnectYesButton", "QuestLobbyConfirmReconnectNoButton", Reconnect, Retire, isCancel: false, hasNoCloseDelegate: true);
			CoroutineWrapper.BeginCoroutine(request, this);
		}

		private void OnClickDepartures()
		{
			// One button toggles between becoming ready and cancelling.
			if (DepartToReadyFlag)
			{
				OnClickCancelDepartToReady();
			}
			else
			{
				OnClickGotoBattle();
			}
		}

		private void OnClickGotoBattle()
		{
			if (!Global.SceneManager.DialogIsActive(SceneManager.Prefabs.StatusSummaryDialog))
			{
				// The flag is flipped before GotoBattle runs, so a member sends the new value. A
				// member skips the readiness and AP checks, and the auto chat is sent only when
				// becoming ready.
				DepartToReadyFlag = !DepartToReadyFlag;
				if (Room.IsLeader)
				{
					CoroutineWrapper.BeginCoroutine(GotoBattle(), this);
				}
				else
				{
					if (DepartToReadyFlag)
					{
						chatWindow.SendChatMessage(AutoTalkType.questlobby_set_ok, -1f);
					}
					CoroutineWrapper.BeginCoroutine(GotoBattle(checkedReady: true, checkedAp: true), this);
				}
			}
		}

		public void OnClickEvent()
		{
			// Players not in a guild leave the room before the event panel loads. Guild members go
			// to the guild event panel.
			if (!Global.UserService.OwnGuild.IsJoined)
			{
				CoroutineWrapper.BeginCoroutine(LoadEventPanel());
			}
			else
			{
				CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(SceneManager.Panel.GuildEventTopPanel));
			}
		}

		private IEnumerator LoadEventPanel()
		{
			FinalizeConnectionSetting();
			BattleServerConnectionHandler.Instance.LeaveRoom();
			// Polls once a frame until the connection is closed, and only then disposes the room
			// and loads the panel.
			while (BattleServerConnectionHandler.Instance.IsConnected)
			{
				yield return 0;
			}
			BattleClient.Logic.Room.Instance.Dispose();
			ControllerRequest req = ControllerRequest.Create("featureId", Global.FeatureService.CurrentFeatureId);
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(SceneManager.Panel.EventPanel, req));
		}

		private IEnumerator Retire()
		{
			CoroutineWrapper.BeginCoroutine(BackHome(), this);
			yield break;
		}

		private bool IsAllUserReadyToDepart()
		{
			int ownUid = Global.UserService.OwnUser.uid;
			// Ignores empty plates (UserId 0) and the own plate. With no other members, All on the
			// empty set returns true.
			return playerControllers.Where((QuestLobbyPlayerController a) => a.UserId != 0 && a.UserId != ownUid).All((QuestLobbyPlayerController a) => a.ReadyToBattle);
		}

		private IEnumerator GotoBattle(bool checkedReady = false, bool checkedAp = false)
		{




			// Readiness is checked only when the caller has not checked it. OK re-enters with
			// checkedReady true, and Cancel clears the ready state.
			if (!checkedReady && !IsAllUserReadyToDepart())
			{
				GotoBattleButton.buttonEnabled = false;
				IEnumerator coroutine = ConfirmDialogManager.Instance.ShowDialog("QuestLobbyDepartPreparationTitle", "QuestLobbyConfirmGotoBattleText", "OK", "Cancel", () => GotoBattle(checkedReady: true, checkedAp: checkedAp), OnCancelDepartToReady);
				CoroutineWrapper.BeginCoroutine(coroutine, this);
				yield break;
			}


			int stageId = Room.StageId;
			Stage stage = (Stage)MasterCacher<StageCacher, Stage>.Instance().FindFromID(stageId);
			if (stage == null || Global.UserService.OwnUser == null)
			{
				if (stage == null)
				{
					DebugWrap.LogError(string.Format("GotoBattle : stage {0} is null", stageId));
				}
				if (Global.UserService.OwnUser == null)
				{
					DebugWrap.LogError(string.Format("GotoBattle : OwnUser is null"));
				}
				yield break;
			}
			DateTime dateTimeNow = HttpClient.ServerTimeNow;
			int ap = Global.UserService.OwnUser.GetCurrentAp(dateTimeNow);
			int useAp = 0;
			// Labyrinth stages get their AP cost from a server request. Other stages use stage.ap.
			if (stage.area.world.IsLabyrinthWorld)
			{
				yield return CoroutineWrapper.BeginCoroutine(Global.QuestService.RequestLabyrinthStage(stage.id), this);
				var labyrinthStage = Global.QuestService.labyrinthStage;
				useAp = labyrinthStage.useAP;
			}
			else
			{
				useAp = stage.ap;
			}
			// When AP is short, the orb purchase dialog is offered for the difference. For
			// example, ap 5 and useAp 8 give point 3 with Orb.GetOrbByAp(3). Buying re-enters with
			// checkedAp true, and closing cancels the ready state.
			if (!checkedAp && useAp > ap)
			{
				int orb = Orb.GetOrbByAp(useAp - ap);
				Func<IEnumerator> process = () => GotoBattle(checkedReady, true);
				DialogController.OnCloseStart close = delegate
				{
					CoroutineWrapper.BeginCoroutine(OnCancelDepartToReady());
				};
				ControllerRequest request = new ControllerRequest();
				request.Set("process", process);
				request.Set("close", close);
				request.Set("point", useAp - ap);
				request.Set("orb", orb);
				request.Set("name", "AP");
				request.Set("tab", null);
				yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.BuyOrbConfirmDialog, request, true));
				yield break;
			}
			
			// Touch is turned off here, after the flag setter turned it back on.
			CameraMask.touchEnabled = false;
			// The leader always sends true. A member sends its current flag, so a second tap sends
			// false.
			bool isDepartToReady = Room.IsLeader ? true : DepartToReadyFlag;
			Room.DepartPreparation(isDepartToReady);
			if (Room.IsLeader)
			{
				ShowDepartureMask(isEnable: true);
			}
			if (isDepartToReady)
			{
				PublishInstantMessage(string.Format(Localization.Get("ReadyPlayerMarkyMessage"), Global.UserService.OwnUser.nickname));
			}
			// Slot 0 is always the own user, because SetUpIndexes pins it there.
			playerControllers[0].VisibleButton(isEnable: isDepartToReady);
		}

		private void OnClickCancelDepartToReady()
		{
			// Cancels only when currently ready and no status summary is open.
			if (!Global.SceneManager.DialogIsActive(SceneManager.Prefabs.StatusSummaryDialog) && DepartToReadyFlag)
			{
				CoroutineWrapper.BeginCoroutine(OnCancelDepartToReady());
			}
		}

		private void OnClickBackToMyPage()
		{
			// The leave auto chat is sent only when one is configured.
			string autoTalkMessage = chatWindow.GetAutoTalkMessage(AutoTalkType.questlobby_out_room);
			if (!string.IsNullOrEmpty(autoTalkMessage))
			{
				chatWindow.SendChatMessage(autoTalkMessage);
			}
			CoroutineWrapper.BeginCoroutine(BackHome(), this);
		}

		private void OnClickSelectStage()
		{
			// The lock is cleared at the end of SelectStage, once the world map dialog returns.
			if (!isLockedButton)
			{
				isLockedButton = true;
				CoroutineWrapper.BeginCoroutine(SelectStage(), this);
			}
		}

		private IEnumerator<YieldInstruction> SelectStage()
		{
			LeaderChangeButton.buttonEnabled = false;
			StageSelectButton.buttonEnabled = false;
			// Restores both buttons from the current room state when the dialog starts closing,
			// since leadership may have changed meanwhile.
			DialogController.OnCloseStart onCloseStart = delegate
			{
				LeaderChangeButton.buttonEnabled = CanChangeLeader;
				StageSelectButton.buttonEnabled = CanChangeStage;
			};
			PublishInstantMessage(string.Format(Localization.Get("StartSelectStageMarkyMessage"), Global.UserService.OwnUser.nickname));
			ControllerRequest request = ControllerRequest.Create("questProvider", this, "onCloseStart", onCloseStart, "notShowStageSelect", (startStageId == 0) ? true : false, "stageId", startStageId);
			yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowAndWaitDialog(SceneManager.Prefabs.WorldMapDialog, request), this);
			isLockedButton = false;
		}

		private void OnDepart(DepartMessage msg)
		{
			// All dialogs are closed so that nothing covers the departure effect. The mask blocks
			// further input.
			Global.SceneManager.CloseAllDialog();
			ShowDepartureMask(isEnable: true);
			SyAudio.PlaySystemSE("sys_lobby_out_a");
			CoroutineWrapper.BeginCoroutine(DepartEffect(msg), this);
		}

		private IEnumerator DepartEffect(DepartMessage msg)
		{
			XffectLoaderOnNgui loader = GetComponent<XffectLoaderOnNgui>();
			loader.LoadEffect("ui_battle_start");
			// Waits 1.5 seconds for the effect before loading the battle panel. A
			// XffectLoaderOnNgui component must be on this GameObject.
			yield return new WaitForSeconds(1.5f);
			CoroutineWrapper.BeginCoroutine(LoadBattlePanel(msg), this);
		}

		/// <summary>
		/// The arguments are ignored, and every user's ready state is resynced from Room.Users.
		/// </summary>
		private void OnPhaseChange(int uid, bool isReady)
		{
			ChangeDepartToReadyAllUser();
		}

		private void ChangeDepartToReadyAllUser()
		{
            if(Room.Users == null)
            {
				 return;
            }



				foreach (QuestLobbyUserStatus user in Room.Users.Values)
				{
					if (user.status == null)
					{

					}
					else
					{
						if (user.status.uid == Room.OwnUserId)
						{
							// The own flag is taken from the room, so server state overrides the
							// local toggle.
							DepartToReadyFlag = user.is_ready;
						}
						if (!user.is_ready)
						{
							CancelDepartToReady(user.status.uid);
						}
						else
						{
							CoroutineWrapper.BeginCoroutine(DepartToReady(user.status.uid), this);
						}
					}
				}
			
		}

		private void CancelDepartToReady(int uid)
		{
			ChangeAvatarMotion(uid, ready: false);
			// A user with no plate still gets the avatar motion change.
			QuestLobbyPlayerController questLobbyPlayerController = playerControllers.FirstOrDefault((QuestLobbyPlayerController a) => a.UserId == uid);
			if (questLobbyPlayerController != null)
			{
				questLobbyPlayerController.VisibleButton(isEnable: false);
			}
		}

		private IEnumerator DepartToReady(int uid)
		{
			DebugWrap.Log("DepartToReady uid = " + uid);
			QuestLobbyPlayerController controller = Array.Find(playerControllers, (QuestLobbyPlayerController a) => a.UserId == uid);
			if (controller == null)
			{
				DebugWrap.LogWarning("controller == null " + uid);
				yield break;
			}
			controller.VisibleButton(isEnable: true);

			// Becoming ready closes any open confirm dialog for this client.
			if (uid == Room.OwnUserId)
			{

				yield return CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.CloseDialog(), this);
			}
			QuestLobbyUserStatus user = Room.Users[uid.ToString()];
			if (user == null)
			{
				DebugWrap.LogError("user == null " + uid);
			}
			ChangeAvatarMotion(uid, ready: true);
			// Ready turns the back-to-my-page button grey and disables it. The DepartToReadyFlag
			// setter restores it.
			if (uid == Global.UserService.OwnUser.uid)
			{
				BackToMyPageButton.buttonEnabled = false;
				BackToMyPageButton.transform.Find("Label").GetComponent<TextView>().SetTextColor(TextViewSetting.FontColor.Gray);
				BackToMyPageButton.transform.Find("icon").GetComponent<UISprite>().color = Color.gray;
			}
		}

		private IEnumerator BackHome(ControllerRequest request = null)
		{
			// Handlers are removed first, the leave announcement is sent while still connected,
			// and only after the fade are the room disconnected and disposed and the match retired
			// on the server.
			FinalizeConnectionSetting();
			if (Room != null && Room.Users != null)
			{
				PublishInstantMessage(string.Format(Localization.Get("ReturnMemberMarkyMessage"), Global.UserService.OwnUser.nickname));
			}
			if (!PreviewLabs.PlayerPrefs.GetBool("IsLobbyAvatarAnimCut"))
			{
				SyAudio.PlaySystemSE("sys_lobby_out_c");
			}
			yield return new WaitForSeconds(CameraMask.WaitFadeTime());
			yield return CoroutineWrapper.BeginCoroutine(Room.Disconnect());
			Room.Dispose();
			yield return CoroutineWrapper.BeginCoroutine(Global.QuestService.RetireMatch());
			// Avatars are freed before unused assets are unloaded, so their resources can be
			// collected.
			yield return CoroutineWrapper.BeginCoroutine(AvatarCache.Instance.FreeAllAvatar());
			GC.Collect();
			yield return Resources.UnloadUnusedAssets();
			GC.Collect();
			yield return CoroutineWrapper.BeginCoroutine(base.BackHome(request));
		}

		/// <summary>
		/// Marks this client ready and reports a completed departure preparation to the room.
		/// </summary>
		private IEnumerator OnOkDepartToReady()
		{
			DepartToReadyFlag = true;
			Room.DepartPreparation(completed: true);
			yield return 0;
		}

		/// <summary>
		/// The cancel path for both GotoBattle dialogs. It re-enables the depart button and
		/// withdraws readiness from the room.
		/// </summary>
		private IEnumerator OnCancelDepartToReady()
		{
			GotoBattleButton.buttonEnabled = CanDepart;
			DepartToReadyFlag = false;
			Room.DepartPreparation(completed: false);
			yield return 0;
		}

		public void OnClickLeaderChange()
		{
			StageSelectButton.buttonEnabled = false;
			LeaderChangeButton.buttonEnabled = false;
			DialogController.OnCloseStart onCloseStart = delegate
			{
				StageSelectButton.buttonEnabled = CanChangeStage;
				LeaderChangeButton.buttonEnabled = CanChangeLeader;
			};
			List<UserStatus> list = new List<UserStatus>();
			// Candidates are all members except the current leader.
			foreach (QuestLobbyUserStatus value in Room.Users.Values)
			{
				if (!value.is_leader)
				{
					list.Add(value.status);
				}
			}
			ControllerRequest request = ControllerRequest.Create("users", list, "onCloseStart", onCloseStart);
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.LeaderChangeDialog, request));
		}

		public void OnClickGPSMatching()
		{
			if (canInviteJoin)
			{
				canInviteJoin = false;
				GPSMatchingButton.buttonEnabled = false;
				// While the GPS dialog is open, the room is told not to accept invite joins.
				// EndGPSMatching reverses this.
				Room.SendCanInviteJoin(enabled: false);
				CoroutineWrapper.BeginCoroutine(GPSMatchingProcess(), this);
			}
		}

		private void EndGPSMatching()
		{
			// Does nothing unless matching is in progress, so it runs its effect at most once per
			// matching.
			if (!canInviteJoin)
			{
				canInviteJoin = true;
				GPSMatchingButton.buttonEnabled = Room.IsLeader;
				Room.SendCanInviteJoin(enabled: true);
			}
		}

		private IEnumerator GPSMatchingProcess()
		{
			List<int> cids = new List<int>();
			foreach (QuestLobbyUserStatus user in Room.Users.Values)
			{
				cids.Add(user.status.cid);
			}
			ControllerRequest request = ControllerRequest.Create("is_lobby", true, "cids", cids, "room_id", Room.RoomID);
			yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.GPSMatchingDialog, request));
			EndGPSMatching();
		}

		private void UpdateEventIcon()
		{
			// The icon sprite comes from the current feature, and the icon is visible only while
			// the maze event is in session.
			eventIcon.spriteName = Global.FeatureService.CurrentFeatureIcon;
			eventIcon.gameObject.SetActive(Global.FeatureService.MazeEventIsInSession);
		}

		public void OnSelectStage(Stage stage)
		{
			OnSelectStage(stage, null, 0);
		}

		public void OnSelectStage(Stage stage, int[] helpers, int mapId)
		{
			// Scenario stages are ignored, so only non-scenario stages change the lobby stage.
			if (stage.mode != QuestMode.scenario)
			{
				CoroutineWrapper.BeginCoroutine(ChangeStage(stage.id, mapId));
			}
		}

		private IEnumerator ChangeStage(int stageId, int mapId)
		{
			QuestService service = new QuestService();
			QuestLobbyUserStatus[] users = Room.Users.Values.ToArray();
			int[] cids = Array.ConvertAll(users, (QuestLobbyUserStatus user) => user.status.cid);
			// The server checks the change first for all members' cids. Only on success is the
			// room told and the new stage announced; otherwise the server's message is shown.
			yield return CoroutineWrapper.BeginCoroutine(service.ChangeStage(stageId, cids));
			if (service.completed)
			{
				Global.SceneManager.CloseAllDialog();
				CoroutineWrapper.BeginCoroutine(TickerManager.Instance.ShowTicker(GetType()));
				Room.ChangeStage(stageId, mapId);
				PublishInstantMessage(string.Format(Localization.Get("SelectedStageMarkyMessage"), GetLobbyTitle(stageId)));
			}
			else
			{
				string message = service.message;
				CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog(message, "Close", null, isCancel: true));
			}
		}

		public void OnGoToLobby()
		{
		}

		private void Update()
		{
			// Runs only in smoke-test mode. Once the room is full and can depart, it presses the
			// depart button once.
			if (!SyPlayerPrefs.GetBool("IsSmokeTest", false))
			{
				return;
			}
			if (Room.IsInQuest)
			{
				clickedDepartures = false;
			}
			else
			{
				if (Room.Users == null || Room.Users.Count < PlayerCountClosedMatch)
				{
					return;
				}
				if (!CanDepart)
				{
					return;
				}
				if (!clickedDepartures)
				{
					OnClickDepartures();
					clickedDepartures = true;
				}
			}
		}
	}
}
