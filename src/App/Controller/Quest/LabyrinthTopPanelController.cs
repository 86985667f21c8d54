/*
 * Shows the labyrinth as a horizontally paged list of areas, fills a shared detail section for the
 * area on the current page, and starts battles either solo or through a multiplayer room. OnLoad
 * fetches the labyrinth from QuestService, builds one floor per area and opens the newest floor's
 * page. It then hooks OnPageChanged, so every page change calls CreateArea to refresh titles,
 * stage slots, arrows, rewards and the monster view. Starting a stage branches on IsMulti: in a
 * connected room it changes the room's stage, and solo it goes through the helper list, an AP
 * check and a local single-player connection. Room event handlers are attached during OnLoad and
 * detached on Unload, back, or error.
 */
using UnityEngine;
using App.Controller.Common;
using App.Controller.WorldMap;
using App.Model.Quest;
using App.Model.Master;
using App.Model;
using App.Util;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Message;
using BattleServer.Shared.Model;
using App.View.Actor;
using BattleClient.Logic;
using App.Service;
using System;
using System.Collections;
using Sy.Util;
using System.Linq;
using App.View.Common;
using App.View.Quest;
using PreviewLabs;
using System.Collections.Generic;
using UnityEngine.UI;
using BattleServer.Shared.UnityWrap;
using BattleServer.Shared.Util;

namespace App.Controller.Quest
{
	using BulletinBoard = App.Model.BulletinBoard;
	using Stage = App.Model.Master.Stage;
	public class LabyrinthTopPanelController : PanelController, IQuestProvider
	{
		/// <summary>
		/// Player count passed to Room.Connect when joining a closed (invited) match; the solo path
		/// passes 1 instead.
		/// </summary>
		private const int PlayerCountClosedMatch = 4;

		[SerializeField]
		private GameObject prefabLabyrinthFloor;
		/// <summary>
		/// Fixed pool of stage slots. CreateArea hides them all and reactivates one per stage of
		/// the area, so an area may not have more stages than this array has slots.
		/// </summary>
		[SerializeField]
		private GameObject[] labyrinthStages;
		/// <summary>
		/// Arrow slots between stage slots. An area with n stages uses n-1 arrows.
		/// </summary>
		[SerializeField]
		private GameObject[] labyrinthArrows;
		/// <summary>
		/// Reward item pools; CreateArea shows one item per reward and hides the rest, so the
		/// reward count is bounded by the pool length.
		/// </summary>
		[SerializeField]
		private LabyrinthRewardListItem[] firstRewards;
		[SerializeField]
		private LabyrinthRewardListItem[] monsterRewards;
		[SerializeField]
		private MarkyController markyController;
		[SerializeField]
		private LabyrinthMonsterView labyrinthMonsterView;

		[SerializeField]
		private GameObject content;
		[SerializeField]
		private GameObject layoutStage;
		[SerializeField]
		private GameObject labyrinthEndFloor;
		[SerializeField]
		public PageScrollRect scrollView;

		[SerializeField]
		private GameObject departuresMask;

		[SerializeField]
		private GameObject backgroundImg;
		[SerializeField]
		private GameObject backgroundAreaImg;
		[SerializeField]
		private GameObject lobbyButton;

		[SerializeField]
		private GameObject labyrinthReward;
		[SerializeField]
		private GameObject firstRewardTitle;

		[SerializeField]
		private GameObject prefabHeader;
		[SerializeField]
		private Canvas canvasUI;

		[SerializeField]
		private Text enemyName;
		[SerializeField]
		private Text remainText;
		[SerializeField]
		private Text cautionText;
		[SerializeField]
		private Text areaTitle;
		[SerializeField]
		private Text repeatNum;
		[SerializeField]
		private Text recommendPower;
		[SerializeField]
		private Text bulletinBoardCount;
		[SerializeField]
		private GameObject bulletinBoardBadge;

		private int _currentLeaderCid;

		/// <summary>
		/// Header created once; the null check keeps a repeated OnLoad from adding a second header
		/// to the canvas.
		/// </summary>
		private GameObject instanceHeader;

		// ワールドマップ画面を飛ばして直にここに来たかどうか
		private bool fromWorldMap = false;

		// 選択されたエリアのID
		private int areaId;

		/// <summary>
		/// Set by OnPageChanged when the own avatar was cached before CreateArea ran but not after
		/// it. Solo GotoBattle then rebuilds the avatar, hidden, before connecting.
		/// </summary>
		private bool isNeedUserCache;

		/// <summary>
		/// Order matters: the labyrinth must be fetched before addArea and OnPageChanged, because
		/// both read QuestService.labyrinth. The monster transform data is loaded before the first
		/// OnPageChanged, which fills the monster view.
		/// </summary>
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			isNeedUserCache = false;
			SyAudio.PlayBGM("chatroom", true);
			_currentLeaderCid = GetLeaderCid();
			yield return IconAtlasList.LoadAtlasList("Labyrinth", (IconAtlasList ia) => { });
			var stageId = request.Get<int>("stageId");
			fromWorldMap = request.Get<bool>("fromWorldMap");
			yield return Global.QuestService.RequestLabyrinth().BeginCoroutine(this);
			var labyrinth = Global.QuestService.labyrinth;

			Array.ForEach(labyrinth.areas, addArea);

			// Keeps the end floor after the floors instantiated above, so it stays the final page.
			labyrinthEndFloor.transform.SetAsLastSibling();
			remainText.text = labyrinth.expireText;
			cautionText.text = labyrinth.caution;

			scrollView.onBeginDrag = OnValueChange;
			// newlyFloor is 1-based and pages are 0-based; for example, newlyFloor 3 opens page 2.
			scrollView.ShowPage(labyrinth.newlyFloor - 1);

			yield return LabyrinthMonsterTransformObject.Load(LabyrinthMonsterTransformObject.Set).BeginCoroutine();
			// Called once directly because the listener is attached only afterwards, so the
			// initially shown page would otherwise leave the detail section empty.
			OnPageChanged();
			scrollView.onPageChanged.AddListener(OnPageChanged);
			dispatcher.Set("user", Global.UserService.OwnUser);
			yield return dispatcher.NotifyAsync().BeginCoroutine(this);
			InitializeConnectionSetting();
			markyController.Initialize();
			// The lobby button is hidden while already connected to a room.
			lobbyButton.SetActive(!IsMulti);
			LoadBackground(backgroundImg);

			if (instanceHeader == null)
			{
				instanceHeader = Instantiate(prefabHeader);
				instanceHeader.transform.FindChild("Header_L").gameObject.SetActive(false);
				instanceHeader.transform.SetParent(canvasUI.transform, false);
			}

			yield return SySingleton<TickerManager>.Instance.ShowTicker(GetType()).BeginCoroutine();
		}

		/// <summary>
		/// Builds the own avatar through AvatarCache, waits until building for that uid finishes,
		/// then sets its visibility; solo GotoBattle passes false.
		/// </summary>
		private IEnumerator CacheUserAvatar(bool visible)
		{
			var avatar = SySingleton<AvatarCache>.Instance.Create(Global.UserService.OwnUser.status, false, new DateTime(0), false);
			yield return StartCoroutine(SySingleton<AvatarCache>.Instance.WaitForBuilding(Global.UserService.OwnUser.status.uid));
			avatar.SetActive(visible);
		}

		private bool IsCachedUserAvatar()
		{
			return SySingleton<AvatarCache>.Instance.GetAvatar(Global.UserService.OwnUser.status.uid) != null;
		}

		/// <summary>
		/// Array.Find yields null when no area has this id, and the next line would then fail;
		/// OnPageChanged only passes ids taken from labyrinth.areas. Returns the area after every
		/// widget in the detail section has been refreshed for it.
		/// </summary>
		public LabyrinthArea CreateArea(int area_id)
		{
			LabyrinthArea labyrinthArea;
			var labyrinth = Global.QuestService.labyrinth;
			labyrinthArea = Array.Find(labyrinth.areas, (LabyrinthArea a) => a.areaId == area_id);

			areaTitle.text = labyrinthArea.title;
			// The repeat label only shows from the second round on.
			repeatNum.gameObject.SetActive(labyrinthArea.round > 1);
			repeatNum.text = string.Format(Localization.Get("LabyrinthReleatNum"), labyrinthArea.round);
			recommendPower.text = string.Format(Localization.Get("AreaPowerCondition"), labyrinthArea.recommendPower);
			if (Global.LoginBonusService.response != null)
			{
				bulletinBoardCount.text = Global.LoginBonusService.bulletinBoardCount.getCountValue(BulletinBoard.Type.area, labyrinthArea.areaId.ToString());
				// The badge shows only when the board reports a non-empty count for this area.
				bulletinBoardBadge.SetActive(bulletinBoardCount.text != string.Empty);
			}
			else
			{
				bulletinBoardBadge.SetActive(false);
			}

			int i = 0;
			foreach (var labyrinthStage in labyrinthStages)
			{
				labyrinthStages[i].SetActive(false);
				i++;
			}
			i = 0;
			foreach (var labyrinthArrow in labyrinthArrows)
			{
				labyrinthArrows[i].SetActive(false);
				i++;
			}
			i = 0;
			int j = 0;
			foreach (LabyrinthStage stage in labyrinthArea.stages)
			{

				labyrinthStages[i].SetActive(true);
				var component = labyrinthStages[i].GetComponent<LabyrinthStageController>();
				component.Initialize(labyrinthArea, stage);
				i++;
				// The arrow after a stage is activated unless it is the last stage. With 3 stages,
				// slots 0–2 and arrows 0–1 become active.
				if (i != labyrinthArea.stages.Length)
				{
					labyrinthArrows[j].SetActive(true);
					j++;
				}
			}

			i = 0;
			foreach (BonusContent content in labyrinthArea.firstRewards)
			{
				firstRewards[i].gameObject.SetActive(true);
				firstRewards[i].UpdateWidget(content);
				i++;
			}
			// Hides pool items left over from an area with more rewards.
			for (j = i; j < firstRewards.Length; j++)
			{
				firstRewards[j].gameObject.SetActive(false);
			}
			// The first-reward heading is hidden when the area has no first rewards.
			if (i == 0)
			{
				firstRewardTitle.SetActive(false);
			}
			else
			{
				firstRewardTitle.SetActive(true);
			}

			i = 0;
			foreach (BonusContent content in labyrinthArea.monsterRewards)
			{
				monsterRewards[i].gameObject.SetActive(true);
				monsterRewards[i].UpdateWidget(content);
				i++;
			}
			for (j = i; j < monsterRewards.Length; j++)
			{
				monsterRewards[j].gameObject.SetActive(false);
			}

			labyrinthMonsterView.SetData(labyrinthArea.areaId, labyrinthArea.monster_ids, DateTime.Now);

			LoadStageBackground(backgroundAreaImg);
			return labyrinthArea;
		}

		/// <summary>
		/// Clears the previous content of the LabyrinthMap slot before requesting it again. The
		/// image stays hidden while it has no texture and is shown once the asynchronous load
		/// callback assigns the texture, so a texture from an earlier load stays visible during a
		/// reload.
		/// </summary>
		private void LoadBackground(GameObject backgroundImg)
		{
			SySingleton<SyResourcesSlot>.Instance.LabyrinthMap.Destroy();

			RawImage background = backgroundImg.GetComponent<RawImage>();
			var assetPath = BattleServer.Shared.Util.Util.PathCombine("Scenario/bg", "event_labyrinth");
			string textureName = "labyrinth_BG_CP";

			SySingleton<SyResourcesSlot>.Instance.LabyrinthMap.Request(assetPath, false);

			if (background.texture == null)
			{
				backgroundImg.SetActive(false);
			}

			SyResources.LoadRequest(assetPath, false, handle =>
			{
				background.texture = handle.GetObject<Texture2D>(textureName);
				backgroundImg.SetActive(true);
			});
		}

		/// <summary>
		/// Same pattern as LoadBackground, using the LabyrinthStage slot and the per-area
		/// background image.
		/// </summary>
		private void LoadStageBackground(GameObject backgroundImg)
		{
			SySingleton<SyResourcesSlot>.Instance.LabyrinthStage.Destroy();

			RawImage background = backgroundImg.GetComponent<RawImage>();
			var assetPath = BattleServer.Shared.Util.Util.PathCombine("Scenario/bg", "event_labyrinth_001");
			string textureName = "event_labyrinth_001_CP";

			SySingleton<SyResourcesSlot>.Instance.LabyrinthStage.Request(assetPath, false);

			if (background.texture == null)
			{
				backgroundImg.SetActive(false);
			}

			SyResources.LoadRequest(assetPath, false, handle =>
			{
				background.texture = handle.GetObject<Texture2D>(textureName);
				backgroundImg.SetActive(true);
			});
		}

		/// <summary>
		/// Ignored while a dialog is active or still loading, so two dialogs cannot stack.
		/// </summary>
		public void ShowPresentBoxDialog()
		{
			if (Global.SceneManager.DialogIsActive())
				return;

			if (!Global.SceneManager.dialogLoading)
			{
				Global.SceneManager.ShowDialog(SceneManager.Prefabs.PresentBoxDialog).BeginCoroutine();
			}
		}

		public void ShowMissionDialog()
		{
			if (Global.SceneManager.DialogIsActive())
				return;

			if (!Global.SceneManager.dialogLoading)
			{
				Global.SceneManager.ShowDialog(SceneManager.Prefabs.MissionLetterDialog).BeginCoroutine();
			}
		}

		public void OnClickReward()
		{
			if (Global.SceneManager.DialogIsActive())
				return;

			labyrinthReward.SetActive(true);
		}

		public void OnClickBulletinBoard()
		{
			if (Global.SceneManager.DialogIsActive())
				return;

			// areaId is the area set by the most recent OnPageChanged, i.e. the page in view.
			var request = ControllerRequest.Create(
				              "type", BulletinBoard.Type.area,
				              "target_id", areaId);
			Global.SceneManager.ShowDialog(SceneManager.Prefabs.BulletinBoardDialog, request).BeginCoroutine();
		}

		public void OnClickClose()
		{
			if (Global.SceneManager.DialogIsActive())
				return;

			BackHome(null).BeginCoroutine(this);
		}

		/// <summary>
		/// Inside a room, back leads to the quest lobby instead of home.
		/// </summary>
		public void OnClickBackButton()
		{
			if (Global.SceneManager.DialogIsActive())
				return;

			if (IsMulti)
			{
				OnGoToLobby();
			}
			else
			{
				BackHome(null).BeginCoroutine(this);
			}
		}

		/// <summary>
		/// Floors are added in the order of labyrinth.areas, so page index n corresponds to
		/// areas[n]. SetParent without the false flag keeps world transform, hence the explicit
		/// scale reset.
		/// </summary>
		private void addArea(LabyrinthArea area)
		{
			var go = Instantiate(prefabLabyrinthFloor.gameObject);
			go.transform.SetParent(content.transform);
			go.transform.localScale = Vector3.one;
			var floor = go.GetComponent<LabyrinthFloorController>();
			floor.Initialize(this, area);
		}

		public void OnClickArtifactStatus(GameObject obj)
		{
			// The reward's BonusContentId is used as the artifact master id; a copy is handed to
			// the detail dialog, flagged as another player's artifact.
			int baseId = obj.GetComponent<LabyrinthRewardListItem>().BonusContentId;
			Artifact artifactMaster = ArtifactCacher.Instance().FindFromID(baseId);
			App.Model.Artifact.Artifact artifactBase = App.Model.Artifact.Artifact.CopyArtifact(artifactMaster);
	
			ControllerRequest request = ControllerRequest.Create(
				              "artifact", artifactBase,
				              "isOther", true,
				              "showSynthesizeDetailButton", true);
			Global.SceneManager.ShowDialog(SceneManager.Prefabs.EquipDetail, request).BeginCoroutine();
		}

		// マルチか
		private static Room Room { get { return BattleClient.Logic.Room.Instance; } }
		/// <summary>
		/// Multiplayer mode means the shared Room instance is currently connected.
		/// </summary>
		private bool IsMulti { get { return Room.IsConnected; } }

		/// <summary>
		/// In a room, the stage is switched directly. Solo opens the helper list with this
		/// controller as quest provider, through which OnSelectStage is reached.
		/// </summary>
		public void OnClickBattleStart(GameObject obj)
		{
			if (Global.SceneManager.DialogIsActive())
				return;

			var stageId = obj.GetComponent<LabyrinthStageController>().stageId;
			var stageMaster = StageCacher.Instance().FindFromID(stageId);

			if (IsMulti)
			{
				GotoBattle(stageMaster).BeginCoroutine(this);
			}
			else
			{
				ControllerRequest request = ControllerRequest.Create(
					"stageMaster", stageMaster,
					"questProvider", this);
				Global.SceneManager.ShowDialog(SceneManager.Prefabs.HelperListDialog, request).BeginCoroutine(this);
			}
		}

		/// <summary>
		/// Room-only overload. It logs and stops when the stage or own user is missing; otherwise
		/// it blocks camera touch and switches the room to the stage with map id 0.
		/// </summary>
		private IEnumerator GotoBattle(Stage stage)
		{
			if (stage == null || Global.UserService.OwnUser == null)
			{
				if (stage == null)
				{
					DebugWrap.LogError("GotoBattle : stage is null");
				}
				if (Global.UserService.OwnUser == null)
				{
					DebugWrap.LogError("GotoBattle : OwnUser is null");
				}
				yield break;
			}

			App.View.Common.CameraMask.touchEnabled = false;

			// ステージを変える
			Room.ChangeStage(stage.id, 0);

			yield break;
		}

		/// <summary>
		/// Uses the network server type. Motivation is create unless invited, and an invited join
		/// counts as gps or invite. InviteQuestConnectRoom passes invited true and isGPS false,
		/// giving invite with stage 0.
		/// </summary>
		private IEnumerator Connect(string roomId, int stageId, bool invited, bool isGPS)
		{
			BattleServerConnectionHandler.SelectServerType(BattleServerConnectionHandler.ServerType.Network);

			var motivation = JoinMotivation.create;
			if (invited)
				motivation = isGPS ? JoinMotivation.gps : JoinMotivation.invite;

			var uid = Global.UserService.OwnUser.uid;
			var cid = Global.UserService.OwnUser.cid;
			var coroutine = Room.Connect(uid, cid, roomId, QuestMode.closed, stageId, PlayerCountClosedMatch, 0, null, motivation);
			yield return coroutine.BeginCoroutine(this);

			// 自分がクエスト促しで招待された場合、Kinesisにマッチングした事を送信する
			if (isGPS)
			{
				Room.SendGPSMatching();
			}
		}

		/// <summary>
		/// Registered as the scroll view's begin-drag callback. Dragging while a dialog is open
		/// disables scrolling until ScrollOnValueChange sees the dialog closed.
		/// </summary>
		public void OnValueChange()
		{
			if (Global.SceneManager.DialogIsActive())
			{
				scrollView.enabled = false;
				ScrollOnValueChange().BeginCoroutine(this);
			}
		}
		/// <summary>
		/// Polls every 0.1 s by starting a nested copy of itself, then re-enables scrolling once no
		/// dialog is active.
		/// </summary>
		public IEnumerator ScrollOnValueChange()
		{
			if (Global.SceneManager.DialogIsActive())
			{
				yield return new WaitForSeconds(0.1f);
				yield return ScrollOnValueChange().BeginCoroutine(this);
			}
			scrollView.enabled = true;
			yield return null;
		}

		public void OnPageChanged()
		{
			bool isCachedUserAvatar = IsCachedUserAvatar();

			Labyrinth labyrinth = Global.QuestService.labyrinth;
			int areaIndex = 0;
			// Clamps the page to a valid area index. With 5 areas, page 5 (the end floor) maps to
			// area 4, and page 0 or below maps to area 0.
			if (scrollView.pageIndex > labyrinth.areas.Length - 1)
			{
				areaIndex = labyrinth.areas.Length - 1;
			}
			else if (scrollView.pageIndex > 0)
			{
				areaIndex = scrollView.pageIndex;
			}
			LabyrinthArea area = labyrinth.areas[areaIndex];
			CreateArea(area.areaId);
			areaId = area.areaId;


			// Recomputed on every page change, so a later change made while no avatar was cached
			// resets the flag to false.
			isNeedUserCache = isCachedUserAvatar && !IsCachedUserAvatar();
		}

		/// <summary>
		/// Paired with FinalizeConnectionSetting; message reception is enabled only while these
		/// handlers are attached.
		/// </summary>
		private void InitializeConnectionSetting()
		{
			Room.OnDepart += OnDepart;
			Room.OnUpdateQuestLobbyState += OnUpdateQuestLobbyState;
			Room.OnChangeStage += OnChangeStage;
			Room.OnError += OnError;
			Room.OnDisconnect += OnDisconnect;
			Room.CanRecieveMessage = true;
		}

		private void FinalizeConnectionSetting()
		{
			// Skipped when the room was never initialized, leaving handlers and the reception flag
			// as they are.
			if (Room.IsInitialized)
			{
				Room.OnDepart -= OnDepart;
				Room.OnUpdateQuestLobbyState -= OnUpdateQuestLobbyState;
				Room.OnChangeStage -= OnChangeStage;
				Room.OnError -= OnError;
				Room.OnDisconnect -= OnDisconnect;
				Room.CanRecieveMessage = false;
			}
		}

		/// <summary>
		/// Handlers are removed here and again inside FinalizeConnectionSetting, which also stops
		/// message reception when the room is initialized. Avatars are freed and any confirm dialog
		/// is closed before the base unload runs.
		/// </summary>
		public override YieldInstruction Unload()
		{
			Room.OnDepart -= OnDepart;
			Room.OnUpdateQuestLobbyState -= OnUpdateQuestLobbyState;
			Room.OnChangeStage -= OnChangeStage;
			Room.OnError -= OnError;
			Room.OnDisconnect -= OnDisconnect;
			FinalizeConnectionSetting();

			SySingleton<AvatarCache>.Instance.FreeAllAvatar();
			SySingleton<ConfirmDialogManager>.Instance.CloseDialog(null);


			return base.Unload();
		}

		/// <summary>
		/// Any lobby state update, whatever its arguments, sends this panel to the quest lobby.
		/// </summary>
		private void OnUpdateQuestLobbyState(int userId = 0, int stageId = 0)
		{
			SimpleGoToLobby();
		}
		public void OnSelectStage(Stage stage)
		{
			OnSelectStage(stage, null, 0);
		}

		/// <summary>
		/// Scenario stages are ignored. In a room, the change is validated by the server first;
		/// solo goes through the AP check in GotoBattle.
		/// </summary>
		public void OnSelectStage(Stage stage, int[] helpers, int mapId)
		{
			if (stage.mode == QuestMode.scenario)
			{
				return;
			}

			if (IsMulti)
			{
				ChangeStage(stage.id, mapId).BeginCoroutine();
			}
			else
			{
				GotoBattle(stage, helpers, false).BeginCoroutine();
			}
		}
		/// <summary>
		/// Sends the cids of every room member to the server. On success it closes dialogs,
		/// switches the room stage and announces the choice in chat; otherwise it shows the
		/// server's message.
		/// </summary>
		private IEnumerator ChangeStage(int stageId, int mapId)
		{
			var service = new QuestService();
			var users = Room.Users.Values.ToArray();
			var cids = Array.ConvertAll(users, user => user.status.cid);
			yield return service.ChangeStage(stageId, cids).BeginCoroutine();

			if (service.completed)
			{
				Global.SceneManager.CloseAllDialog();
				Room.ChangeStage(stageId, mapId);
				PublishInstantMessage(string.Format(Localization.Get("SelectedStageMarkyMessage"), GetLobbyTitle(stageId)));
			}
			else
			{
				var message = service.message;
				SySingleton<ConfirmDialogManager>.Instance.ShowDialog(message, "Close", null, true, false).BeginCoroutine();
			}
		}

		public void PublishInstantMessage(string text)
		{
			Room.SendChat(text, false, true);
		}

		private static string GetLobbyTitle(int stageId)
		{
			var master = StageCacher.Instance().FindFromID(stageId);
			// A stage id with no master entry, such as 0, shows the "not selected" label.
			return master == null ?
				Localization.Get("QuestLobbyLabelNotSelectedStage") :
				master.LobbyText;
		}

		/// <summary>
		/// Shortage is stageAp - currentAp; for example, a 30 AP stage with 12 AP gives 18, which
		/// is used both as the point value and for the orb lookup. process is handed to the dialog
		/// unchanged.
		/// </summary>
		private IEnumerator ShowBuyOrbConfirmDialog(int stageAp, int currentAp, Func<IEnumerator> process)
		{
			var orb = Orb.GetOrbByAp(stageAp - currentAp);
			var request = new ControllerRequest();
			request.Set("process", process);
			request.Set("point", stageAp - currentAp);
			request.Set("orb", orb);
			request.Set("name", "AP");
			request.Set("tab", null);
			yield return Global.SceneManager.ShowDialog(SceneManager.Prefabs.BuyOrbConfirmDialog, request)
				.BeginCoroutine();
		}

		/// <summary>
		/// Uses the local server type with the caller's mode and player count; it does not wait for
		/// the connection to finish.
		/// </summary>
		private void Connect(string roomId, QuestMode mode, int count, int stageId, int[] helpers)
		{
			BattleServerConnectionHandler.SelectServerType(BattleServerConnectionHandler.ServerType.Local);
			var uid = Global.UserService.OwnUser.uid;
			var cid = Global.UserService.OwnUser.cid;
			var feature = Global.FeatureService.CurrentFeatureId;
			BattleClient.Logic.Room.Instance.Connect(uid, cid, roomId, mode, stageId, count, 0, helpers, JoinMotivation.create).BeginCoroutine();
		}

		/// <summary>
		/// Current AP is taken at server time. Labyrinth stages ask the server for their AP cost,
		/// and other stages use the master's ap.
		/// </summary>
		private IEnumerator GotoBattle(Stage stage, int[] helpers, bool checkedAp = false)
		{
			var dateTimeNow = HttpClient.ServerTimeNow;
			var ap = Global.UserService.OwnUser.GetCurrentAp(dateTimeNow);
			int useAp = 0;
			if(stage.area.world.IsLabyrinthWorld)
			{
				yield return Global.QuestService.RequestLabyrinthStage(stage.id).BeginCoroutine(this);
				LabyrinthStage labyrinthStage = Global.QuestService.labyrinthStage;
				useAp = labyrinthStage.useAP;
			}
			else
			{
				useAp = stage.ap;
			}
			// When AP is short, the orb dialog receives a closure that reruns this method with
			// checkedAp true, so the second run skips the check and proceeds.
			if (!checkedAp && useAp > ap)
			{
				Func<IEnumerator> process = () => GotoBattle(stage, helpers, true);
				yield return ShowBuyOrbConfirmDialog(useAp, ap, process).BeginCoroutine();
				yield break;
			}
			if (isNeedUserCache)
			{
				yield return StartCoroutine(CacheUserAvatar(false));
			}

			App.View.Common.CameraMask.touchEnabled = false;
			// Every solo battle gets a fresh room id (a GUID in "N" format, 32 hex digits) and
			// connects as single mode with one player.
			var _roomId = Guid.NewGuid().ToString("N");
			Connect(_roomId, QuestMode.single, 1, stage.id, helpers);
		}

		public void OnGoToLobby()
		{
			if (Global.SceneManager.DialogIsActive())
				return;

			SimpleGoToLobby();
		}

		private void SimpleGoToLobby()
		{
			Global.SceneManager.LoadPanel(SceneManager.Panel.QuestLobbyPanel, null).BeginCoroutine();
		}

		/// <summary>
		/// Same lobby load as SimpleGoToLobby, but passes inviteCid in the request.
		/// </summary>
		public void LoadQuestLobbyPanel(int inviteCid = 0)
		{
			var request = ControllerRequest.Create("inviteCid", inviteCid);
			Global.SceneManager.LoadPanel(SceneManager.Panel.QuestLobbyPanel, request).BeginCoroutine();
		}

		/// <summary>
		/// Closes dialogs and shows the departure mask before the battle panel loads with the
		/// depart message.
		/// </summary>
		private void OnDepart(DepartMessage msg)
		{
			Global.SceneManager.CloseAllDialog();
			ShowDepartureMask(true);
			SyAudio.PlaySystemSE("sys_lobby_out_a");
			LoadBattlePanel(msg).BeginCoroutine(this);
		}

		private void ShowDepartureMask(bool isEnable)
		{
			if (isEnable)
			{
				departuresMask.SetActive(true);
			}
			else
			{
				departuresMask.SetActive(false);
			}
		}
		private void ApplyStage(int stageId)
		{
			bool isFirstStageSelected = false;
			int landscapeId = 0;
			Stage stage = null;
			if (stageId != 0)
			{
				stage = StageCacher.Instance().FindFromID(stageId);
				landscapeId = stage.landscape_id;
				isFirstStageSelected = stage.continueCount == 0;
			}

			dispatcher.NotifyAsync().BeginCoroutine(this);
		}

		/// <summary>
		/// Solo returns the own cid. In a room it returns the first leader found among the users,
		/// or 0 when none is marked leader.
		/// </summary>
		public int GetLeaderCid()
		{
			if (IsMulti == false)
			{
				return Global.UserService.OwnUser.cid;
			}

			int ret = 0;
			foreach (var member in Room.Users.Values)
			{
				if (member.is_leader)
				{
					return member.status.cid;
				}
			}

			return ret;
		}
			

		public void InviteQuestConnectRoom(string roomId)
		{
			// Ignored while already connected, so an invite cannot open a second connection.
			if (Room.IsConnected) return;
			Connect(roomId, 0, true, false).BeginCoroutine();
		}

		#region DepartCallbacks

		/// <summary>
		/// Restores touch and detaches room handlers before showing the error. message.errorType
		/// must have an entry in ErrorTypeToLocalizeKey; the OK button runs Retire.
		/// </summary>
		private void OnError(ErrorMessage message)
		{
			CameraMask.touchEnabled = true;
			FinalizeConnectionSetting();

			Global.SceneManager.CloseAllDialog();
			ShowDepartureMask(false);

			var name = Room.ErrorTypeToLocalizeKey[message.errorType];
			var coroutine = SySingleton<ConfirmDialogManager>.Instance.ShowDialog(name, "QuestAlertErrorOkButton", Retire);
			coroutine.BeginCoroutine(this);
		}

		/// <summary>
		/// Starts BackHome without waiting for it and ends at once.
		/// </summary>
		private IEnumerator Retire()
		{
			BackHome().BeginCoroutine(this);
			yield break;
		}

		/// <summary>
		/// Detaches handlers first so no room events arrive while leaving. It announces the return
		/// in chat while the room has users, waits for the fade, retires the match, frees avatars
		/// and unloads assets before navigating.
		/// </summary>
		private IEnumerator BackHome(ControllerRequest request = null)
		{
			FinalizeConnectionSetting();

			if (Room != null && Room.Users != null)
			{
				PublishInstantMessage(string.Format(Localization.Get("ReturnMemberMarkyMessage"), Global.UserService.OwnUser.nickname));
			}

			// The exit sound is skipped when the lobby avatar animation is set to be cut.
			if (!PreviewLabs.PlayerPrefs.GetBool ("IsLobbyAvatarAnimCut")) {
				SyAudio.PlaySystemSE ("sys_lobby_out_c");
			}
			yield return new WaitForSeconds(CameraMask.WaitFadeTime());

			yield return Global.QuestService.RetireMatch().BeginCoroutine();
			yield return SySingleton<AvatarCache>.Instance.FreeAllAvatar()
				.BeginCoroutine();
			yield return Resources.UnloadUnusedAssets();
			GC.Collect();

			// Entering from the world map adds flags to return there without the stage select,
			// creating the request when none was given.
			if (fromWorldMap)
			{
				if (request == null)
				{
					request = ControllerRequest.Create(
						"startWorldmap", true,
						"notShowStageSelect", true);
				}
				else
				{
					request.Set("startWorldmap", true);
					request.Set("notShowStageSelect", true);
				}
			}

			yield return base.BackHome(request).BeginCoroutine();
		}

		/// <summary>
		/// Offers reconnecting, which loads the quest lobby, or retiring, which goes home through
		/// BackHome.
		/// </summary>
		private void OnDisconnect(bool timeout)
		{
			ShowDepartureMask(false);

			Global.SceneManager.CloseAllDialog();
			var coroutine = SySingleton<ConfirmDialogManager>.Instance.ShowDialog(
							"QuestLobbyConfirmReconnectTitle",
							"QuestLobbyConfirmReconnectText",
							"QuestLobbyConfirmReconnectYesButton",
							"QuestLobbyConfirmReconnectNoButton",
							Reconnect,
							Retire);
			coroutine.BeginCoroutine(this);
		}

		private IEnumerator Reconnect()
		{
			// ロビーロード
			Global.SceneManager.LoadPanel(SceneManager.Panel.QuestLobbyPanel, null).BeginCoroutine();

			yield break;
		}

		/// <summary>
		/// Any room stage change sends this panel to the quest lobby; the stage id is not used.
		/// </summary>
		private void OnChangeStage(int stageId)
		{
			Global.SceneManager.LoadPanel(SceneManager.Panel.QuestLobbyPanel, null).BeginCoroutine();
		}
		#endregion
	}
}
