/*
 * Runs the client side of a quest battle scene. OnLoad preloads avatars, monsters, NPCs, skill
 * views, camera clips and the landscape while advancing the loading indicator, then subscribes the
 * shared Room's events to the nested LocalActionState sequence and starts it by sending Arrival.
 * From then on the sequence reacts to server messages (wave start, update and result, skill
 * execution, quest result, errors, disconnects), rebuilding player and monster views through
 * SyncQuestStateView and timing UI steps with WaitAction timers. Update ticks the sequence, skill
 * module handles and every battle character once the room is initialized and the start wait has
 * run out. The continue flow shares the countdown coroutine, isContinueProcess and isQuestEnd with
 * the battle menu, and Unload or the BackHome paths unsubscribe events, clear caches and dispose
 * the room.
 */
namespace App.Controller.Quest
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	using App.Model.Master;
	using App.Util;
	
	using EffectManager = App.Util.EffectManager;
	using App.View.Common.Animation;

	/// <summary>
	/// Panel controller whose Start, OnLoad and Unload override the PanelController lifecycle; most
	/// of the wave-by-wave logic lives in the nested LocalActionState, which calls back into the
	/// protected and private members here through its owner reference.
	/// </summary>
	public class QuestProcessController : PanelController
	{
		private const float CAMERA_FADE_TIME = 0.5f;

		[SerializeField]
		protected View.Common.TextView		questLabel;

		[SerializeField]
		protected GameObject		canContinueIcon;
		[SerializeField]
		protected View.Quest.QuestProcessCharacterViewBase[]	playerViews;
		[HideInInspector]
		public View.Quest.QuestProcessMainPlayerView MainPlayerView
		{
			get { 
				return playerViews[0] as View.Quest.QuestProcessMainPlayerView;
			}
		}
		[HideInInspector]
		public List<View.Quest.QuestProcessMonsterView> monsterViews { get; protected set; }
		[HideInInspector]
		public View.Quest.QuestProcessCommandView CommandMenuView
		{
			get { return commandSlot; }
		}

		[SerializeField]
		protected MayaCamera_Converter camLocators;
		[SerializeField]
		protected MayaCamera_PositionController playerPositionController;

		[SerializeField]
		protected View.Quest.QuestProcessCommandView commandSlot;
		[SerializeField]
		protected App.Controller.ChatWindow.BattleChatWindowController chatCommandSlot;
		[SerializeField]
		protected GameObject[]	avatars;
		[SerializeField]
		protected View.Battle.MultiLinkPassView multiLinkPassView;
		[SerializeField]
		protected View.Battle.BattleSpeedButtonView battleSpeedButton;
		[SerializeField]
		protected Camera	ui3DCamera;
		[SerializeField]
		protected GameObject		originalMonsterUI;
		[SerializeField]
		protected GameObject		effectRoot2D;
		[SerializeField]
		protected GameObject		effectRoot3D;
		[SerializeField]
		protected TextLogController textLogController;
		[SerializeField]
		protected GameObject		textLogButton;
		[SerializeField]
		protected GameObject		enemyStatusParent;
		[SerializeField]
		protected View.Battle.WaveCount		battleStart;
		[SerializeField]
		protected View.Battle.WaveCount		waveCount;
		[SerializeField]
		protected GameObject		stageClear;
		[SerializeField]
		protected GameObject		bossAppear;
		[SerializeField]
		protected View.Battle.DamageSpawner		damageSpawner;
		[SerializeField]
		protected View.Battle.Prefab2dSpawner		waveResultSpawner;
		[SerializeField]
		protected View.Quest.TreasureChestListView	treasureChestListView;
		[SerializeField]
		protected BattleMenuController battleMenuDialog;
		[SerializeField]
		protected BattleContinueView battleContinueView;
		[SerializeField]
		protected ControllerBase	questResultController;
		/// <summary>
		/// Supplies the S, M and L spacing distances that AlignMonster uses between neighbouring
		/// monsters.
		/// </summary>
		[SerializeField]
		protected MonsterPersonalSpace monsterPersonalSpace;
		[SerializeField]
		public View.Battle.LandscapeView landscapeView;
		[SerializeField]
		public View.Battle.RaidBossStatusView raidBossStatus;
		/// <summary>
		/// Cached copy of playerViews[0] as the main player view; FindUIFromCharacter checks it
		/// before searching the arrays.
		/// </summary>
		protected View.Quest.QuestProcessMainPlayerView mainCharacter;
		/// <summary>
		/// Per-scene state machine that receives the Room events wired in
		/// InitializeConnectionSetting and is ticked from Update.
		/// </summary>
		protected LocalActionState sequence = new LocalActionState();

		/// <summary>
		/// True only while a camera effect started by StartPlayerCameraAnim is playing; the
		/// effect's completion callback sets it back to false.
		/// </summary>
		public bool isCameraEffect { get; protected set; }
		/// <summary>
		/// Backing field for CanUseSkill; writing through the property also refreshes the command
		/// slot buttons.
		/// </summary>
		private bool canUseSkill = true;

		/// <summary>
		/// Static, so the value survives across scene instances; the setter maps true to Set and
		/// false to None, while the getter reports disabled for any status other than None,
		/// including Disabled.
		/// </summary>
		public static bool IsUiDisabled
		{
			get { return uiDisableStatus != UiDisableStatus.None; }
			set { uiDisableStatus = value ? UiDisableStatus.Set : UiDisableStatus.None; }
		}
		/// <summary>
		/// Static copy of the auto-attack toggle; InitializeViewSetting reloads it from saved
		/// preferences (forced off during the battle tutorial) and SetAutoAttackEnabled updates it.
		/// </summary>
		private static bool autoAttackEnabled = false;
		private static UiDisableStatus	uiDisableStatus = UiDisableStatus.None;

		private App.Model.Master.Stage stage;
		/// <summary>
		/// Set after a successful orb continue in ExecuteContinue and cleared when the continue
		/// skill executes; while set, UpdateBattleMenuEnabled keeps the revive button off.
		/// </summary>
		private bool isContinueProcess;
		/// <summary>
		/// Set when the quest result sequence begins so the revive button stays hidden afterwards;
		/// reset in OnLoad.
		/// </summary>
		private bool isQuestEnd;

		/// <summary>
		/// Read when deciding whether raid members return to the guild event panel, and passed to
		/// the result screen as "is_draw".
		/// </summary>
		public bool isRaidBossEscape = false;
		/// <summary>
		/// Reset in OnLoad and set when a boss wave starts; chooses between the boss-defeat and
		/// normal victory auto chat.
		/// </summary>
		public bool isBossStage = false;

		/// <summary>
		/// Leader cid captured at load time; IsBackToGuildEventPanel compares it with the current
		/// leader, and IsLeaderOwnGuildMember checks it against the guild's member list.
		/// </summary>
		public int leaderCidWhenOnLoad;

		/// <summary>
		/// Departure data taken from the load request under "quest"; supplies the stage id,
		/// per-wave monster lists (with drop ep) and NPCs.
		/// </summary>
		private BattleServer.Shared.Message.DepartMessage	departMessage;

		/// <summary>
		/// Seconds Update still waits before ticking battle characters; LocalActionState.Start sets
		/// it to 5 and Update subtracts the frame delta until it is no longer positive.
		/// </summary>
		private float battleStartWait;

		/// <summary>
		/// Marks the step the scene last reached, for diagnostics; the numbered WaveStart and
		/// InitView values follow the steps inside OnWaveStart and InitializeViewSetting.
		/// </summary>
		public DebugProcess debugProcess = DebugProcess.None;
		public enum DebugProcess
		{
			None = 0,
			QuestStart = 1,
			OnLoad = 2,
			Battle = 3,
			WaveStart0 = 4,
			WaveStart1 = 5,
			WaveStart2 = 6,
			WaveStart3 = 7,
			WaveStart4 = 8,
			WaveStart5 = 9,
			WaveStart6 = 10,
			WaveStart7 = 11,
			WaveStart8 = 12,
			InitView0 = 13,
			InitView1 = 14,
			InitView2 = 15,
			InitView3 = 16,
			InitView4 = 17,
			InitView5 = 18,
			WaveResult = 19,
			WaveMove = 20,
			QuestResult = 21,
			UnLoad = 22,
		}
		/// <summary>
		/// Tri-state behind IsUiDisabled; only None counts as enabled.
		/// </summary>
		private enum UiDisableStatus
		{
			None,
			Set,
			Disabled,
		}
		/// <summary>コンティニューで消費したオーブの数</summary>
		public int useOrbCount = 0;

		/// <summary>
		/// Every access goes to the Room singleton, so this controller and LocalActionState read
		/// the same room state.
		/// </summary>
		public BattleClient.Logic.Room ClientRoom
		{
			get { return BattleClient.Logic.Room.Instance; }
		}

		/// <summary>
		/// Reads the "base" entry of the current wave's camera dictionary; a WaveIndex past the
		/// wave array or a missing "base" key makes the lookup throw.
		/// </summary>
		public virtual string BaseCamera
		{
			get
			{
				return ClientRoom.StageEnvironmentStatus.Waves[ClientRoom.WaveIndex].camera["base"];
			}
		}

		/// <summary>
		/// Server orb balance minus orbs spent on continues in this battle; for example 30 owned
		/// and 5 spent gives 25.
		/// </summary>
		public int Orb
		{
			get { return Global.UserService.OwnUser.orb - this.useOrbCount; }
		}

		/// <summary>
		/// The dual weapon view is cached first under skill id 0, which PlayCritical later looks up
		/// for dual-wielding players; each non-null skill is then cached under its own id, and
		/// skills with no view object are logged and skipped.
		/// </summary>
		protected static void LoadAndCacheSkillModuleViews(App.Model.Master.Skill[] skills)
		{
			var obj = App.View.Common.SkillObjectList.LoadDualWeaponSkill();
			if (obj != null)
			{
				// 二刀流のため、skill_id0でキャッシュする
				BattleClient.Logic.SkillModuleUtil.CacheSkillResources(0, obj.View);
			}

			foreach (var skill in skills)
			{
				if (skill == null) { continue; }
				obj = App.View.Common.SkillObjectList.Load(skill);
				if (obj == null)
				{
					BattleServer.Shared.UnityWrap.DebugWrap.LogError("skill.id=" + skill.id + " skill.view_id" + skill.view_id + " is not found.");
					continue;
				}
				BattleClient.Logic.SkillModuleUtil.CacheSkillResources(skill.id, obj.View);
			}
		}

		/// <summary>
		/// Keeps lobby users who are not the local user and are not already a friend, a pending
		/// request or blacklisted, matched by cid; it reads
		/// Global.FriendService.responseFriendAllList, which OnLoad fetches when it is missing.
		/// </summary>
		protected static App.Model.Users.UserStatus[] SelectRequestUserList(BattleServer.Shared.Message.QuestLobbyUserStatus[] listUserStatus)
		{
			List<App.Model.Users.UserStatus> resultList = new List<App.Model.Users.UserStatus>();
			foreach (var user in listUserStatus)
			{
				// 自分
				if (user.status.uid == Global.UserService.OwnUser.uid) { continue; }
				// フレンド
				var friend = System.Array.Find(Global.FriendService.responseFriendAllList.friends, (a) => a.cid == user.status.cid);
				if (friend != null) { continue; }
				// リクエスト中
				var requesting = System.Array.Find(Global.FriendService.responseFriendAllList.requesting, (a) => a.cid == user.status.cid);
				if (requesting != null) { continue; }
				// ブラックリスト
				var blacklist = System.Array.Find(Global.FriendService.responseFriendAllList.blacklist, (a) => a.cid == user.status.cid);
				if (blacklist != null) { continue; }
				// それ以外
				resultList.Add(user.status);
			}

			return resultList.ToArray();
		}

		/// <summary>
		/// Resolves each skill id to its cached module view and loads the camera clips of each
		/// found view one after another; ids without a cached view are skipped.
		/// </summary>
		protected IEnumerator LoadAllSkillCameraLocaters(int[] skillIds)
		{
			var views = System.Array.ConvertAll(skillIds, (a) => BattleClient.Logic.SkillModuleUtil.FindSkillModuleView(a));
			foreach (var view in views)
			{
				if (view == null) { continue; }
				yield return CoroutineWrapper.BeginCoroutine(AddSkillCameraLocater(view), this);
			}
		}
		/// <summary>
		/// Binds the sequence to this controller before anything can call into it, then restores
		/// mainCharacter and monsterViews if they are null before running the base Start.
		/// </summary>
		public override IEnumerator Start()
		{
			this.sequence.SetOwner(this);

			// mainCharacter と monsterViews が上書きされているので再設定
			if (this.mainCharacter == null)
			{
				this.mainCharacter = this.playerViews[0] as View.Quest.QuestProcessMainPlayerView;
			}
			if (this.monsterViews == null)
			{
				this.monsterViews = new List<View.Quest.QuestProcessMonsterView>();
			}
			yield return CoroutineWrapper.BeginCoroutine(base.Start(), this);
		}

		/// <summary>
		/// Tears the scene down in a fixed order: auto-attack callbacks are detached and pending
		/// sequence actions cleared before room events are unsubscribed, so no late callback
		/// reaches a half-destroyed scene; monster views are destroyed and menus closed, then
		/// online status, sleep timeout and the black mask are set for the next scene.
		/// </summary>
		public override YieldInstruction Unload()
		{
			debugProcess = DebugProcess.UnLoad;
			// Allows InitializeViewSetting to run again the next time this controller loads a
			// quest.
			this.initViewFlag = false;

			// Restores normal game speed before leaving the scene.
			Time.timeScale = 1.0f;

			this.commandSlot.AutoAttackIcon.OnChangeEnabled = null;
			this.commandSlot.AutoAttackIcon.OnUseSkill = null;

			this.sequence.ClearAction();

			FinalizeConnectionSetting();
			RemoveAllMonsterView();

			this.battleMenuDialog.enabledMenuButton = true;
			this.battleMenuDialog.Hide();
			this.chatCommandSlot.Close();
			this.battleContinueView.Hide();

			QuestProcessWrap.Release();

			// オフライン通知用
			SySingleton<PhotonClient.ChatManager>.Instance.SetOnlineStatus(PhotonClient.OnlineStatus.Offline, string.Empty);

			// 画面の自動ロックを起動前状態に戻す
			Screen.sleepTimeout = SleepTimeout.SystemSetting;

			// 画面にマスクをかける(黒く真っ暗にする)
			View.Common.CameraMask.FadeIn(0);

			return base.Unload();
		}
		/// <summary>
		/// Adds jitter of up to ±0.05 to the indicator: NextDouble returns [0,1), so (0.5 - val) *
		/// 0.1 ranges over (-0.05, 0.05]; with progress 0.3 and val 0.2 the indicator shows 0.33.
		/// The final call passes false so it ends exactly at 1.
		/// </summary>
		void SetRandomProgress(float progress, bool randomValue = true)
		{
			double random = 0.0f;;

			if (randomValue)
			{
				System.Random	rand = new System.Random();
				var val = rand.NextDouble();
				random = (0.5f - val) * 0.1f;
			}
			IndicatorAnimation.progress = progress + (float)random;
		}

		/// <summary>
		/// Labels and timestamps for the load timing report, kept as parallel lists filled by
		/// SlackTimeLogRec.
		/// </summary>
		List<string> slackTimeLogStr;
		List<long> slackTimeLogTick;
		/// <summary>
		/// Must run before any SlackTimeLogRec call, since the lists start out null.
		/// </summary>
		void SlackTimeLogInit()
		{
			slackTimeLogStr = new List<string>();
			slackTimeLogTick = new List<long>();
		}
		void SlackTimeLogRec(string str)
		{
			slackTimeLogStr.Add(str);
			slackTimeLogTick.Add(System.DateTime.Now.Ticks);
		}
		/// <summary>
		/// Builds one line per step from the tick difference to the previous sample, then a total
		/// from the first to the last sample, and posts it through SRDebugger's SlackUtil.
		/// </summary>
		void SlackTimeLogPut()
		{
			int ms = slackTimeLogTick.Count;
			// A single sample gives no interval, so nothing is posted.
			if (ms <= 1)
			{
				// なんか正しく計測できない
				return;
			}
			string str = "★" + SRDebugger.UserInfomation.BuildUserInfo() + "\n";
			// DateTime ticks are 100 ns, so dividing by 10,000,000 gives seconds; for example a
			// difference of 25,000,000 ticks prints 2.5000.
			long dt_all = slackTimeLogTick[ms - 1] - slackTimeLogTick[0];
			for (int i = 1; i < ms; i ++)
			{
				str += string.Format("{0}:{1:0.0000}秒\n", slackTimeLogStr[i], (slackTimeLogTick[i] - slackTimeLogTick[i - 1]) / (10f * 1000f * 1000f));
			}
			str += string.Format("Total:{0:0.0000}秒", dt_all / (10f * 1000f * 1000f));

			var slack = SRDebugger.SlackUtil.Get("SLACK_BOT_TOKEN", null);
			slack.PostMessage(str, "#load-battlescene");
		}
		/// <summary>
		/// Loads everything the battle needs while pushing the indicator from 0.1 to 1.0 and
		/// recording timing samples, then wires room events and starts the sequence. Later steps
		/// depend on earlier ones: avatars must exist before voice and pose lookups, the depart
		/// message before titles and monster caching, and handlers must be subscribed before
		/// sequence.Start sends Arrival.
		/// </summary>
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			SlackTimeLogInit();
			SlackTimeLogRec("バトルロード内訳");
			// Recorded now so later return-path decisions can tell whether leadership changed
			// during the battle.
			this.leaderCidWhenOnLoad = this.ClientRoom.LeaderCid;

			// In closed mode the system sleep setting is left alone.
			if (this.ClientRoom.Mode != BattleServer.Shared.Model.QuestMode.closed)
			{
				// 画面の自動ロックを解除する (無期限 SleepTimeout.NeverSleep = -1)
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
			}

			isBossStage = false;		// ボスステージフラグ(初期化)
			
			// Drops monster, landscape, voice, skill and effect caches from a previous battle;
			// avatars are kept because false is passed.
			yield return CoroutineWrapper.BeginCoroutine(this.ClearAssets(false), this);
			this.questLabel.text = "Quest Process : OnLoad IsLoading:" + Sy.Util.SyResources.IsLoading;
			// Incoming room messages stay off until InitializeConnectionSetting turns them back on
			// at the end of loading.
			ClientRoom.CanRecieveMessage = false;
			SetRandomProgress(0.1f);
			SlackTimeLogRec("設定・ClearAssets");

			debugProcess = DebugProcess.OnLoad;
			System.GC.Collect();
			SetRandomProgress(0.2f);
			SlackTimeLogRec("GC.Collect");

			// マルチもしくはチュートリアル時はターボを許可しない
			bool isActiveBattleSpeedButton = (!App.Util.TutorialManager.Instance.BattleTutorialEnabled && (this.ClientRoom.Mode == BattleServer.Shared.Model.QuestMode.closed) && this.ClientRoom.RaidInfo == null);
			this.battleSpeedButton.gameObject.SetActive(isActiveBattleSpeedButton);
			this.battleSpeedButton.buttonEnabled = isActiveBattleSpeedButton;
			this.battleSpeedButton.IsEnable = false;
			// Only the leader restores the saved turbo speed, and the button shows as on when that
			// speed is not 1 (for example a saved 1.5); everyone else runs at speed 1.
			if (this.ClientRoom.IsLeader && isActiveBattleSpeedButton && PlayerPrefs.HasKey("TurboSpeed"))
			{
				float speed = PlayerPrefs.GetFloat("TurboSpeed");
				this.ClientRoom.SetTurboSpeed(speed);
				this.battleSpeedButton.IsEnable = speed != 1f;
			}
			else
			{
				this.ClientRoom.SetTurboSpeed(1f);
				this.battleSpeedButton.IsEnable = false;
			}

			// The text log is only used outside closed mode, where it is rebuilt from the talk log
			// kept on the room.
			if (this.ClientRoom.Mode == BattleServer.Shared.Model.QuestMode.closed)
			{
				//宝箱ボタン(テキストログ)は非表示
				this.textLogButton.SetActive(false);
			}
			else
			{
				// テキストログはここで
				this.textLogController.Initialize(this.ClientRoom.TalkLog);
			}

			// For GM accounts, registers the smoke test chat commands, then replays each restore
			// string locally and also sends it to room chat.
			if (this.ClientRoom.PlayerUserStatus.status.is_gm)
			{
				App.Global.chatCommandManager.SetCallback("smoketest", (arg, _) =>
				{
					Sy.SyPlayerPrefs.SetBool("IsSmokeTest", arg.GetBool());
				});
				App.Global.chatCommandManager.SetCallback("smokelast", (arg, _) =>
				{
					Sy.SyPlayerPrefs.SetBool("IsSmokeTestLast", arg.GetBool());
				});
				// スモークテストのパラメータをいれる
				var commandLines = Global.chatCommandManager.CreateRestoreStrings();
				foreach (var command in commandLines)
				{
					Global.chatCommandManager.ParseAndExecute(
						BattleServer.Shared.Logic.ChatCommandManager.AdminLevel.Admin, command);
					ClientRoom.SendChat(command, false, false);
				}
			}
			SlackTimeLogRec("ClientRoom");

			// バトルで使用したオーブの数(初期化)
			this.useOrbCount = 0;

			//コンティニュー関連
			this.isContinueProcess = false;
			this.isQuestEnd = false;

			// 不要なアバター削除
			SySingleton<App.View.Actor.AvatarCache>.Instance.Iterator((int uid, GameObject go)=>
			{
				// Room users are keyed by the uid as a string, so the cached int uid is converted
				// before the lookup.
				if (!ClientRoom.Users.ContainsKey(uid.ToString()))
				{
					SySingleton<App.View.Actor.AvatarCache>.Instance.FreeAvatarObject(uid);
				}
			});
			SlackTimeLogRec("AvatarCache");

			// Refreshes the local user first, because the slot loop below compares against its
			// uid.
			yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true), this);
			// Slot 0 is reserved for the local user, so others count from 1; with users A (local),
			// B and C, A gets slot 0, B slot 1, C slot 2 and avatarPosition ends at 3 for the
			// NPCs.
			int avatarPosition = 1;
			// ユーザーアバター
			foreach (var user in this.ClientRoom.Users.Values)
			{
				int index = user.status.uid == Global.UserService.OwnUser.uid ? 0 : avatarPosition++;
				SySingleton<App.View.Actor.AvatarCache>.Instance.CreateAndPut(user.status, avatars[index].transform, user.timestamp, true, null);
				// Waits for the avatar resources to finish loading so the actor component can be
				// found under the slot.
				yield return CoroutineWrapper.BeginCoroutine(Sy.Util.SyResources.WaitForLoadEnd(), this);
				var actor = avatars[index].GetComponentInChildren<App.View.Actor.ActorCommon>();
				// An anima actor's voice_id takes precedence over the avatar's own voice setting.
				string voiceId = actor != null && actor.IsAnima ? actor.Anima.voice_id : user.status.avatar.voice;
				if (!string.IsNullOrEmpty(voiceId))
				{
					SySingleton<SyResourcesSlot>.Instance.Voice.Request(BattleServer.Shared.Util.Util.PathCombine("audio/voice", voiceId));
				}
			}
			SlackTimeLogRec("PlayerVoice");

			// Each built avatar has a 50% chance to replace its "pose" motion with an extra clip
			// loaded from avatar/extramotion.
			foreach (var go in this.avatars)
			{
				var avatar = go.GetComponentInChildren<App.View.Common.Avatar>();
				if (avatar != null)
				{
					yield return CoroutineWrapper.BeginCoroutine(avatar.WaitForBuildEnd(), this);

					if (UnityEngine.Random.value < 0.5f)
					{
						// The clip name is the pose motion name with the "oam@" prefix removed and
						// "02" appended; when no such clip is in the bundle the pose is left
						// unchanged.
						string animName = avatar.Actor.GetOriginalMotionName("pose").Replace("oam@", string.Empty) + "02";
						string fileName = animName;
						var path = BattleServer.Shared.Util.Util.PathCombine("avatar/extramotion", fileName);
						yield return CoroutineWrapper.BeginCoroutine(Sy.Util.SyResources.Load(
							path,
							false,
							handle =>
							{
								var clip = handle.GetObject<AnimationClip>(animName, true);
								if (clip != null)
								{
									avatar.Actor.OverrideMotion("pose", clip);
								}
							}), this);
					}
				}
			}
			SetRandomProgress(0.3f);
			SlackTimeLogRec("Avatar");


			// After this call mainCharacter and monsterViews are re-checked below.
			QuestProcessWrap.Initialize(this);

			// mainCharacter と monsterViews が上書きされているので再設定
			if (this.mainCharacter == null)
			{
				this.mainCharacter = this.playerViews[0] as View.Quest.QuestProcessMainPlayerView;
			}
			if (this.monsterViews == null)
			{
				this.monsterViews = new List<View.Quest.QuestProcessMonsterView>();
			}
			SlackTimeLogRec("mainCharacter.monsterView");

			// The landscape master entry is found by the stage environment's normal landscape id
			// and applied through UpdateLandscape.
			int landscapeId = this.ClientRoom.StageEnvironmentStatus.NormalLandscapeId;
			var landscape = System.Array.Find(Global.MasterService.landscapes, (land) => land.id == landscapeId);
			yield return CoroutineWrapper.BeginCoroutine(UpdateLandscape(landscape), this);
			SetRandomProgress(0.4f);
			SlackTimeLogRec("Landscape");

			// Loads the camera clips and player positions for every wave up front.
			yield return CoroutineWrapper.BeginCoroutine(LoadAllWaveCameraClips(this.ClientRoom.StageEnvironmentStatus.Waves), this);
			SetRandomProgress(0.5f);
			SlackTimeLogRec("WaveCamera");

			// The HUD is shown before the base OnLoad runs.
			ShowHUD(true);
			yield return CoroutineWrapper.BeginCoroutine(base.OnLoad(request), this);
			SetRandomProgress(0.6f);
			SlackTimeLogRec("baseOnLoad");

			// Must be read before SetQuestTitle and SetWaveText, which use this.stage.
			this.departMessage = request.Get<BattleServer.Shared.Message.DepartMessage>("quest");
			this.stage = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.StageCacher, App.Model.Master.Stage>.Instance().FindFromID(this.departMessage.StageId);
			SetQuestTitle();
			SetWaveText(0);
			SlackTimeLogRec("quest.stage.title.text");

			// Only wave 0 monsters are cached here; OnWaveStart caches each following wave one
			// wave ahead.
			var monsters = this.departMessage.GetWaveMonsters(0);
			foreach (var monster in monsters)
			{
				CacheMonster(monster);
				CacheAdditionalMonster(monster.monster_level_id);
			}
			SlackTimeLogRec("Monster");

			// NPC
			foreach (var npc in departMessage.Npcs)
			{
				var o = npc;
				// NPCs take the avatar slots after the users, continuing from avatarPosition.
				int index = avatarPosition++;

				CacheNPC(o, index);
			}
			SlackTimeLogRec("NPC");


			foreach (var user in this.ClientRoom.Users.Values)
			{
				// プレイヤースキル
				var skills = System.Array.ConvertAll(user.status.CurrentJob.skills, a => a.Master);
				// Job skills without a master entry are dropped; the main weapon's auto-attack
				// skill and all non-null special skills are then added before everything is
				// cached.
				skills = System.Array.FindAll(skills, a => a != null);
				List<Model.Master.Skill> skilllist = new List<Model.Master.Skill>(skills);
				string artifactSlotName = App.Model.Master.Artifact.Position.mainweapon.ToString();
				if (user.status.artifacts.ContainsKey(artifactSlotName))
				{
					var autoAttackSkillId = user.status.artifacts[artifactSlotName].Master.autoattack_skill_id;
					var autoAttackSkill = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.SkillCacher, App.Model.Master.Skill>.Instance().FindMasterFromID(autoAttackSkillId);
					skilllist.Add(autoAttackSkill);
				}

				foreach (var skill in user.status.CurrentJob.SpecialSkills)
				{
					if (skill != null)
					{
						skilllist.Add(skill.Master);
					}
				}
                skills = skilllist.ToArray();
				LoadAndCacheSkillModuleViews(skills);

				// Skill camera clips are loaded only for the local user.
				if (Global.UserService.OwnUser.uid == user.status.uid)
				{
					// 自分
					var skillIds = System.Array.ConvertAll(skills, (a) => a.id);
					yield return CoroutineWrapper.BeginCoroutine(LoadAllSkillCameraLocaters(skillIds), this);
				}
			}
			SetRandomProgress(0.7f);
			SlackTimeLogRec("SkillDataCache");

			{
				// コンティニュー関連
				{
					// The continue skill and the revive skill from the client config are cached
					// too, since either can run during the battle without being in anyone's job.
					App.Model.Master.Skill skill = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.SkillCacher, App.Model.Master.Skill>.Instance().FindMasterFromID(BattleServer.Shared.Logic.SingleMasterCacher<BattleServer.Shared.Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.continueConfig.skillID);
					var obj = App.View.Common.SkillObjectList.Load(skill);
					BattleClient.Logic.SkillModuleUtil.CacheSkillResources(skill.id, obj.View);

					//蘇生スキル
					skill = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.SkillCacher, App.Model.Master.Skill>.Instance().FindMasterFromID(BattleServer.Shared.Logic.SingleMasterCacher<BattleServer.Shared.Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.reviveSkillId);
					obj = App.View.Common.SkillObjectList.Load(skill);
					BattleClient.Logic.SkillModuleUtil.CacheSkillResources(skill.id, obj.View);
				}
				SlackTimeLogRec("ContinueDataCache");

				// ドロップアイテム取得関連
				DropObjectManager.Instance.LoadDropObjects();
				SlackTimeLogRec("Drop");

				// タッチしたスキルの情報を取得する
				App.Util.CoroutineWrapper.BeginCoroutine(App.View.Skill.SkillSlotCheck.LoadAllFiles(), this);
			}

			// Waits for every load requested above, including monster motions and voices.
			yield return CoroutineWrapper.BeginCoroutine(Sy.Util.SyResources.WaitForLoadEnd(), this);
			SetRandomProgress(0.8f);
			SlackTimeLogRec("WaitLoad");

			// Resets each party member's wait time before the battle starts.
			var party = ClientRoom.PartyBattleCharacters;
			foreach (var a in party)
			{
				a.Model.InitWaitTime();
			}
			SlackTimeLogRec("InitWaitTime");
			// コンティニュー関連：ここまで

			UpdatePlayerPositionFromCamera(departMessage.users.Count + departMessage.Npcs.Count);
			SlackTimeLogRec("InitPlayerPos");

			// The friend list is only fetched when it has not been loaded yet;
			// SelectRequestUserList reads it at the end of the quest.
			if (Global.FriendService.responseFriendAllList == null)
			{
				yield return CoroutineWrapper.BeginCoroutine(Global.UpdateFriendList(true), this);
			}
			SetRandomProgress(0.9f);
			SlackTimeLogRec("Friend");

			// プラズマ
			PlasmaView.Initialize();
			// The pass button runs the local pass, and selecting it acts like tapping the local
			// player's own character.
			multiLinkPassView.OnPass = OnPassPlasmaView;
			multiLinkPassView.OnSelect = (() => { OnTouchCharacter(ClientRoom.PlayerBattleCharacter); });
			SlackTimeLogRec("ポイチャ");

			// スキルトークン
			SkillTokenView.Initialize();
			SlackTimeLogRec("スキルトークン");

			// 宝箱
			this.treasureChestListView.ClearTreasureChest();
			SlackTimeLogRec("宝箱");

			// Lifts the screen mask now that loading is done.
			View.Common.CameraMask.Fade(1, 0, null);

			// ティッカー
			App.Util.CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.TickerManager>.Instance.ShowTicker(this.GetType()), this);
			SetRandomProgress(1f, false);
			SlackTimeLogRec("ティッカー");

			// Posts the timing report.
			SlackTimeLogPut();

			// ローディング完成・バトルシーン開始
			InitializeConnectionSetting();
			// Starts the sequence only after InitializeConnectionSetting has subscribed the
			// handlers and re-enabled messages, so the reply to Arrival is not missed.
			this.sequence.Start();

			// チュートリアルが実行中の場合はマスクをかけておく
			if (App.Util.TutorialManager.Instance.IsTutorialRunning)
			{
				// Tutorials keep the touch mask forced on.
				View.Common.CameraMask.touchForceEnabled();
			}

			// If the room is not connected at this point, a reconnect is started without waiting.
			if (!this.ClientRoom.IsConnected)
			{
				CoroutineWrapper.BeginCoroutine(this.Reconnect(), this);
			}
			// オンライン状態変更
			SySingleton<PhotonClient.ChatManager>.Instance.SetOnlineStatus(PhotonClient.OnlineStatus.Battle, string.Empty);

			SetDiableUI();
		}
		void SetDiableUI()
		{
			if (uiDisableStatus != UiDisableStatus.Set) return;
		}

		/// <summary>
		/// Overload taking a wave entry; it caches by the entry's monster level id.
		/// </summary>
		private void CacheMonster(BattleServer.Shared.Model.WaveMonster waveMonster)
		{
			CacheMonster(waveMonster.monster_level_id);
		}

		/// <summary>
		/// Resolves the monster master by level id and requests its model, motion, appear effect,
		/// skills, attachments and voice; an unknown id is logged and nothing is cached.
		/// </summary>
		void CacheMonster(int monsterLevelId)
		{
			Model.Master.Monster monster = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.MonsterCacher, App.Model.Master.MonsterBase>.Instance().FindFromLevelId(monsterLevelId);
			if (monster == null) {
				BattleServer.Shared.UnityWrap.DebugWrap.LogError("Monster Not Found. => monsterLevelId = " + monsterLevelId);
				return;
			}
			// Once the model resources are loaded, a throwaway instance is created, the motion and
			// appear-effect loads are requested, and the instance is destroyed again.
			SySingleton<App.View.Actor.AvatarCache>.Instance.CacheMonsterResources(monster, (handle)=>
			{
				var go = UnityEngine.Object.Instantiate(handle.GetObject<GameObject>(monster.GetResourceFileName(), true)) as GameObject;
				for (int i = 0; i < this.ClientRoom.StageEnvironmentStatus.Waves.Length; i++)
				{
					string fileName = BattleServer.Shared.Util.Util.PathCombine("Monster/Motion", monster.species);
					Sy.Util.SyResources.LoadRequest(fileName);
				}
				if (monster.appear != null && !string.IsNullOrEmpty(monster.appear.effect))
				{
					string path = BattleServer.Shared.Util.Util.PathCombine("Effect", monster.appear.effect);
					Sy.Util.SyResources.LoadRequestAssetBundle(path);
				}
				UnityEngine.Object.Destroy(go);
			});
			if (monster.skill_ids != null)
			{
				var skills = System.Array.ConvertAll(monster.skill_ids, (int a) => BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.SkillCacher, App.Model.Master.Skill>.Instance().FindMasterFromID(a));
				LoadAndCacheSkillModuleViews(skills);
			}
			// Attachment paths under "effect/" (checked case-insensitively) are loaded as given,
			// others by their directory; for example "Monster/Parts/x" requests "Monster/Parts".
			if (monster.attachments != null)
			{
				foreach (var attach in monster.attachments)
				{
					// effectフォルダのパスはそのまま、それ以外はディレクトリを指定する
					string fileName = null;
					if (attach.path.ToLower().StartsWith("effect/"))
					{
						fileName = attach.path;
					}
					else
					{
						fileName = System.IO.Path.GetDirectoryName(attach.path);
					}
					
					Sy.Util.SyResources.LoadRequest(fileName);
				}
			}
			// The monster voice is queued only when a voice id is set.
			if (!string.IsNullOrEmpty(monster.voice_id))
			{
				SySingleton<SyResourcesSlot>.Instance.Voice.Request(BattleServer.Shared.Util.Util.PathCombine("audio/voice", monster.voice_id));
			}
		}
		/// <summary>
		/// Looks up the NPC by id and level and, once its resources are loaded, creates the actor,
		/// starts it idle and places it at the given avatar slot; voice, attachment directories and
		/// skill views are requested as for monsters.
		/// </summary>
		protected void CacheNPC(BattleServer.Shared.Message.QuestNpcStatus npc, int avatarPosition)
		{
			Model.Master.Npc monster = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.NpcCacher, App.Model.Master.NpcBase>.Instance().FindFromIDAndLevel(npc.npcId, npc.level);
			SySingleton<App.View.Actor.AvatarCache>.Instance.CacheMonsterResources(monster, (handle)=>
			{
				var obj = SySingleton<App.View.Actor.AvatarCache>.Instance.Create(monster, npc.userId, npc.timestamp);
				App.View.Actor.ActorMonster actor = obj.GetComponent<App.View.Actor.ActorMonster>();
				actor.SetInitialActionType(App.View.Actor.ActorCommon.ActionType.Idle);
				SySingleton<App.View.Actor.AvatarCache>.Instance.PutAvatarToScene(npc.userId, this.avatars[avatarPosition].transform);
				string fileName = BattleServer.Shared.Util.Util.PathCombine("Monster/Motion", monster.species);
				Sy.Util.SyResources.LoadRequest(fileName);
			});
			if (!string.IsNullOrEmpty(monster.voice_id))
			{
				SySingleton<SyResourcesSlot>.Instance.Voice.Request(BattleServer.Shared.Util.Util.PathCombine("audio/voice", monster.voice_id));
			}
			foreach (var attach in monster.attachments)
			{
				Sy.Util.SyResources.LoadRequest(System.IO.Path.GetDirectoryName(attach.path));
			}
			var skills = System.Array.ConvertAll(monster.skill_ids, (int a) => BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.SkillCacher, App.Model.Master.Skill>.Instance().FindMasterFromID(a));
			LoadAndCacheSkillModuleViews(skills);
		}

		/// <summary>
		/// Caches monsters that this monster's skills can bring in: each skill module's
		/// MonsterLevelIds are collected and cached. It goes one level deep, since CacheMonster
		/// does not call back into this method.
		/// </summary>
		private void CacheAdditionalMonster(int monsterLevelId)
		{
			List<int> monsterIds = new List<int>();

			Model.Master.Monster monster = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.MonsterCacher, App.Model.Master.MonsterBase>.Instance().FindFromLevelId(monsterLevelId);
			// Unknown monsters and monsters without skills have nothing extra to cache.
			if (monster == null || monster.skill_ids == null) { return; }
			var modules = monster.skill_ids.Select((skillId) =>
			{
				return BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.SkillCacher, App.Model.Master.Skill>.Instance().FindMasterFromID(skillId);
			}).Where((skill) => skill != null && skill.module != null).SelectMany((skill) => skill.module);
			foreach (var module in modules)
			{
				if (module.MonsterLevelIds == null) { continue; }
				monsterIds.AddRange(module.MonsterLevelIds);
			}

			foreach (var id in monsterIds)
			{
				CacheMonster(id);
			}
		}

		/// <summary>
		/// The sequence timers and skill module handles always tick; battle characters only tick
		/// once the room is initialized and battleStartWait has run out, so after the 5 s start
		/// wait at 60 fps about 300 frames pass before the first character update.
		/// </summary>
		protected virtual void Update()
		{
			SetDiableUI();
			this.sequence.Update(Time.deltaTime);
			BattleClient.Logic.SkillModuleUtil.UpdateHandles(Time.deltaTime);
            if (!ClientRoom.IsInitialized) { return; }

			// Counts down the start wait set by LocalActionState.Start; each frame spent here
			// skips character updates.
			if (this.battleStartWait > 0)
			{
				this.battleStartWait -= Time.deltaTime;
				return;
			}

			var party = ClientRoom.PartyBattleCharacters;
			var enemies = ClientRoom.Enemies;
			foreach (var battleCharacter in party)
			{
				battleCharacter.Update(Time.deltaTime);
			}
			foreach (var battleCharacter in enemies)
			{
				battleCharacter.Update(Time.deltaTime);
			}

			//カウンター中のオートアタック停止
            if (ClientRoom.PlayerBattleCharacter != null)
                this.commandSlot.AutoAttackIcon.StatusPause = ClientRoom.PlayerBattleCharacter.AbilityCollection.IsStopAutoAttackCounter();

			// マルチリンク Pass ボタン位置更新
			this.multiLinkPassView.transform.localPosition = Vector3ToScreenPosition(this.avatars[0].transform.position);
		}
		/// <summary>
		/// Guards InitializeViewSetting so it runs once per load; Unload clears it.
		/// </summary>
		private bool initViewFlag = false;
		/// <summary>
		/// First-wave setup, called from OnWaveStart: places avatars, fills HP and MP, shows
		/// command icons, binds the menu and continue callbacks and applies the auto-attack state.
		/// </summary>
		private void InitializeViewSetting()
		{
			debugProcess = DebugProcess.InitView0;

			// The debug marker is set before this guard, so a repeated call still records
			// InitView0.
			if (initViewFlag) return;
			initViewFlag = true;

			UpdateAvatars();

			//MP、HPの最大値を計算
			debugProcess = DebugProcess.InitView1;

			// Every party member starts the quest at full HP and MP.
			foreach (var battleChara in this.ClientRoom.PartyBattleCharacters)
			{
				battleChara.Model.Param.Hp = battleChara.Model.Param.MaxHp;
				battleChara.Model.Param.Mp = battleChara.Model.Param.MaxMp;
			}

			debugProcess = DebugProcess.InitView2;
			// コマンドスロットの表示
			if (this.ClientRoom.PlayerUserStatus != null && this.ClientRoom.PlayerBattleCharacter != null)
			{
				// A player with no skill list gets an empty array, so the command slot still
				// draws.
				var skilllist = (this.ClientRoom.PlayerBattleCharacter.SkillList != null) ?
					this.ClientRoom.PlayerBattleCharacter.SkillList.ToArray() : new BattleClient.Logic.BattleSkill[0];
				this.commandSlot.ShowAllCommandIcons(skilllist, this.ClientRoom.PlayerUserStatus.status.artifacts, this.ClientRoom.PlayerBattleCharacter.Model.Param.Mp, this.ClientRoom.PlayerBattleCharacter.Model.SkillTokens.Count);
			}

			//バトルメニュー
			debugProcess = DebugProcess.InitView3;
			// The revive button starts off; UpdateBattleMenuEnabled turns it on once someone dies.
			if (this.battleMenuDialog != null)
			{
				this.battleMenuDialog.OnGiveUp = OnBattleMenuGiveUp;
				this.battleMenuDialog.OnOrbRevive = OnOrbRevive;
				this.battleMenuDialog.OnReviveItem = OnUseReviveItem;
				this.battleMenuDialog.enabledMenuButton = true;
				this.battleMenuDialog.enabledGiveupButton = true;
				this.battleMenuDialog.enabledReviveButton = false;
			}

			// Both continue buttons reuse the same handlers as the battle menu.
			if (this.battleContinueView != null)
			{
				this.battleContinueView.OnGiveUp = this.OnContinueGiveUp;
				this.battleContinueView.OnContinue = this.OnOrbRevive;
			}

			debugProcess = DebugProcess.InitView4;
			// オートアタックは、チュートリアル中は常に無効
			if (App.Util.TutorialManager.Instance.BattleTutorialEnabled)
			{
				autoAttackEnabled = false;
			}
			else
			{
				// Uses the saved preference outside the tutorial.
				autoAttackEnabled = PreviewLabs.PlayerPrefs.GetBool("AutoAttack");
			}

			// Toggling the icon goes through SetAutoAttackEnabled, which tells the server and
			// saves the choice.
			this.commandSlot.AutoAttackIcon.OnChangeEnabled = (enabled) => {
				this.SetAutoAttackEnabled(enabled);
			};
			// Applies the loaded state to the icon.
			this.commandSlot.AutoAttackIcon.SetAutoAttackEnabled(autoAttackEnabled, 1.0f);
			// Each auto-attack fires the player's attack skill at the current enemy target; the
			// result is deliberately not acted on.
			this.commandSlot.AutoAttackIcon.OnUseSkill = () =>
			{
				var bc = this.ClientRoom.PlayerBattleCharacter;
				if (SendUseSkill(bc.AttackSkill, bc.TargetingCharacter))
				{
					// ここではリカバリーしない
				}
			};

			debugProcess = DebugProcess.InitView5;
			Sy.Util.SyAudio.SetFxParam(1);
		}

		/// <summary>
		/// Keeps the static flag, the server and the saved preference in step whenever the player
		/// toggles auto attack.
		/// </summary>
		protected void SetAutoAttackEnabled(bool enabled)
		{
			autoAttackEnabled = enabled;
			// サーバーと状態を共有する
			this.ClientRoom.SetAutoAttackEnabled(autoAttackEnabled);

			// 保存する
			PreviewLabs.PlayerPrefs.SetBool("AutoAttack", enabled);
		}

		/// <summary>
		/// Party order decides the slot: the n-th party member's avatar goes to avatars[n] and its
		/// touch event sends "OnAim" to playerViews[n].
		/// </summary>
		protected void UpdateAvatars()
		{
			var party = this.ClientRoom.PartyBattleCharacters;

			int index = 0;
			foreach (var battleChara in party)
			{
				int uid = battleChara.Model.Param.UserID;

				SySingleton<App.View.Actor.AvatarCache>.Instance.PutAvatarToScene(uid, this.avatars[index].transform);
				SySingleton<App.View.Actor.AvatarCache>.Instance.SetTouchEventHandler(uid, "OnAim", this.playerViews[index].gameObject, 5.0f);

				index++;
			}
		}
		/// <summary>
		/// Sets the title with the wave count, and the icon is shown when the menu reports that
		/// continuing is not allowed.
		/// </summary>
		private void SetQuestTitle()
		{
			this.battleMenuDialog.SetStageTitle(this.stage, 0, this.ClientRoom.StageEnvironmentStatus.Waves.Length);
			this.canContinueIcon.SetActive(!this.battleMenuDialog.canContinue);
		}
		/// <summary>
		/// Wave is zero-based, so wave 1 of a three-wave stage shows as "&lt;lobby text&gt; 2/3".
		/// </summary>
		private void SetWaveText(int wave)
		{
			this.battleMenuDialog.SetWaveTitle(wave, this.ClientRoom.StageEnvironmentStatus.Waves.Length);
			this.questLabel.text = string.Format("{0} {1}/{2}", this.stage.LobbyText, wave + 1, this.ClientRoom.StageEnvironmentStatus.Waves.Length);
		}

		/// <summary>
		/// Skipped in closed mode; the delay is 0.5 s per player view whose userId is lower than
		/// the local uid, so with two such views the message goes out after 1.0 s.
		/// </summary>
		public void SendAutoChatMessage(App.Model.AutoTalkType type)
		{
			if (this.ClientRoom.Mode == BattleServer.Shared.Model.QuestMode.closed) { return; }
			
			var otherPlayers = System.Array.FindAll(this.playerViews, (a) => a.userId < Global.UserService.OwnUser.uid);
			this.chatCommandSlot.SendChatMessage(type, otherPlayers.Length * 0.5f);
		}

		/// <summary>
		/// Walks the room's own wave list, queuing each wave's appear voice and loading its camera
		/// clips in turn, and finally loads the victory pose camera used by QuestClearAnimation.
		/// </summary>
		protected IEnumerator LoadAllWaveCameraClips(BattleServer.Shared.Model.Wave[] waves)
		{
			foreach (var wave in this.ClientRoom.StageEnvironmentStatus.Waves)
			{
				if (wave.camera.ContainsKey("appear"))
				{
					SySingleton<SyResourcesSlot>.Instance.Voice.Request(BattleServer.Shared.Util.Util.PathCombine("audio/voice", wave.camera["appear"]));
				}
				yield return CoroutineWrapper.BeginCoroutine(LoadWaveCameraClips(wave.camera), this);
			}

			// 特殊勝利ポーズ(通常)
			yield return CoroutineWrapper.BeginCoroutine(AddCameraLocater("Camera/Skill", "omc_win_001"), this);
		}

		/// <summary>
		/// Only keys listed in keyToPath are loaded, so other entries such as "wait" are skipped;
		/// "position" loads a player position prefab, every other key a camera clip, for example
		/// {"base": name} loads clip name from Camera/Base.
		/// </summary>
		protected IEnumerator LoadWaveCameraClips(Dictionary<string, string> cameras)
		{
			var keyToPath = new Dictionary<string, string>()
			{
				{ "base", "Base" },
				{ "appear", "Appear" },
				{ "finish", "Finish" },
				{ "transition", "Transition" },
				{ "position", "Position" },
			};

			foreach (var pair in cameras)
			{
				if (!keyToPath.ContainsKey(pair.Key)) { continue; }
				var name = pair.Value;
				var path = BattleServer.Shared.Util.Util.PathCombine("Camera", keyToPath[pair.Key]);
				if (pair.Key == "position")
				{
					yield return CoroutineWrapper.BeginCoroutine(AddPlayerPosition(path, name), this);
				}
				else
				{
					yield return CoroutineWrapper.BeginCoroutine(AddCameraLocater(path, name), this);
				}
			}
		}

		/// <summary>
		/// Uses the first non-empty camera list in the order anima special, special, critical and
		/// loads each named clip; with none, it asks the main player's actor for the clip that goes
		/// with the skill's motion.
		/// </summary>
		protected IEnumerator AddSkillCameraLocater(BattleServer.Shared.Model.SkillModuleView view)
		{
			string[] cameras = null;

		    if (view.AnimaSpecialCameras != null && view.AnimaSpecialCameras.Length > 0)
		        cameras = view.AnimaSpecialCameras;
            else if (view.SpecialCameras != null && view.SpecialCameras.Length > 0)
		        cameras = view.SpecialCameras;
			else if (view.CriticalCameras != null && view.CriticalCameras.Length > 0)
				cameras = view.CriticalCameras;

			if (cameras != null && cameras.Length > 0)
			{
				foreach (var cameraName in cameras)
				{
					if (string.IsNullOrEmpty(cameraName)) { continue; }
					string path = BattleServer.Shared.Util.Util.PathCombine("Camera", "Skill");
					yield return CoroutineWrapper.BeginCoroutine(AddCameraLocater(path, cameraName), this);
				}
			}
			else
			{
				string cameraClipName = this.MainPlayerView.GetActor().FindCameraClipName(view.Action.Motion);
				if (!string.IsNullOrEmpty(cameraClipName))
				{
					string path = BattleServer.Shared.Util.Util.PathCombine("Camera", "Skill");
					yield return CoroutineWrapper.BeginCoroutine(AddCameraLocater(path, cameraClipName), this);
				}
			}
		}

		/// <summary>
		/// Loads a clip only when no locator of that name exists yet, so repeated calls for shared
		/// clips do one load; a clip missing from the bundle is logged and no locator is added.
		/// </summary>
		protected IEnumerator AddCameraLocater(string path, string name)
		{
			UnityEngine.AnimationClip animationClip = null;
			if (this.camLocators.FindLocator(name) == null)
			{
				yield return CoroutineWrapper.BeginCoroutine(
					Sy.Util.SyResources.Load(
						path,
						false,
						handle =>
						{
							animationClip = handle.GetObject<AnimationClip>(name, true);
							if (animationClip == null)
							{
								BattleServer.Shared.UnityWrap.DebugWrap.LogError(path + "/" + name + " not found");
							}
						}), this);
				if (animationClip != null)
				{
					var cameraLocator = MayaCamera_Locator.Create(animationClip);
					this.camLocators.AddLocater(cameraLocator);
				}
			}
		}

		/// <summary>
		/// Loads and instantiates a position prefab once per name and registers it with the
		/// position controller.
		/// </summary>
		protected IEnumerator AddPlayerPosition(string path, string name)
		{
			GameObject prefab
				= null;
			if (this.playerPositionController.FindPotision(name) == null)
			{
				yield return CoroutineWrapper.BeginCoroutine(
					Sy.Util.SyResources.Load(
						path,
						false,
						handle=>
						{
							prefab = handle.GetObject<GameObject>(name, true);
						}), this);
				var original = prefab;
				var go = UnityEngine.Object.Instantiate(original) as GameObject;
				// Unity appends "(Clone)" to instantiated objects, so the prefab's name is
				// restored to keep FindPotision lookups by name working.
				go.name = original.name;
				var position = go.GetComponent<MayaCamera_Position>();
				this.playerPositionController.AddPosition(position);
			}
		}

		protected void StartCameraAnim(string locatorName, bool restart = true)
		{
			this.camLocators.ChangeLocator(locatorName, restart, null);
		}

		private bool ExistsCameraAnim(string locaterName)
		{
			return (this.camLocators.FindLocator(locaterName) != null);
		}

		/// <summary>
		/// Points the locator at the main player's actor; with an effect name, isCameraEffect stays
		/// true until the effect's completion callback runs.
		/// </summary>
		protected void StartPlayerCameraAnim(string locatorName, string cameraEffectName = null)
		{
			var target = this.MainPlayerView.GetActor().transform;
			if (string.IsNullOrEmpty(cameraEffectName))
			{
				this.camLocators.ChangeLocator(locatorName, target, true, null);
			}
			else
			{
				this.isCameraEffect = true;
				this.camLocators.ChangeLocatorWithEffect(locatorName, target, cameraEffectName,
					() => {
						this.isCameraEffect = false;
					});
			}
		}

		/// <summary>
		/// Queues a locator to follow the current one; does nothing when no locator converter is
		/// assigned.
		/// </summary>
		protected void QueueCameraAnim(string locatorName, bool restart = true)
		{
			if (this.camLocators == null) { return; }
			this.camLocators.QueueLocator(locatorName, restart);
		}

		/// <summary>
		/// Returns whether the current wave defines a "finish" camera, so callers know if one
		/// started; an out-of-range wave index returns false.
		/// </summary>
		public bool StartFinishCameraAnim()
		{
			if (this.ClientRoom.StageEnvironmentStatus.Waves == null ||
				this.ClientRoom.WaveIndex >= this.ClientRoom.StageEnvironmentStatus.Waves.Length) { return false; }
			if (this.ClientRoom.StageEnvironmentStatus.Waves[this.ClientRoom.WaveIndex].camera.ContainsKey("finish"))
			{
				this.camLocators.ChangeLocator(this.ClientRoom.StageEnvironmentStatus.Waves[this.ClientRoom.WaveIndex].camera["finish"], true, null);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Plays the current wave's "transition" camera if it has one, or nothing.
		/// </summary>
		public void StartTransitionCameraAnim()
		{
			if (this.ClientRoom.StageEnvironmentStatus.Waves == null ||
				this.ClientRoom.WaveIndex >= this.ClientRoom.StageEnvironmentStatus.Waves.Length) { return; }
			if (this.ClientRoom.StageEnvironmentStatus.Waves[this.ClientRoom.WaveIndex].camera.ContainsKey("transition"))
			{
				this.camLocators.ChangeLocator(this.ClientRoom.StageEnvironmentStatus.Waves[this.ClientRoom.WaveIndex].camera["transition"], true, null);
			}
		}

		/// <summary>
		/// Every battle member gets OnBossAppear(true) even when the wave has no "appear" camera.
		/// With one, the boss appear locator plays, and its end callback sends OnBossAppear(false)
		/// before the base camera queued after it takes over.
		/// </summary>
		public virtual IEnumerator StartEventAppearCameraAnim()
		{
			if (this.ClientRoom.StageEnvironmentStatus.Waves == null) { yield break; }
			if (this.ClientRoom.WaveIndex >= this.ClientRoom.StageEnvironmentStatus.Waves.Length) { yield break; }

			// 全モンスターを入場アニメさせる
			this.ClientRoom.AllBattleMembers.ForEach((a) => a.SendEvent(null, BattleClient.Logic.Event.CharacterEvent.OnBossAppear, true));
			if (this.ClientRoom.StageEnvironmentStatus.Waves[this.ClientRoom.WaveIndex].camera.ContainsKey("appear"))
			{
				// Turbo is forced back to normal speed when the stage has not been cleared before.
				if (!this.departMessage.IsCleared)
				{
					//初回しか見ないので、ここで無理やり解除
					this.ClientRoom.SetTurboSpeed(1.0f);
					this.battleSpeedButton.IsEnable = false;
				}
				// Waits one frame before starting the appear sequence.
				yield return 0;

				string name = this.ClientRoom.StageEnvironmentStatus.Waves[this.ClientRoom.WaveIndex].camera["appear"];
				// The boss appear sound is addressed as "<name>/<name>" using the appear camera
				// name.
				Sy.Util.SyAudio.PlayBossAppear(name + "/" + name);
				foreach (var ui in this.monsterViews)
				{
					ui.ChangeAvatarAction(App.View.Actor.ActorCommon.ActionType.EventAppear);
				}
				this.camLocators.ChangeBossAppearLocator(
					name,
					() =>
					{
						this.ClientRoom.AllBattleMembers.ForEach((a) => a.SendEvent(null, BattleClient.Logic.Event.CharacterEvent.OnBossAppear, false));
					});
				this.QueueCameraAnim(this.BaseCamera, true);
			}
		}

		public void SetCameraAnimTime(float normalizedTime)
		{
			this.camLocators.NormalizedTime = normalizedTime;
		}

		public void CameraShake(float magnitude = 2.0f)
		{
			this.camLocators.Shake(magnitude);
		}

		/// <summary>
		/// Applies the current wave's "position" layout to the avatar slots, passing how many slots
		/// are filled; it does nothing without such a key or with an out-of-range wave.
		/// </summary>
		public void UpdatePlayerPositionFromCamera(int max)
		{
			if (this.ClientRoom.StageEnvironmentStatus.Waves == null ||
				this.ClientRoom.WaveIndex >= this.ClientRoom.StageEnvironmentStatus.Waves.Length) { return; }

			if (this.ClientRoom.StageEnvironmentStatus.Waves[this.ClientRoom.WaveIndex].camera.ContainsKey("position"))
			{
				this.playerPositionController.ChangePosition(this.ClientRoom.StageEnvironmentStatus.Waves[this.ClientRoom.WaveIndex].camera["position"], this.avatars, max);
			}
		}

		private void InitializeConnectionSetting()
		{
			// Room経由のイベント
			this.ClientRoom.OnWaveStart += this.sequence.OnWaveStart;
			// Every handler added here has a matching removal in FinalizeConnectionSetting;
			// OnQuestResult and OnChatMessage each get two handlers, one on the sequence and one
			// on this controller.
			this.ClientRoom.OnWaveUpdate += this.sequence.OnWaveUpdate;
			this.ClientRoom.OnRetired += this.sequence.OnRetired;
			this.ClientRoom.OnWaveResult += this.sequence.OnWaveResult;
			this.ClientRoom.OnQuestAllDead += this.sequence.OnQuestAllDead;
			this.ClientRoom.OnQuestRevive += this.sequence.OnQuestRevive;
			this.ClientRoom.OnQuestResult += this.sequence.OnQuestResult;
			this.ClientRoom.OnQuestResult += this.OnQuestResult;
			this.ClientRoom.OnSkillUseResult += this.sequence.OnSkillUseResult;
			this.ClientRoom.OnChatMessage += this.sequence.OnReceiveChatMessage;
			this.ClientRoom.OnChatMessage += this.AddChatMessage;
			this.ClientRoom.OnDisconnect += this.sequence.OnDisconnect;
			this.ClientRoom.OnExecuteSkill += this.sequence.OnSkillExecute;
			this.ClientRoom.OnError += this.sequence.OnError;
			this.ClientRoom.OnPassPlasma += OnPassPlasma;
			this.ClientRoom.OnMaxParamUpdate += this.sequence.OnMaxParamUpdate;

			// Messages are only let through once all handlers are in place.
			this.ClientRoom.CanRecieveMessage = true;
		}
		/// <summary>
		/// Only acts on an initialized room: stops incoming messages first, then removes the
		/// handlers added in InitializeConnectionSetting and the per-wave OnSkillRelease handler
		/// from OnWaveStart.
		/// </summary>
		private void FinalizeConnectionSetting()
		{
			if (this.ClientRoom.IsInitialized)
			{
				this.ClientRoom.CanRecieveMessage = false;
				this.ClientRoom.OnWaveStart -= this.sequence.OnWaveStart;
				this.ClientRoom.OnWaveUpdate -= this.sequence.OnWaveUpdate;
				this.ClientRoom.OnRetired -= this.sequence.OnRetired;
				this.ClientRoom.OnWaveResult -= this.sequence.OnWaveResult;
				this.ClientRoom.OnQuestAllDead -= this.sequence.OnQuestAllDead;
				this.ClientRoom.OnQuestRevive -= this.sequence.OnQuestRevive;
				this.ClientRoom.OnQuestResult -= this.sequence.OnQuestResult;
				this.ClientRoom.OnQuestResult -= this.OnQuestResult;
				this.ClientRoom.OnSkillUseResult -= this.sequence.OnSkillUseResult;
				this.ClientRoom.OnChatMessage -= this.sequence.OnReceiveChatMessage;
				this.ClientRoom.OnChatMessage -= this.AddChatMessage;
				this.ClientRoom.OnDisconnect -= this.sequence.OnDisconnect;
				this.ClientRoom.OnExecuteSkill -= this.sequence.OnSkillExecute;
				this.ClientRoom.OnError -= this.sequence.OnError;
				this.ClientRoom.OnPassPlasma -= this.OnPassPlasma;
				this.ClientRoom.OnMaxParamUpdate -= this.sequence.OnMaxParamUpdate;

				if (this.ClientRoom.PlayerBattleCharacter != null)
				{
					this.ClientRoom.PlayerBattleCharacter.OnSkillRelease -= OnSkillRelease;
				}
			}
		}

		/// <summary>
		/// Forwards a chat message and its auto-talk flag to the room.
		/// </summary>
		private void OnSendChatMessage(App.Model.Chat.Message chatMessage)
		{
			this.ClientRoom.SendChat(chatMessage.message, chatMessage.isAutoTalk);
		}

		/// <summary>
		/// Ignores touches during a tutorial input limit, while skills are locked, on unknown or
		/// locked slots, then picks a target from the skill's target type and sends it.
		/// </summary>
		private void OnTouchCommandIcon(GameObject obj)
		{
			if (App.Util.TutorialManager.Instance.IsInputLimit(App.Util.TutorialManager.InputLimitType.CommandSlot)) { return; }
			if (!this.commandSlot.CanUseSkill) { return; }

			int index = this.commandSlot.FindSlotIndex(obj);
			if (index < 0 || this.commandSlot.IsLock(index)) { return; }
			var player = this.ClientRoom.PlayerBattleCharacter;
			var skill = this.ClientRoom.PlayerBattleCharacter.SkillList[index];

			BattleClient.Logic.BattleCharacter targetChara = null;
			// Self and player-only skills take the chosen ally and clear the choice;
			// enemy-or-player skills prefer a chosen ally, otherwise the enemy target; every other
			// type uses the enemy target.
			switch ((BattleServer.Shared.Model.TargetType)skill.Model.Data.target_type)
			{
			case BattleServer.Shared.Model.TargetType.ONE_PLAYER_OR_SELF:
			case BattleServer.Shared.Model.TargetType.ONE_SELF:
				targetChara = player.TargetingAllyCharacter;
				player.SetAllyCharacter(null);
				break;
			case BattleServer.Shared.Model.TargetType.ONE_ENEMY_OR_PLAYER:
				if (player.TargetingAllyCharacter != null)
				{
					targetChara = player.TargetingAllyCharacter;
					player.SetAllyCharacter(null);
				}
				else
				{
					targetChara = player.TargetingCharacter;
				}
				break;
			default:
				targetChara = player.TargetingCharacter;
				break;
			}

			SendUseSkill(skill, targetChara);
		}

		/// <summary>
		/// Locks the slot icon while the skill is not released.
		/// </summary>
		public void OnSkillRelease(int skillId, bool isRelease)
		{
			this.commandSlot.SetLockIcon(skillId, !isRelease);
		}
		/// <summary>
		/// Empty messages, auto talk, an uninitialized room or a sender not in the room are
		/// ignored; otherwise the line is added with the sender's nickname.
		/// </summary>
		public void AddChatMessage(BattleServer.Shared.Message.ChatMessage chat)
		{
			if (string.IsNullOrEmpty(chat.message)) { return; }

			// 自動会話は表示しない
			if (chat.isAutoTalk) { return; }

			if (!BattleClient.Logic.Room.Instance.IsInitialized) { return; }
			if (!BattleClient.Logic.Room.Instance.Users.ContainsKey(chat.userID.ToString())) { return; }
			// The returned log is stored on the room, which OnLoad passes back to the text log
			// when the next battle loads.
			this.ClientRoom.TalkLog = this.textLogController.AddLog(chat.message, BattleClient.Logic.Room.Instance.Users[chat.userID.ToString()].status.nickname);
		}

		/// <summary>
		/// Hides the text log once the quest result arrives.
		/// </summary>
		public void OnQuestResult(bool isCleard)
		{
			this.textLogController.HideTextLog(0.03f);
		}
		/// <summary>
		/// Ignored during a tutorial target-select limit and until the current wave has started.
		/// </summary>
		public virtual void OnTouchCharacter(BattleClient.Logic.BattleCharacter bc)
		{
			if (App.Util.TutorialManager.Instance.IsInputLimit(App.Util.TutorialManager.InputLimitType.TargetSelect)) { return; }

            if (!this.sequence.isWaveStart) return;

			var player = this.ClientRoom.PlayerBattleCharacter;
			// Tapping an enemy sets the attack target and tells the server; tapping an ally
			// toggles the ally target, so tapping the same ally twice clears it.
			if (player.Model.IsEnemy(bc.Model))
			{
				// 攻撃ターゲットの設定
				player.SetTargetingCharacter(bc);
				this.ClientRoom.ChangeAttackTarget(player, bc);
			}
			else
			{
				// 回復ターゲットの設定
				player.SetAllyCharacter(bc == player.TargetingAllyCharacter ? null : bc);
			}
			
			Sy.Util.SyAudio.PlaySystemSE("sys_enemytap");
		}

		/// <summary>
		/// Touch handler for player views; objects without a character view are ignored.
		/// </summary>
		public void OnTouchPlayerView(GameObject go)
		{
			var ui = go.GetComponent<View.Quest.QuestProcessCharacterViewBase>();
			if (ui == null) { return; }
			OnTouchCharacter(ui.GetBattleCharacter());
		}

		/// <summary>
		/// Picks the pass target: a chosen ally that is not the player and not dead, else the
		/// model's preferred target from the party, else the player itself. Any ally choice is
		/// cleared either way, then the pass is sent and animated from slot 0's plasma view.
		/// </summary>
		public void OnPassPlasmaView()
		{
			var player = this.ClientRoom.PlayerBattleCharacter;
			var plasma = player.Model.MyPlasma;
			if (plasma == null) { return; }

			BattleServer.Shared.Model.BattleCharacterModel passTargetModel = null;
			if (player.TargetingAllyCharacter != null)
			{
				if (player.TargetingAllyCharacter != player && !player.TargetingAllyCharacter.Model.IsDead())
				{
					passTargetModel = player.TargetingAllyCharacter.Model;
				}
				player.SetAllyCharacter(null);
			}
			if (passTargetModel == null)
			{
				passTargetModel = player.Model.GetPlasmaPassTarget(this.ClientRoom.PartyBattleCharacters.ConvertAll(a => a.Model));
				if (passTargetModel == null) { passTargetModel = player.Model; }
			}
			this.ClientRoom.PassMultiLinkPoint(passTargetModel.Param.UserID);
            var to = this.ClientRoom.PartyBattleCharacters.Find(a => a.Model == passTargetModel);
            // The local player's own pass is animated here; OnPassPlasma skips animating passes
            // that come from the local player outside the tutorial.
            this.playerViews[0].GetPlasmaView().Pass(FindUIFromCharacter(to).GetPlasmaView());
		}

		/// <summary>
		/// Handles a plasma pass reported by the room, whoever made it.
		/// </summary>
		private void OnPassPlasma(
			BattleClient.Logic.BattleCharacter from,
			BattleClient.Logic.BattleCharacter to,
			bool isAnimation,
			int[] values)
		{
			if (!this.ClientRoom.IsInitialized) { return; }
			if (this.ClientRoom.PlayerBattleCharacter == null) { return; }
			var player = this.ClientRoom.PlayerBattleCharacter;
			var fromUI = FindUIFromCharacter(from);
			var toUI = FindUIFromCharacter(to);
			// Passes between characters without views are ignored.
			if (fromUI == null || toUI == null) { return; }

			// 自身が入手したプラズマ効果を、対象者のチャットバルーンで表示する。
			// プラズマの種類ごとに再生するセリフキーが異なる
			if (fromUI.GetBattleCharacter().Model.MyPlasma != null)
			{
				// The balloon text key is "PlasmaPassedChat" followed by the plasma type name.
				toUI.AddActionMessage(Localization.Get("PlasmaPassedChat" + from.Model.MyPlasma.Type.ToString()), 2f, View.Battle.BalloonSourceType.System, 3);
			}
			// SPチャージを自分に渡された場合は、入力中のスキルをキャンセルして再チャージする
			if (from.Model.MyPlasma != null && from.Model.MyPlasma.Type == BattleServer.Shared.Model.PlasmaType.SpCharge && to.Model.Param.UserID == player.Model.Param.UserID)
			{
				// For an SP charge passed to the local player, every skill whose id is in values
				// is cancelled and its slot recharged from scratch.
				foreach (var value in values)
				{
					int index = to.SkillList.FindIndex(hs => hs != null && hs.Model.Data.id == value);
					if (index >= 0)
					{
						to.SkillList[index].Cancel(true);
						this.commandSlot.CommandCancel(index);
						this.commandSlot.Recharge(to.GetRechargeWait(), to.SkillList[index].Model.CoolWait, index);
					}
				}
			}
			// Passes from other players are animated here, and in the tutorial the local player's
			// own passes are too.
			if (from.Model.Param.UserID != player.Model.Param.UserID || App.Util.TutorialManager.Instance.BattleTutorialEnabled)
			{
				if (fromUI.GetPlasmaView() != null)
				{
					fromUI.GetPlasmaView().PassOtherPlayer(toUI.GetPlasmaView());
				}
			}
		}

		/// <summary>
		/// Toggles turbo between 1.5 and 1 and saves it; OnLoad restores the saved value for the
		/// leader only.
		/// </summary>
		public void OnClickBattleSpeed()
		{
			this.battleSpeedButton.IsEnable = !this.battleSpeedButton.IsEnable;
			float speed = this.battleSpeedButton.IsEnable ? 1.5f : 1f;
			PlayerPrefs.SetFloat("TurboSpeed", speed);
			this.ClientRoom.SetTurboSpeed(speed);
		}

		/// <summary>
		/// Returns false with no sound while skills are locked; otherwise plays the select or
		/// failure sound depending on whether the character accepted the skill.
		/// </summary>
		bool SendUseSkill(BattleClient.Logic.BattleSkill skill, BattleClient.Logic.BattleCharacter target)
		{
			if (!this.commandSlot.CanUseSkill) { return false; }

			bool success = this.ClientRoom.PlayerBattleCharacter.SendUseSkill(skill, target);
			if (success)
			{
				Sy.Util.SyAudio.PlaySystemSE("se_101_system_button_select");
			}
			else
			{
				Sy.Util.SyAudio.PlaySystemSE("failure");
			}
			return success;
		}

		/// <summary>
		/// Hides the target cursors on every player and monster view.
		/// </summary>
		private void SkillCommandSelectDisable()
		{
			foreach (var ui in this.playerViews)
			{
				ui.TargetCursorVisibled(false);
			}
			foreach (var ui in this.monsterViews)
			{
				ui.TargetCursorVisibled(false);
			}
		}

		/// <summary>
		/// Shared by both give-up buttons: blocks touches, plays the player's voice, shows the
		/// give-up state, stops the countdown and retires, with isContinue passed on to the room.
		/// </summary>
		private void OnGiveUp(bool isContinue)
		{
			View.Common.CameraMask.touchEnabled = false;
			var ui = FindUIFromCharacter(this.ClientRoom.PlayerBattleCharacter.Model.Param.UserID);
			if (ui != null)
			{
				ui.PlayCV("0100");
			}

			//コンティニューガイドの非表示
			this.battleContinueView.ShowGiveUp();
			ContinueCountDownStop();
			this.ClientRoom.Retire(isContinue);
		}
		/// <summary>
		/// Giving up from the battle menu retires with isContinue false.
		/// </summary>
		private void OnBattleMenuGiveUp()
		{
			OnGiveUp(false);
		}
		/// <summary>
		/// Giving up from the continue prompt retires with isContinue true.
		/// </summary>
		private void OnContinueGiveUp()
		{
			OnGiveUp(true);
		}

		/// <summary>
		/// Sends the resurrection auto chat, closes the continue prompt, stops the countdown, then
		/// asks the server for the continue in ExecuteContinue.
		/// </summary>
		private void OnOrbRevive()
		{
			SendAutoChatMessage(App.Model.AutoTalkType.battle_resurrection);

			this.battleMenuDialog.enabledMenuButton = true;
			this.battleContinueView.Hide();
			ContinueCountDownStop();

			CoroutineWrapper.BeginCoroutine(ExecuteContinue(), this);
		}
		/// <summary>
		/// Revives the chosen ally and clears the choice; with no ally chosen, 0 is sent as the
		/// target uid.
		/// </summary>
		private void OnUseReviveItem()
		{
			var targetBattleCharacter = this.ClientRoom.PlayerBattleCharacter;
			if (targetBattleCharacter.TargetingAllyCharacter != null)
			{
				// 蘇生対象が選択されているので、蘇生アイテムを使う
				this.ClientRoom.UseReviveItem(targetBattleCharacter.TargetingAllyCharacter.Model.Param.UserID);
				targetBattleCharacter.SetAllyCharacter(null);
			}
			else
			{
				this.ClientRoom.UseReviveItem(0);
			}
		}

		/// <summary>
		/// Handle of the running continue countdown; non-null means one is running.
		/// </summary>
		Coroutine coroutineContinueCountDown = null;
		/// <summary>
		/// A second start while one runs is ignored.
		/// </summary>
		private void ContinueCountDownStart(float timeLimit = 0f)
		{
			if(this.coroutineContinueCountDown != null)
			{
				return;
			}
			this.coroutineContinueCountDown = base.StartCoroutine(ContinueCountDown(timeLimit));
		}

		/// <summary>
		/// Shows the continue prompt and counts down in real time, so turbo or time scale does not
		/// change it. It ends early once any player can fight again or the prompt is hidden; at
		/// zero the player gives up and the room is told the game is over.
		/// </summary>
		private IEnumerator ContinueCountDown(float timeLimit)
		{
			//コンティニュー表示中の場合はここから抜ける
			if (this.battleContinueView.Visible)
			{
				yield break;
			}

			// A zero limit uses the configured continue time; a given limit is rounded up, so 12.3
			// becomes 13 seconds.
			int count = timeLimit == 0 ? BattleServer.Shared.Logic.SingleMasterCacher<BattleServer.Shared.Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.continueConfig.timeLimit : (int)Mathf.Ceil(timeLimit);
			// Real time since startup is not scaled by Time.timeScale.
			float countStartTime = Time.realtimeSinceStartup;

			this.battleMenuDialog.enabledMenuButton = false;

			this.battleContinueView.SetSec(count);
			this.battleContinueView.Show(this.battleMenuDialog.enabledReviveButton, this.battleMenuDialog.ContinueOrb);

			while (true)
			{
				//カウントが0になったら抜ける
				float limit = count - (Time.realtimeSinceStartup - countStartTime);
				// Remaining seconds shown truncated: with 10 seconds and 3.4 elapsed, 6.6 remain
				// and the prompt shows 6.
				if (limit < 0) { break; }

				this.battleContinueView.SetSec((int)limit);

				yield return 0;

				// A revived player hides the prompt, which ends the loop on the check just below.
				if (ClientRoom.PlayerCanBattleCount > 0)
				{
					this.battleContinueView.Hide();
				}

				//見えてなければ終了
				if (!this.battleContinueView.Visible)
				{
					// Hidden prompt means the continue was resolved elsewhere, so the menu returns
					// and the handle is released.
					this.battleMenuDialog.enabledMenuButton = true;
					coroutineContinueCountDown = null;
					yield break;
				}
			}

			// Time ran out.
			var view = FindUIFromCharacter(this.ClientRoom.PlayerBattleCharacter.Model.Param.UserID);
			if (view != null)
			{
				view.PlayCV("0100");
			}

			//コンティニューガイドの非表示
			this.battleContinueView.ShowGiveUp();
			//カウントしていた時間が切れたので撤退（なげちゃだめ☆）した。
			this.ClientRoom.GameOver();
			// Released so a later all-dead event can start a new countdown.
			coroutineContinueCountDown = null;
		}

		/// <summary>
		/// The menu button is re-enabled even when no countdown was running.
		/// </summary>
		private void ContinueCountDownStop()
		{
			this.battleMenuDialog.enabledMenuButton = true;
			if(this.coroutineContinueCountDown == null)
			{
				return;
			}
			base.StopCoroutine(this.coroutineContinueCountDown);
			this.coroutineContinueCountDown = null;
		}

		public IEnumerator UpdateLandscape(App.Model.Master.Landscape landscape)
		{
            // 施設情報を通知
            dispatcher.Set("landscape", landscape);
            // Listeners bound to the "landscape" value are notified before the landscape's
            // rimlight parameters load.
            dispatcher.Notify();
            // Rimlight適用
            yield return CoroutineWrapper.BeginCoroutine(Util.RimlightApplicator.LoadRimlightParameter("landscape", landscape.lightparam_id), this);
		}

		/// <summary>
		/// Clones the monster UI template with its parent and transform, routes the character's
		/// battle events to the views, and adds a collider plus click, press and release handlers
		/// so the monster can be targeted and its status shown.
		/// </summary>
		protected void AddEnemyMonsterView(BattleClient.Logic.BattleCharacter battleCharacter, int ep, string appearMotionId = null)
		{
			GameObject obj = CreateObject(this.originalMonsterUI, true);
			obj.transform.parent			= this.originalMonsterUI.transform.parent;
			obj.transform.rotation			= this.originalMonsterUI.transform.rotation;
			obj.transform.position			= this.originalMonsterUI.transform.position;
			obj.transform.localScale		= this.originalMonsterUI.transform.localScale;
			var view = obj.GetComponent<View.Quest.QuestProcessMonsterView>();

			battleCharacter.SetEventHandler(this.SendBattleEventToView);

			// A monster counts as a boss whenever an appear motion id is given, and as a raid boss
			// whenever the room has raid info.
			view.IsBoss = !string.IsNullOrEmpty(appearMotionId);
			view.IsRaidBoss = this.ClientRoom.RaidInfo != null;
			view.DropEp = ep;
			view.Initialize(battleCharacter, appearMotionId);
			this.monsterViews.Add(view);

			var param = battleCharacter.Model.Param as BattleServer.Shared.Model.MonsterParameter;
			var collider = obj.AddComponent<BoxCollider>();
			// Box size by monster size index; a size 1 (M) monster gets 8, so an 8 x 16 x 8 box
			// centred at height 8, which puts its bottom at the model origin.
			float[] colliderSizes = { 8.0f, 8.0f, 12.0f, 24.0f };		// S/M/L/Aの当たり判定サイズ
			float colliderSize = colliderSizes[param.GetSize()];
			collider.size = new Vector3(colliderSize, colliderSize * 2.0f, colliderSize);
			collider.center = new Vector3(0.0f, colliderSize, 0.0f);

			// Click sets the monster as target through "OnAim"; press and release show and hide
			// its status.
			var button = obj.AddComponent<UIButtonMessage>();
			button.functionName = "OnAim";
			button.target = view.gameObject;

			// ステータス表示
			var button_show	= obj.AddComponent<UIButtonMessage>();
			button_show.functionName = "OnShowStatusPress";
			button_show.trigger = UIButtonMessage.Trigger.OnPress;
			button_show.target = view.gameObject;

			var button_hide	= obj.AddComponent<UIButtonMessage>();
			button_hide.functionName = "OnShowStatusRelease";
			button_hide.trigger = UIButtonMessage.Trigger.OnRelease;
			button_hide.target = view.gameObject;

			var bind = obj.AddComponent<App.View.Common.Bind.BindCharacterView>();
		}

		/// <summary>
		/// Destroys every monster view object and empties the list.
		/// </summary>
		private void RemoveAllMonsterView()
		{
			foreach (var view in this.monsterViews)
			{
				GameObject.Destroy(view.gameObject);
			}
			this.monsterViews.Clear();
		}

		/// <summary>
		/// Forwards each battle event to the character's view, then reacts for group 0 (player
		/// side) characters: revives and deaths refresh the revive button, and when nobody can
		/// fight any more all skills are cancelled and the continue countdown starts.
		/// </summary>
		private void SendBattleEventToView(int userId,
		                                   BattleClient.Logic.BattleSkill skill,
		                                   BattleClient.Logic.Event.CharacterEvent ev,
		                                   object arg)
		{
			var characterView = FindUIFromCharacter(userId);
			if (characterView == null)
			{
				BattleServer.Shared.UnityWrap.DebugWrap.LogError(string.Format("SendBattleEventToView:userId={0} event={1}, character view is null", userId, ev));
				return;
			}

			// Every event reaches the view, whatever the character's group.
			characterView.SendBattleEvent(skill, ev, arg);

			var character = this.ClientRoom.FindFromUserID(userId);
			if (character == null) { return; }
			// Monsters and unknown characters stop here, so the command slot refresh below only
			// follows player-side events.
			if (character.Model.GroupID != 0) { return; }
			switch (ev)
			{
				case BattleClient.Logic.Event.CharacterEvent.OnRevive:
					this.UpdateBattleMenuEnabled();
					break;
                // 全滅判定の見直しにより足切り条件を追加
				case BattleClient.Logic.Event.CharacterEvent.OnStatus:		// Heatボイス再生のため
				// OnStatus shares the death branch (for Heat voices) and also checks for a total
				// wipe.
				case BattleClient.Logic.Event.CharacterEvent.OnDead:
					if (ev == BattleClient.Logic.Event.CharacterEvent.OnDead &&
						userId == Global.UserService.OwnUser.uid)
					{
						// 本人のDeadイベントの場合は、自動会話を再生する
						SendAutoChatMessage(App.Model.AutoTalkType.battle_death);
					}
					this.UpdateBattleMenuEnabled();
					if (ClientRoom.PlayerCanBattleCount == 0)
					{
						ClientRoom.AllBattleMembers.ForEach((bc) => bc.CancelSkill(false));
						this.ContinueCountDownStart();
					}
					break;
			}
			// Keeps the command buttons in step with the player's alive state after each
			// player-side event.
			this.UpdateCommandSlotEnabled();
		}

		/// <summary>
		/// The revive button is on when at least one player is dead or no player can fight, and
		/// always off during a continue or after the quest ended; for example one dead player and
		/// no continue pending gives on.
		/// </summary>
		private void UpdateBattleMenuEnabled()
		{
			int deadCount = this.ClientRoom.PlayerDeadCount;

			bool hasEnable = false;
			// かん戦死or全滅
			if (deadCount != 0 || ClientRoom.PlayerCanBattleCount == 0)
			{
				//死んでいる
				hasEnable = true;
			}

			//クエストクリアorコンティニュー時は表示させない
			if (this.isContinueProcess || this.isQuestEnd)
			{
				hasEnable = false;
			}
			
			this.battleMenuDialog.enabledReviveButton = hasEnable;
		}
		/// <summary>
		/// Writing the value refreshes the command slot immediately.
		/// </summary>
		public bool CanUseSkill
		{
			get { return this.canUseSkill; }
			set
			{
				this.canUseSkill = value;
				UpdateCommandSlotEnabled();
			}
		}
		/// <summary>
		/// Buttons are off while skills are locked, with no local character or when it is dead; a
		/// dead player also has all close skills locked.
		/// </summary>
		private void UpdateCommandSlotEnabled()
		{
			if (!this.CanUseSkill || ClientRoom.PlayerBattleCharacter == null ||
				ClientRoom.PlayerBattleCharacter.Model.IsDead())
			{
				if (ClientRoom.PlayerBattleCharacter != null && ClientRoom.PlayerBattleCharacter.Model.IsDead() &&
					this.commandSlot != null)
				{
					this.commandSlot.SetLockAllCloseSkills();
				}
				this.commandSlot.SetButtonsEnabled(false);
			}
			else
			{
				this.commandSlot.SetButtonsEnabled(true);
			}
		}

		public View.Quest.QuestProcessViewBase FindUIFromCharacter(BattleClient.Logic.BattleCharacter battleChara)
		{
			int uid = battleChara.Model.Param.UserID;
			return FindUIFromCharacter(uid);
		}

		/// <summary>
		/// Searches the main view, then player views, then monster views by user id, returning null
		/// when none matches.
		/// </summary>
		public View.Quest.QuestProcessViewBase FindUIFromCharacter(int userId)
		{
			if (this.mainCharacter.userId == userId)
			{
				return this.mainCharacter;
			}

			View.Quest.QuestProcessViewBase ui = System.Array.Find(this.playerViews, a => a.userId == userId);
			if (ui != null)
				return ui;

			ui = this.monsterViews.Find(a => a.userId == userId);
			if (ui != null)
				return ui;

			return null;
		}

		/// <summary>
		/// Shows or hides the command slot, chat and all player views together.
		/// </summary>
		public void ShowHUD(bool showFlag)
		{
			this.commandSlot.gameObject.SetActive(showFlag);
			this.chatCommandSlot.gameObject.SetActive(showFlag);
			foreach (var ui in this.playerViews)
			{
				ui.gameObject.SetActive(showFlag);
			}
		}

		/// <summary>
		/// Closes the battle menu, continue prompt and chat, skipping any that are unassigned.
		/// </summary>
		public void CloseAllMenu()
		{
			if (this.battleMenuDialog != null)
			{
				this.battleMenuDialog.Hide();
			}

			if (this.battleContinueView != null)
			{
				this.battleContinueView.Hide();
			}

			if (this.chatCommandSlot != null)
			{
				this.chatCommandSlot.Close();
			}
		}

		/// <summary>
		/// Same as CloseAllMenu but leaves the continue prompt open.
		/// </summary>
		public void CloseSideMenu()
		{
			if (this.battleMenuDialog != null)
			{
				this.battleMenuDialog.Hide();
			}

			if (this.chatCommandSlot != null)
			{
				this.chatCommandSlot.Close();
			}
		}

		/// <summary>
		/// Same as CloseAllMenu but leaves the chat open.
		/// </summary>
		public void CloseMenuWithoutChat()
		{
			if (this.battleMenuDialog != null)
			{
				this.battleMenuDialog.Hide();
			}

			if (this.battleContinueView != null)
			{
				this.battleContinueView.Hide();
			}
		}

		public void SetCameraEffect(string name)
		{
			this.camLocators.SetCameraEffect(name);
		}

		/// <summary>
		/// An effect not yet cached is requested and null is returned; when it loads, the
		/// four-argument overload runs again and finds it cached, so callers that need the object
		/// must use the callback.
		/// </summary>
		public GameObject SpawnEffect(string resName, BattleClient.Logic.BattleCharacter targetBattleChara, BattleClient.Logic.BattleCharacter useBattleChara, System.Action<GameObject> callback, bool isForce)
		{
			var path = BattleServer.Shared.Util.Util.PathCombine("Effect", resName);
			var obj = Sy.Util.SyResources.FindCache(path, string.Empty);
			if (obj == null)
			{
				Sy.Util.SyResources.LoadRequestAssetBundle(
					path,
					(handle)=>
					{
						var go = handle.GetObject(string.Empty, true);
						if (go != null) {
							SpawnEffect(resName, targetBattleChara, useBattleChara, callback);
						}
					});
				return null;
			}

			var prefab = obj as GameObject;
			// Effects are anchored to the current player position object when there is one.
			GameObject cameraAnchor = playerPositionController.currentPosition != null ? playerPositionController.currentPosition.gameObject : null;
			GameObject useTransform = GetAvatarWithBattleParameter(useBattleChara);
			GameObject targetTransform = GetAvatarWithBattleParameter(targetBattleChara);

			// カメラ座標にあわせて後方に座標をずらす
			bool useUserIsYou = useBattleChara != null && useBattleChara.Model.GroupID == 0 ? true : false;
			// Flags tell EffectManager whether the user and target are on the player side (group
			// 0).
			bool targetUserIsYou = targetBattleChara != null && targetBattleChara.Model.GroupID == 0 ? true : false;
			var effect = EffectManager.SpawnEffect(prefab, cameraAnchor, useTransform, targetTransform, useUserIsYou, targetUserIsYou);

			if (callback != null) { callback(effect); }
			return effect;
		}

		/// <summary>
		/// Convenience overload that forwards with isForce false.
		/// </summary>
		public GameObject SpawnEffect(string resName, BattleClient.Logic.BattleCharacter targetBattleChara, BattleClient.Logic.BattleCharacter useBattleChara = null, System.Action<GameObject> callback = null)
		{
			return SpawnEffect(resName, targetBattleChara, useBattleChara, callback, false);
		}

		/// <summary>
		/// Projects the world position to UI coordinates and places a fresh status instance under
		/// enemyStatusParent at unit scale.
		/// </summary>
		public GameObject CloneEnemyStatus(Vector3 position, GameObject prefab)
		{
			// 3Dから2Dにして
			position = Vector3ToScreenPosition(position);

			GameObject obj = GameObject.Instantiate(prefab) as GameObject;
			obj.SetActive(true);
			obj.transform.parent = this.enemyStatusParent.transform;
			obj.transform.localScale = Vector3.one;
			obj.transform.localPosition = position;

			return obj;
		}

		/// <summary>
		/// Moves an existing status instance to the projected position.
		/// </summary>
		public Transform RepositionEnemyStatus(Vector3 position, GameObject instance)
		{
			// 3Dから2Dにして
			position = Vector3ToScreenPosition(position);

			instance.transform.localPosition = position;
			return instance.transform;
		}

		/// <summary>
		/// Returns null while the UI is disabled; 3D positions are projected first, and the number
		/// counts as the local user's when either the damage or the attack is theirs.
		/// </summary>
		public GameObject CreateDamageNumber(int aDamage, Vector3 pos, bool is3D, bool ownDamage, bool ownAttack, bool critical = false, float weakMagnification = 1.0f, BattleServer.Shared.Model.DamageCommandType type = BattleServer.Shared.Model.DamageCommandType.HealthDamage)
		{
			if (IsUiDisabled) { return null; }

			if (is3D)
			{
				pos = Vector3ToScreenPosition(pos);
			}
			bool ownUser = ownDamage || ownAttack;
			return this.damageSpawner.Spawn(aDamage, pos, ownUser, critical, weakMagnification, type);
		}

		/// <summary>
		/// Spawns the wave result marker at the main player's avatar.
		/// </summary>
		public GameObject CreateWaveResult()
		{
			Vector3 pos = this.Vector3ToScreenPosition(this.MainPlayerView.GetAvatar().transform.position);
			return this.waveResultSpawner.Spawn(pos);
		}

		private GameObject GetAvatarWithBattleParameter(BattleClient.Logic.BattleCharacter character)
		{
			if (character == null) { return null; }

			var view = FindUIFromCharacter(character);
			if (view == null) { return null; }

			return view.GetAvatar();
		}

		public void AddTreasureChestList(BattleServer.Shared.Model.RarityType type)
		{
			this.treasureChestListView.AddTreasureChest(type);
		}

		/// <summary>
		/// Plays the level-up jingle only when the view reports that the level actually changed.
		/// </summary>
		public void UpdatePlayerLevel(int userId, int lv, int hp, int mp)
		{
			var target = FindUIFromCharacter(userId);
			if (target != null)
			{
				var obj = target.GetAvatar();
				if (obj != null)
				{
					if (target.UpdateLevel(lv, hp, mp))
					{
						Sy.Util.SyAudio.PlayJingle("lv_up");
					}
				}
			}	
		}

		public UIPanel[] GetChatWindowPanels()
		{
			return this.chatCommandSlot.GetComponentsInChildren<UIPanel>();
		}

		/// <summary>
		/// Converts a world position to the UI layer through the 3D UI camera.
		/// </summary>
		private Vector3 Vector3ToScreenPosition(Vector3 position)
		{
			return Global.Vector3ToScreenPosition(this.ui3DCamera, position);
		}

		/// <summary>
		/// Shows status immediately for every living monster.
		/// </summary>
		protected void ShowMonsterStatus()
		{
			foreach (var ui in this.monsterViews)
			{
				if (!ui.GetBattleCharacter().Model.IsDead())
				{
					ui.ShowStatus(0f);
				}
			}
		}

		/// <summary>
		/// Returns the wave's "appear" camera name without its "omc_" prefix, so "omc_x" gives "x";
		/// returns null when there is no appear camera, which marks the wave as having no boss.
		/// </summary>
		private string GetAppearMotionIdFromWave(int waveIndex)
		{
			string monsterAppearCamera = null;
			if (this.ClientRoom.StageEnvironmentStatus.Waves != null &&
				this.ClientRoom.WaveIndex < this.ClientRoom.StageEnvironmentStatus.Waves.Length &&
				this.ClientRoom.StageEnvironmentStatus.Waves[waveIndex].camera.TryGetValue("appear", out monsterAppearCamera))
			{
				return monsterAppearCamera.Substring("omc_".Length);
			}
			return null;
		}

		/// <summary>
		/// Uses the current wave's appear motion id.
		/// </summary>
		protected void SyncQuestStateView(bool isInitialize = false)
		{
            SyncQuestStateView(isInitialize, GetAppearMotionIdFromWave(this.ClientRoom.WaveIndex));
        }

		//多重ボス対応
		protected void SyncQuestStateView(bool isInitialize, string appearMotionId)
		{
			// Rebuilds the scene to match the room: any running skill presentation is skipped
			// first, then player views are bound in party order, monster views recreated, monsters
			// aligned and their status shown. A non-null appear motion id also starts the appear
			// camera.
			BattleClient.Logic.SkillModuleUtil.SkipAllSkill();

			//プレイヤー側のView情報更新
			//キャラクターにポップアップイベントを割り当てる。
			if (this.ClientRoom.PlayerBattleCharacter != null)
			{
				// MP and skill token changes of the local character update the command slot.
				this.ClientRoom.PlayerBattleCharacter.OnChangeMP = (a) =>
				{
					commandSlot.SetMP(a.Model.Param.Mp);
				};

				this.ClientRoom.PlayerBattleCharacter.OnChangeSkillTokenCount = (a) =>
				{
					commandSlot.SetSkillTokenCount(a.Model.SkillTokens.Count);
				};

				// More than four party members is only logged; the loop below still indexes
				// playerViews by party order.
				if (this.ClientRoom.PartyBattleCharacters.Count > 4)
				{
					var uids = this.ClientRoom.PartyBattleCharacters.ConvertAll(a => a.Model.Param.UserID.ToString()).ToArray();
					BattleServer.Shared.UnityWrap.DebugWrap.LogError("player count greater than four. uids=" + string.Join(",", uids));
				}
				int index = 0;
				foreach (var battleChara in this.ClientRoom.PartyBattleCharacters)
				{
					this.playerViews[index].gameObject.SetActive(true);
					// Initialize binds a view for the first wave; later waves rebind with
					// UpdateCharacter.
					if (isInitialize)
					{
						//UIのセットアップ
						battleChara.SetEventHandler(this.SendBattleEventToView);
						this.playerViews[index].Initialize(battleChara, null);
					}
					else
					{
						battleChara.SetEventHandler(this.SendBattleEventToView);
						this.playerViews[index].UpdateCharacter(battleChara);
					}
					BattleServer.Shared.Message.QuestLobbyUserStatus value;
					if (this.ClientRoom.Users.TryGetValue(battleChara.Model.Param.UserID.ToString(), out value))
					{
						// Leader state is sent to each view: the uid when that user is leader, 0
						// otherwise.
						battleChara.SendEvent(null, BattleClient.Logic.Event.CharacterEvent.OnChangeLeader, new BattleServer.Shared.Message.AssignLeaderMessage()
						{
							targetUid = value.is_leader ? value.status.uid : 0,
						});
					}
					index++;
				}

				//存在していないキャラ
				while (index < this.playerViews.Length)
				{
					// Unused player slots are hidden.
					this.playerViews[index++].gameObject.SetActive(false);
				}
			}

			//モンスター側
			{
				RemoveAllMonsterView();

				// Drop ep is matched by enemy index to the depart message's list for this wave;
				// extra enemies beyond that list get 0, so with 3 listed monsters and 4 enemies
				// the fourth gets 0.
				var monsters = this.departMessage != null ? this.departMessage.GetWaveMonsters(this.ClientRoom.WaveIndex) : null;
				for (int i = 0; i < this.ClientRoom.Enemies.Count; i++)
				{
					var battleChara = this.ClientRoom.Enemies[i];

					int ep = monsters != null && i < monsters.Length ? monsters[i].ep : 0;
					AddEnemyMonsterView(battleChara, ep, appearMotionId);
				}
			}

			//レイドバトル時限設定
			if(this.ClientRoom.RaidInfo != null)
			{
				raidBossStatus.SetupTimeLimit(ClientRoom.WaveStartTime, ClientRoom.RaidInfo.endtime, ClientRoom.RaidInfo.limittime);
			}

			// Alignment runs after all monster views exist, since it looks each one up by
			// character.
			AlignMonster();
			ShowMonsterStatus();
			if(appearMotionId != null)
            {
                CoroutineWrapper.BeginCoroutine(StartEventAppearCameraAnim(), this);
            }
            // Notifies listeners after the views are rebuilt.
            dispatcher.Notify();
		}

		/// <summary>
		/// Lays monsters out in a row centred on the enemy position: each gap is the average of the
		/// two neighbours' spacing. With spacings S=10, M=14, L=22 and monsters S, M, L, the gaps
		/// are 12 and 18, the total 30, so they sit at -15, -3 and +15 from the centre.
		/// </summary>
		protected void AlignMonster()
		{
			float allLength = 0.0f;
            // Default spacings are replaced from monsterPersonalSpace; size index 3 keeps 0.
            float[] lengths = {10, 14, 22, 0};
 	        lengths[0] = this.monsterPersonalSpace.DistanceS;
	        lengths[1] = this.monsterPersonalSpace.DistanceM;
	        lengths[2] = this.monsterPersonalSpace.DistanceL;
			// Only pairs that start with a monster (group 1) add to the total width.
			for (int i = 0; i < ClientRoom.AllBattleMembers.Count - 1; i++)
			{
				var battleChara = ClientRoom.AllBattleMembers[i];
				var nextChara = ClientRoom.AllBattleMembers[i + 1];

				// モンスター以外を無視
				if (battleChara.Model.GroupID != 1) { continue; }

				allLength += (lengths[battleChara.Model.Param.GetSize()] + lengths[nextChara.Model.Param.GetSize()]) / 2.0f;
			}
			var aim = this.playerPositionController.EnemyAimPosition;
			var position = this.playerPositionController.EnemyPosition != null ? this.playerPositionController.EnemyPosition.position : Vector3.zero;
			// Starts half the total width to the left so the row is centred.
			position.x -= allLength / 2.0f;

			for (int i = 0; i < ClientRoom.AllBattleMembers.Count; i++)
			{
				var battleChara = ClientRoom.AllBattleMembers[i];

				// モンスター以外を無視
				if (battleChara.Model.GroupID != 1) { continue; }

				var ui = FindUIFromCharacter(battleChara) as View.Quest.QuestProcessMonsterView;
				ui.SetBasePosition(position, aim);

				// The step uses the same averaged gap as the total, so the row ends at the
				// mirrored position.
				if (i < ClientRoom.AllBattleMembers.Count - 1)
				{
					var nextChara = ClientRoom.AllBattleMembers[i + 1];
					position.x += (lengths[battleChara.Model.Param.GetSize()] + lengths[nextChara.Model.Param.GetSize()]) / 2.0f;
				}
			}
		}

		/// <summary>
		/// Resets the main actor to alive and idle, then leaves: closed mode goes back to the
		/// lobby, or home without the world map when retired; other modes go home with a world map
		/// request carrying stage, area and feature node.
		/// </summary>
		private void ExitScene(bool isRetired = false)
		{
			if (this.playerViews[0].GetActor() != null)
			{
				this.playerViews[0].GetActor().Revive();
				this.playerViews[0].GetActor().ChangeAction((int)App.View.Actor.ActorCommon.ActionType.Idle);
			}

			if (this.ClientRoom.Mode == BattleServer.Shared.Model.QuestMode.closed)
			{
				if (!isRetired)
				{
					this.commandSlot.AutoAttackIcon.Clear();
					this.ClientRoom.BackToLobby();
					CoroutineWrapper.BeginCoroutine(this.BackToLobby(), this);
				}
				else
				{
					CoroutineWrapper.BeginCoroutine(this.BackHomeWithoutWorldmap(), this);
				}
			}
			else
			{
				int areaId = this.ClientRoom.FeatureAreaId;
				int featureNodeId = this.ClientRoom.FeatureNodeId;

				var request = ControllerRequest.Create(
					"startWorldmap", true,
					"stageId", this.stage.id,
					"area_id", areaId,
					"feature_node_id", featureNodeId);
				CoroutineWrapper.BeginCoroutine(this.BackHome(request), this);
			}
		}

		/// <summary>
		/// True only if the leader has not changed since load and a feature area is set, and either
		/// this user is the leader or, in a raid, this user did not escape and the load-time leader
		/// is in their guild.
		/// </summary>
		bool IsBackToGuildEventPanel
		{
			get
			{
				if (leaderCidWhenOnLoad != ClientRoom.LeaderCid)
					return false;

				var areaId = this.ClientRoom.FeatureAreaId;
				if (areaId == 0)
					return false;

				if (ClientRoom.IsLeader)
					return true;

				if (ClientRoom.RaidInfo != null && !isRaidBossEscape && IsLeaderOwnGuildMember)
					return true;

				return false;
			}
		}

		/// <summary>
		/// True when the stage's area belongs to the labyrinth world.
		/// </summary>
		bool IsBackToLabyrinthPanel
		{
			get
			{
				var stageId = ClientRoom.StageId;
				var stage = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.StageCacher, App.Model.Master.Stage>.Instance().FindFromID(stageId);
				var area = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.AreaCacher, App.Model.Master.Area>.Instance().FindFromID(stage.area_id);
				if (area != null)
				{
					if (area.world_id == World.LABYRINTH_WORLD_ID_1)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// False when the user has no guild; otherwise checks whether the load-time leader cid is
		/// among the guild members.
		/// </summary>
		bool IsLeaderOwnGuildMember
		{
			get
			{
				var guild = Global.UserService.OwnGuild;

				if (!guild.IsJoined)
					return false;

				return Extensions.Contains(guild.member_cids, leaderCidWhenOnLoad);
			}
		}

		/// <summary>
		/// Clears assets first, then loads the guild event panel for the area or the quest lobby
		/// with the stage, room id and a return flag.
		/// </summary>
		private IEnumerator BackToLobby()
		{
			yield return CoroutineWrapper.BeginCoroutine(this.ClearAssets(false), this);
			if (IsBackToGuildEventPanel)
			{
				var areaId = this.ClientRoom.FeatureAreaId;
				var request = ControllerRequest.Create(
					"area_id", areaId
				);
				CoroutineWrapper.BeginCoroutine(
					Global.SceneManager.LoadPanel(App.Util.SceneManager.Panel.GuildEventTopPanel, request)
				);
			}
			else
			{
				var request = ControllerRequest.Create(
					"stage_id", this.stage.id,
					"room_id", this.ClientRoom.RoomID,
					"return_quest", true
					);
				CoroutineWrapper.BeginCoroutine(
					Global.SceneManager.LoadPanel(App.Util.SceneManager.Panel.QuestLobbyPanel, request));
			}
		}

		/// <summary>
		/// Closes menus, waits until no dialog is open, then offers to reconnect; declining
		/// force-retires.
		/// </summary>
		private IEnumerator Disconnected()
		{
			this.CloseAllMenu();
			this.ContinueCountDownStop();

			while (Global.SceneManager.DialogIsActive())
			{
				yield return 0;
			}

			var coroutine = SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog(
				"QuestLobbyConfirmReconnectTitle",
				"QuestLobbyConfirmReconnectText",
				"QuestLobbyConfirmReconnectYesButton",
				"QuestLobbyConfirmReconnectNoButton",
				new System.Func<IEnumerator>(this.Reconnect),
                new System.Func<IEnumerator>(this.ForceRetire));
			CoroutineWrapper.BeginCoroutine(coroutine, this);
		}

		/// <summary>
		/// Unsubscribes room events first so no further message reaches the scene, clears the wave
		/// sync wait and pending actions, then shows the error dialog. Maintenance disposes the
		/// room and goes to the top panel; any other error force-retires.
		/// </summary>
		private void ShowError(BattleServer.Shared.Message.ErrorType type)
		{
			this.FinalizeConnectionSetting();

			this.CloseAllMenu();
			this.ContinueCountDownStop();

			//WaveSync待ちを解除
			if (!this.sequence.RemoveWaitActionKey("SyncArrivalMessage"))
			{
				// No pending sync wait was removed, so the indicator may already be up and is
				// hidden directly.
				View.Common.Animation.Indicator.Hide(View.Common.Animation.Indicator.Type.TransitionMiddle, true);
			}
			this.sequence.ClearAction();

			// Maps the error type to its localized message key.
			string key = BattleClient.Logic.Room.ErrorTypeToLocalizeKey[type];
			var coroutine = SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog(key, "QuestAlertErrorOkButton", () =>
			{
				if (type == BattleServer.Shared.Message.ErrorType.Maintenance)
				{
					BattleClient.Logic.Room.Instance.Dispose();
					CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadTopPanel());
				}
				else
				{
					CoroutineWrapper.BeginCoroutine(this.ForceRetire());
				}
				// The dialog callback has to return an IEnumerator, so an empty one is returned.
				return new System.Collections.ArrayList().GetEnumerator();
			}, false, true);
			CoroutineWrapper.BeginCoroutine(coroutine, this);
		}

		/// <summary>
		/// Closes the dialog and starts the room's reconnect without waiting for either.
		/// </summary>
		private IEnumerator Reconnect()
		{
			CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.CloseDialog(), this);
			CoroutineWrapper.BeginCoroutine(this.ClientRoom.Reconnect(), this);
			yield break;
		}

		/// <summary>
		/// Ends the quest locally: clears the sync wait, then runs the retired path, which shows a
		/// retired game over.
		/// </summary>
		private IEnumerator ForceRetire()
		{
			CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.CloseDialog(), this);

			//WaveSync待ちを解除
			if (!this.sequence.RemoveWaitActionKey("SyncArrivalMessage"))
			{
				View.Common.Animation.Indicator.Hide(View.Common.Animation.Indicator.Type.TransitionMiddle, true);
			}
			this.sequence.OnRetired();
			yield break;
		}

		/// <summary>
		/// Releases monster models and motions, the landscape, voices, skill module handles and the
		/// effect pool; avatars are only freed when isResetAvatars is true.
		/// </summary>
		private IEnumerator ClearAssets(bool isResetAvatars)
		{
			SySingleton<App.View.Actor.AvatarCache>.Instance.ClearMonsterResources();
			SySingleton<SyResourcesSlot>.Instance.MonsterModel.Destroy();
			SySingleton<SyResourcesSlot>.Instance.MonsterMotion.Destroy();
			SySingleton<SyResourcesSlot>.Instance.Landscape.Destroy();

			// モンスターボイスを破棄
			AudioUtil.AllNpcVoiceDestroy();
			AudioUtil.AllAvatarVoiceDestroy();
			AudioUtil.AllBossAppearVoiceDestroy();

			// スキルモジュールで使用したハンドルを破棄
			BattleClient.Logic.SkillModuleUtil.ClearSkillCache();

			// エフェクトのプールを削除
			App.Util.EffectManager.ClearPool(20);

			// NOTE: アバターは破棄しないように変更： 他のページでも使うため
			if (isResetAvatars)
			{
				// Waits for all avatars to be freed.
				yield return ClearAllAvatorCache();
			}

			SySingleton<Sy.Util.SyResources>.Instance.ClearOverEffectCache();
		}

        /// <summary>
        /// Starts freeing every cached avatar and returns the coroutine so callers can wait on it.
        /// </summary>
        private UnityEngine.Coroutine ClearAllAvatorCache()
		{
			return CoroutineWrapper.BeginCoroutine(SySingleton<App.View.Actor.AvatarCache>.Instance.FreeAllAvatar(), this);
		}

		/// <summary>
		/// Requests the continue for the current quest, wave and continue count; on failure nothing
		/// changes. On success the room continues, spent orbs grow by the menu's continue cost, and
		/// isContinueProcess keeps the revive button hidden until the continue skill executes.
		/// </summary>
		private IEnumerator ExecuteContinue()
		{
			App.Service.QuestService service = new App.Service.QuestService();
			int questId = this.ClientRoom.QuestID;
			int continueCount = this.ClientRoom.ContinueCount;

			yield return CoroutineWrapper.BeginCoroutine(service.RequestContinue(questId, this.ClientRoom.WaveIndex, continueCount), this);
			if (service.resultContinue == false)
			{
				//失敗したので、処理を終了
				yield break;
			}
			this.ClientRoom.ContinueQuest();

			//使用したオーブの計算
			this.useOrbCount += this.battleMenuDialog.ContinueOrb;

			// Orb revival sound.
			Sy.Util.SyAudio.PlaySystemSE("sys_orb_revival");

			this.isContinueProcess = true;
			this.UpdateBattleMenuEnabled();
		}

		/// <summary>
		/// Leaves for home without world map data: normal speed, events off, assets cleared, room
		/// disposed; avatars are freed half a second after the base BackHome starts.
		/// </summary>
		private IEnumerator BackHomeWithoutWorldmap()
		{
			Time.timeScale = 1.0f;

			this.FinalizeConnectionSetting();

			yield return CoroutineWrapper.BeginCoroutine(this.ClearAssets(false), this);
			BattleClient.Logic.Room.Instance.Dispose();
			CoroutineWrapper.BeginCoroutine(base.BackHome());

			yield return new WaitForSeconds(0.5f);
			yield return this.ClearAllAvatorCache();
		}

		/// <summary>
		/// Goes home with the given request, or one that opens the world map at this stage.
		/// Labyrinth stages first leave the battle server and wait for the disconnect before
		/// disposing the room and opening the labyrinth top panel.
		/// </summary>
		private IEnumerator BackHome(ControllerRequest req = null)
		{
			Time.timeScale = 1.0f;

			this.FinalizeConnectionSetting();

			yield return CoroutineWrapper.BeginCoroutine(this.ClearAssets(false), this);
			if (req == null)
			{
				req = ControllerRequest.Create("startWorldmap", true, "stageId", this.stage.id);
			}
			if (IsBackToLabyrinthPanel)
			{
				App.Util.BattleServerConnectionHandler.Instance.LeaveRoom();
				// Polls each frame until the connection has closed.
				while(App.Util.BattleServerConnectionHandler.Instance.IsConnected)
				{
					yield return 0;
				}
				BattleClient.Logic.Room.Instance.Dispose();
				CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(App.Util.SceneManager.Panel.LabyrinthTopPanel, req));
			}
			else
			{
				BattleClient.Logic.Room.Instance.Dispose();
				CoroutineWrapper.BeginCoroutine(base.BackHome(req));
			}

			// Avatars are freed after the next panel has started loading.
			yield return new WaitForSeconds(0.5f);
			yield return this.ClearAllAvatorCache();
		}
		/// <summary>
		/// Polls once per frame until no monster is left alive, then runs the callback if one is
		/// given.
		/// </summary>
		private IEnumerator WaitForMonsterDead(System.Action callback)
		{
			BattleServer.Shared.UnityWrap.DebugWrap.Log("WaitForMonsterDead:monster count="+this.ClientRoom.MonsterAliveCount);
			while (this.ClientRoom.MonsterAliveCount > 0)
			{
				yield return 0;
			}
			BattleServer.Shared.UnityWrap.DebugWrap.Log("WaitForMonsterDead end");
			if (callback != null) { callback(); }
		}

		//--------------------------------------------------------------
		// シーケンス処理群
		//--------------------------------------------------------------
		protected class LocalActionState : App.Util.ActionStateManager.ActionState<QuestProcessController>
		{
			/// <summary>
			/// Last player-side character whose skill executed successfully; the victory voice
			/// falls back to it.
			/// </summary>
			private BattleClient.Logic.BattleCharacter lastAttacker = null;
            /// <summary>
            /// True from wave start to wave result; OnTouchCharacter ignores taps while it is
            /// false.
            /// </summary>
            public bool isWaveStart = false;


			/// <summary>
			/// Sends Arrival to the room and arms a keyed timer that shows a sync message after 1
			/// s, or a reconnect message after 0.1 s when disconnected; OnWaveStart removes the
			/// timer. Skills stay locked with a full, paused auto-attack gauge, and the owner waits
			/// 5 s before ticking characters.
			/// </summary>
			public void Start()
			{
				owner.debugProcess = DebugProcess.QuestStart;
				this.isWaveStart = false;
				this.ClientRoom.Arrival();

				if (this.ClientRoom.IsConnected)
				{
					//もし1秒以内に来なかったらSyncメッセージを表示する
					this.WaitActionKey("SyncArrivalMessage", 1f, () =>
					{
						View.Common.Animation.Indicator.Show(View.Common.Animation.Indicator.Type.TransitionMiddle, Localization.Get("BattleWaveSyncMessage"));
					});
				}
				else
				{
					//もし0.1秒以内に来なかったら再接続メッセージを表示する
					this.WaitActionKey("SyncArrivalMessage", 0.1f, () =>
					{
						View.Common.Animation.Indicator.Show(View.Common.Animation.Indicator.Type.TransitionMiddle, Localization.Get("BattleReconnectMessage"));
					});
				}
				owner.CanUseSkill = false;
				// オートアタックゲージ
				owner.commandSlot.RechargeAutoAttack(1);
				// オートアタックゲージの動きを止める
				owner.commandSlot.AutoAttackIcon.Pause = true;
				owner.battleStartWait = 5.0f;
            }

			/// <summary>
			/// Same Room singleton the owner uses.
			/// </summary>
			public BattleClient.Logic.Room ClientRoom
			{
				get { return BattleClient.Logic.Room.Instance; }
			}
			/// <summary>
			/// Applies one executed skill from the server: a failure only ends the caster's action,
			/// while success updates MP, tokens, cover, summons and camera effects, then hands the
			/// message to the skill module for playback and writes the skill log.
			/// </summary>
			public void OnSkillExecute(BattleServer.Shared.Message.SkillModuleMessage message, System.Action callback)
			{
				if (!this.ClientRoom.IsInitialized) { return; }

				var character = this.ClientRoom.FindFromUserID(message.UserID);
				var skill = character != null ? character.GetSkill(message.SkillID) : null;
				var view = character != null ? owner.FindUIFromCharacter(character) : null;
				// Messages for unknown characters, skills or views are dropped.
				if (character == null || skill == null || view == null) { return; }

				// A failed skill still sends step-in and action-end events so the caster's view
				// finishes its action.
				if (message.ErrorType != BattleServer.Shared.Message.SkillModule.SkillModuleErrorType.Success)
				{
					character.SendEvent(skill, BattleClient.Logic.Event.CharacterEvent.OnStepIn, message);
					character.SendEvent(skill, BattleClient.Logic.Event.CharacterEvent.OnActionEnd);
					return;
				}

				// For the local player, the item count is refreshed, and the camera tries the
				// anima special, then the special, then the critical cut.
				if (character == this.ClientRoom.PlayerBattleCharacter)
				{
					if (skill != null && skill.Model.Data.isItem)
					{
						owner.commandSlot.UpdateItemCount(character.SkillList.IndexOf(skill), skill.Model.ItemCount);
					}

					// 必殺技のスキルカメラの再生
					bool existsCameraLocator = PlayAnimaSpecialSkill(skill.Model.Data.id, character.Model.Param, Global.UserService.OwnUser.status);
					if (!existsCameraLocator)
						existsCameraLocator = PlaySpecialSkill(skill.Model.Data.id);

					if (!existsCameraLocator && message.IsCritical)
					{
						// The critical cut is skipped only for the auto-attack while
						// IsPlayerSkillEffected returns true.
						if (character.AttackSkill != skill || !BattleClient.Logic.SkillModuleUtil.IsPlayerSkillEffected())
						{
							PlayCritical(view, skill.Model.Data.id);
						}
					}
				}

				if (message.ErrorType == BattleServer.Shared.Message.SkillModule.SkillModuleErrorType.Success)
				{
					// A thrift execution fires the thrift event instead of changing MP.
					if(message.IsThrift){
						// Show Thrift SE
						character.SendEvent(skill, BattleClient.Logic.Event.CharacterEvent.OnThrift, null);
					}
					else if(skill != null) {
						character.ChangeMP(message.Mp, message.DateTimeTicks);
					}
					if(skill != null) character.RemoveSkillTokens(message.ConsumeSkillTokenIndexes, message.DateTimeTicks);
					// A cover balloon is shown only when target and coverer exist, are in the same
					// group and are different characters.
					if (message.CoverUserId != 0)
					{
						var coverCharacter = this.ClientRoom.FindFromUserID(message.CoverUserId);
						if (coverCharacter != null)
						{
							var targetCharacter = this.ClientRoom.FindFromUserID(message.TargetUid);
							bool isGroupAlly = targetCharacter != null && coverCharacter.Model.GroupID == targetCharacter.Model.GroupID && message.CoverUserId != message.TargetUid;
							if (targetCharacter != null && isGroupAlly)
							{
								coverCharacter.SendEvent(skill, BattleClient.Logic.Event.CharacterEvent.OnCover, targetCharacter.Model.Param.Name);
							}
						}
					}

					// モンスター召喚によるエネミー追加が発生した場合に備え、
					if (message.Monsters != null)
					{
						// Summoned monsters join as group 1 at the next enemy index, get views and
						// a realigned row.
						int nextIndex = this.ClientRoom.Enemies.Count;
						foreach (var p in message.Monsters)
						{
							var battleChara = new BattleClient.Logic.BattleCharacter(p, 1, nextIndex);
							this.ClientRoom.AllBattleMembers.Add(battleChara);
							owner.AddEnemyMonsterView(battleChara, 0);
							nextIndex++;
						}
						owner.AlignMonster();
						owner.ShowMonsterStatus();
					}
					// Only player-side casters are recorded as last attacker.
					if (character.Model.GroupID == 0)
					{
						//与ダメージ、与MP計算用に最後に攻撃をした人をとっておく。
						this.lastAttacker = character;
					}
				}

				// The local auto-attack restarts the gauge at the attack interval.
				if (character == this.ClientRoom.PlayerBattleCharacter && character.AttackSkill == skill)
				{
					owner.commandSlot.RechargeAutoAttack(character.Model.AutoAttackInterval);
				}
				//蘇生スキル使用
				else if (skill != null && skill.Model.Data.id == BattleServer.Shared.Logic.SingleMasterCacher<BattleServer.Shared.Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.continueConfig.skillID)
				{
					// The continue skill also restarts the local gauge, whoever cast it.
					owner.commandSlot.RechargeAutoAttack(character.Model.AutoAttackInterval);
				}

				//コンティニュースキル使用
				if (skill.Model.Data.id == BattleServer.Shared.Logic.SingleMasterCacher<BattleServer.Shared.Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.continueConfig.skillID)
				{
					// Continue skill: the balloon shows its name, the continue flag is cleared, a
					// voice plays after a random 0 to 0.3 s, and the countdown and prompt close.
					view.AddActionMessage(skill.Model.Data.name, 3f, View.Battle.BalloonSourceType.Player, 2);
					owner.isContinueProcess = false;

					var target = owner.FindUIFromCharacter(message.UserID);
					if(target != null)
					{
						CoroutineWrapper.BeginCoroutine(target.PlayDelayCV(UnityEngine.Random.value * 0.3f, "0240"), owner);
					}
					owner.ContinueCountDownStop();
					owner.battleMenuDialog.ExecContinue();
					owner.battleContinueView.Hide();
				}

				//蘇生スキル
				if(skill.Model.Data.id == BattleServer.Shared.Logic.SingleMasterCacher<BattleServer.Shared.Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.reviveSkillId)
				{
					// Counts revive skill uses and refreshes the revive item button with the
					// remaining count.
					character.Model.Param.ReviveSkillUseCount ++;
					owner.battleMenuDialog.SetReviveItemButton(QuestProcessWrap.ReviveItemCount);
				}

				// The caller's callback runs once the skill module finishes playing the message.
				CoroutineWrapper.BeginCoroutine(BattleClient.Logic.SkillModuleUtil.Execute(
					message,
					() =>
					{
						if (callback != null) { callback(); }
					}), owner);
				BattleClient.Logic.SkillLogManager.View(message.Log, this.ClientRoom.AllBattleMembers);
			}
			/// <summary>
			/// Plays the critical camera unless the critical cut preference is set. The clip comes
			/// from the skill module's first critical camera or else from the actor's clip for the
			/// skill's motion; the base camera is queued after it without restarting.
			/// </summary>
			private void PlayCritical(View.Quest.QuestProcessViewBase view, int skillId)
			{
				if (PreviewLabs.PlayerPrefs.GetBool("IsPlayCriticalCut")) { return; }
                var bchara = BattleClient.Logic.Room.Instance.FindFromUserID(view.userId);

                var skillModuleView = BattleClient.Logic.SkillModuleUtil.FindSkillModuleView(skillId);
                // For a dual-weapon module on a player-side caster, the view cached under id 0 is
                // used instead.
                if (this.ClientRoom.IsDualWeaponModuleView(view.userId, skillId))
                {
                    // 二刀流時にカウンターはできないので、味方（プレイヤー）のみ判定する
                    if (bchara != null && bchara.Model.GroupID == 0)
                    {
                        skillModuleView = BattleClient.Logic.SkillModuleUtil.FindSkillModuleView(0);
                    }
                }

				if (skillModuleView == null) { return; }
				string cameraClipName = view.GetActor().FindCameraClipName(skillModuleView.Action.Motion);
				if (skillModuleView != null && skillModuleView.CriticalCameras != null && skillModuleView.CriticalCameras.Length > 0)
				{
					// 指定が有るため、指定に合わせる
					cameraClipName = skillModuleView.CriticalCameras[0];
				}
				if (string.IsNullOrEmpty(cameraClipName)) { return; }


				Sy.Util.SyAudio.PlaySE("hit_critical_c");
				this.owner.StartPlayerCameraAnim(cameraClipName, "critical");
				this.owner.QueueCameraAnim(this.owner.BaseCamera, false);
			}

			/// <summary>
			/// Plays the first special camera of the skill, if any, and reports whether one
			/// started.
			/// </summary>
			private bool PlaySpecialSkill(int skillId)
			{
				if (PreviewLabs.PlayerPrefs.GetBool("IsPlayCriticalCut")) { return false; }
				string cameraClipName = GetSpecialSkillCameraClip(skillId);
				if (string.IsNullOrEmpty(cameraClipName)) { return false; }

				Sy.Util.SyAudio.PlaySE("hit_critical_c");
				this.owner.StartPlayerCameraAnim(cameraClipName, "critical");
				this.owner.QueueCameraAnim(this.owner.BaseCamera, false);
				return true;
			}

			/// <summary>
			/// Returns an empty string when the skill has no module view or no special camera.
			/// </summary>
			private string GetSpecialSkillCameraClip(int skillId)
			{
				string cameraClipName = string.Empty;

				var skillModuleView = BattleClient.Logic.SkillModuleUtil.FindSkillModuleView(skillId);
				if (skillModuleView == null)
				{
					return cameraClipName;
				}
				if (skillModuleView != null && skillModuleView.SpecialCameras != null && skillModuleView.SpecialCameras.Length > 0)
				{
					// 指定が有るため、指定に合わせる
					cameraClipName = skillModuleView.SpecialCameras[0];
				}

				return cameraClipName;
			}

			/// <summary>
			/// Plays the anima special camera only for an anima player not in stealth whose skill
			/// is an anima1 skill, unless the debug anima camera flag lifts those checks.
			/// </summary>
			private bool PlayAnimaSpecialSkill(int skillId, BattleServer.Shared.Model.FinalParameter param, App.Model.Users.UserStatus status)
			{
				if (PreviewLabs.PlayerPrefs.GetBool("IsPlayCriticalCut")) { return false; }
                if (!BattleServer.Shared.UnityWrap.BattleDebug.IsAnimaCamera)
                {
				    if (!param.IsAnima || param.IsAnimaStealth || !status.IsAnima1Skill(skillId)) { return false; }
                }
				string cameraClipName = GetAnimaSpecialSkillCameraClip(skillId);
				if (string.IsNullOrEmpty(cameraClipName)) { return false; }

				Sy.Util.SyAudio.PlaySE("hit_critical_c");
				this.owner.StartPlayerCameraAnim(cameraClipName, "critical");
				this.owner.QueueCameraAnim(this.owner.BaseCamera, false);
				return true;
			}

			/// <summary>
			/// Returns the first anima special camera, or an empty string when there is none.
			/// </summary>
			private string GetAnimaSpecialSkillCameraClip(int skillId)
			{
				string cameraClipName = string.Empty;
				
				var skillModuleView = BattleClient.Logic.SkillModuleUtil.FindSkillModuleView(skillId);
				if (skillModuleView == null) { return cameraClipName; }
				if (skillModuleView != null && skillModuleView.AnimaSpecialCameras != null && skillModuleView.AnimaSpecialCameras.Length > 0)
				{
					// 指定が有るため、指定に合わせる
					cameraClipName = skillModuleView.AnimaSpecialCameras[0];
				}

				return cameraClipName;
			}

			/// <summary>
			/// Errors outside a quest and failed continues are ignored; others go through
			/// ShowError.
			/// </summary>
			public void OnError(BattleServer.Shared.Message.ErrorMessage message)
			{
				// クエスト中以外はスキップ
				if (!this.ClientRoom.IsInQuest) { return; }

				// コンティニューのエラーは無視する
				if(message.errorType == BattleServer.Shared.Message.ErrorType.ContinueFailed){
					return;
				}

				this.owner.ShowError(message.errorType);
			}
			/// <summary>
			/// Outside a quest the room reconnects without asking; in a quest the player is asked
			/// first.
			/// </summary>
			public void OnDisconnect(bool timeout)
			{
				// クエスト中以外は再接続のみ行う
				if (!this.ClientRoom.IsInQuest) {
					CoroutineWrapper.BeginCoroutine(this.owner.Reconnect(), owner);
					return;
				}
				CoroutineWrapper.BeginCoroutine(this.owner.Disconnected(), owner);
			}

			/// <summary>
			/// Handles the server's wave start: clears the sync wait, caches the next wave's
			/// monsters, and either sets up the first wave or moves to a later one. Skills stay
			/// locked for the wait from the wave's camera settings (at least 5 s on the first wave)
			/// and are then unlocked.
			/// </summary>
			public void OnWaveStart()
			{
				owner.debugProcess = DebugProcess.WaveStart0;
				this.isWaveStart = true;

				//WaveSync待ちを解除
				if (!this.RemoveWaitActionKey("SyncArrivalMessage"))
				{
					View.Common.Animation.Indicator.Hide(View.Common.Animation.Indicator.Type.TransitionMiddle, true);
				}

				// Monsters of the next wave are cached now so they are loaded before that wave
				// begins.
				var nextMonsters = owner.departMessage.GetWaveMonsters(this.ClientRoom.WaveIndex + 1);
				foreach (var monster in nextMonsters)
				{
					owner.CacheMonster(monster);
					owner.CacheAdditionalMonster(monster.monster_level_id);
				}
				this.ClientRoom.PlayerBattleCharacter.OnSkillRelease += owner.OnSkillRelease;

				owner.debugProcess = DebugProcess.WaveStart1;
                // A wave with a "wait" key waits that many seconds plus 1.7, for example "2.3"
                // gives 4.0; without the key later waves unlock immediately.
                float battleStartWait = 0;
                var wave = ClientRoom.StageEnvironmentStatus.Waves[ClientRoom.WaveIndex];
                var camera = wave.camera;
                if (camera.ContainsKey("wait")){
                    float.TryParse(camera["wait"], out battleStartWait);
                    battleStartWait += 1.7f;        // ボスが入る時は、大抵のステージは1.7秒かかるため
                }
				// Later waves show the wave banner, move the camera and positions, rebuild views
				// and play the move-in action.
				if(ClientRoom.WaveIndex != 0)
				{
					WaveStartAnimation(ClientRoom.WaveIndex);
					owner.SetWaveText(ClientRoom.WaveIndex);

					owner.debugProcess = DebugProcess.WaveStart2;

					owner.QueueCameraAnim(owner.BaseCamera, true);
					owner.UpdatePlayerPositionFromCamera(this.ClientRoom.PartyBattleCharacters.Count);

					owner.debugProcess = DebugProcess.WaveStart3;
					owner.SyncQuestStateView(false);

					//アクションの反映
					owner.debugProcess = DebugProcess.WaveStart4;
					foreach (var ui in owner.playerViews)
					{
						if (ui.GetActor() == null) { continue; }
						ui.ChangeAvatarAction(App.View.Actor.ActorCommon.ActionType.BattleStartMove);
					}

				}
				else
				{
					// The first wave runs the one-time view setup, initial sync, start animation
					// and stage abilities.
					owner.debugProcess = DebugProcess.WaveStart5;
					owner.InitializeViewSetting();
					owner.SyncQuestStateView(true);

					QuestStartAnimation();
					
					// クエスト開始時のみ適用効果
					var stageAbilities = owner.stage.abilities;
					// Stage abilities are added once, at quest start, and each party member's
					// parameters and cast times are recalculated.
					if (stageAbilities != null)
					{
						foreach (var a in ClientRoom.PartyBattleCharacters)
						{
							a.AbilityCollection.AddStageAbility(stageAbilities);
							a.Model.UpdateParam(a.AbilityCollection);
							a.Model.CalculateStatusCastTime();
						}
					}
                    // The first wave always waits at least 5 s.
                    battleStartWait = Mathf.Max(battleStartWait, 5f);
				}

                if (battleStartWait > 0)
                {
                    // After the wait, skills unlock and the gauge resumes from the auto-attack
                    // wait.
                    this.WaitAction(battleStartWait, () =>
                    {
                        BattleServer.Shared.UnityWrap.DebugWrap.Log("#### " + battleStartWait);
                        this.owner.CanUseSkill = true;
                        this.owner.commandSlot.AutoAttackIcon.Pause = false;
                        if(ClientRoom.PlayerBattleCharacter != null){
                            this.owner.commandSlot.RechargeAutoAttack(ClientRoom.PlayerBattleCharacter.Model.AutoAttackWait);
                        }
                    });
                }
                else
                {
                    this.owner.commandSlot.AutoAttackIcon.Pause = false;
                    this.owner.commandSlot.RechargeAutoAttack(ClientRoom.PlayerBattleCharacter.Model.AutoAttackWait);
                    this.owner.CanUseSkill = true;
                }

				owner.debugProcess = DebugProcess.WaveStart6;
				// Re-checks the player's aim against the current members.
				if (this.ClientRoom.PlayerBattleCharacter != null)
				{
					this.ClientRoom.PlayerBattleCharacter.CheckTargetAiming(this.ClientRoom.AllBattleMembers);
				}

				owner.debugProcess = DebugProcess.WaveStart7;
				RechargeCommandSlot();

				// Fades the screen back in over 0.5 s.
				View.Common.CameraMask.FadeIn(0.5f);

				owner.debugProcess = DebugProcess.WaveStart8;
				owner.debugProcess = DebugProcess.Battle;
			}

			/// <summary>
			/// Brings the scene back in line with the server mid-wave: runs OnWaveStart if the wave
			/// had not started, then drops its timers, rebuilds views without an appear camera and
			/// unlocks skills at once. A job that changed since loading is shown as a connection
			/// error.
			/// </summary>
			public void OnWaveUpdate()
			{
				owner.debugProcess = DebugProcess.Battle;
				if (!isWaveStart)
				{
					OnWaveStart();
				}
				// Cancels timers queued by OnWaveStart, such as the delayed unlock, since
				// unlocking happens directly below.
				ClearAction();
				owner.SetWaveText(this.ClientRoom.WaveIndex);
				owner.SyncQuestStateView(false, null);
				this.ClientRoom.PlayerBattleCharacter.CheckTargetAiming(this.ClientRoom.AllBattleMembers);
				RechargeCommandSlot();
				owner.commandSlot.AutoAttackIcon.Pause = false;
				owner.commandSlot.RechargeAutoAttack(this.ClientRoom.PlayerBattleCharacter.Model.AutoAttackInterval);
				owner.CanUseSkill = true;
				View.Common.CameraMask.FadeIn(0.5f);


				// ジョブが変更されていたらエラーにする
				if (this.ClientRoom.PlayerUserStatus.status.job_id != Global.UserService.OwnUser.CurrentJob.job_id)
				{
					owner.ShowError(BattleServer.Shared.Message.ErrorType.ConnectionFailed);
				}
			}

			/// <summary>
			/// Runs the result sequence as not cleared and retired.
			/// </summary>
			public void OnRetired()
			{
				CoroutineWrapper.BeginCoroutine(this.QuestResult(false, true), owner);
			}

			/// <summary>
			/// Locks skills and pauses the gauge at wave end. A result for a wave other than the
			/// current one only fades out when more waves remain; otherwise the result animation
			/// waits until every monster is dead.
			/// </summary>
			public void OnWaveResult(BattleServer.Shared.Message.WaveResultMessage waveResultMessage)
			{
				owner.debugProcess = DebugProcess.WaveResult;
				this.isWaveStart = false;
				owner.CanUseSkill = false;
				owner.SkillCommandSelectDisable();
				// ウェーブ終了時はすぐにスキルを押せないようにする
				owner.commandSlot.RechargeAutoAttack(this.ClientRoom.PlayerBattleCharacter.Model.AutoAttackInterval);
				owner.commandSlot.AutoAttackIcon.Pause = true;

				if (this.ClientRoom.WaveIndex != waveResultMessage.WaveIndex)
				{
					if (this.ClientRoom.WaveIndex + 1 < this.ClientRoom.StageEnvironmentStatus.Waves.Length)
					{
						View.Common.CameraMask.FadeOut(0.5f);
					}
					return;
				}

				// Wave index and job are captured now, before the wait, for the delayed animation.
				int waveIndex = this.ClientRoom.WaveIndex;
				var jobModel = Global.UserService.OwnUser.CurrentJob;
				CoroutineWrapper.BeginCoroutine(owner.WaitForMonsterDead(() =>
				{
					this.WaveResultAnimation(waveIndex, waveResultMessage, jobModel);
				}), owner);
			}

			/// <summary>
			/// Disables the menu button and starts the result sequence.
			/// </summary>
			public void OnQuestResult(bool isCleared)
			{
				if (this.owner.battleMenuDialog != null)
				{
					this.owner.battleMenuDialog.enabledMenuButton = false;
				}
				{
					CoroutineWrapper.BeginCoroutine(this.QuestResult(isCleared, false));
				}
			}

			//多重ボス追加
			public void OnQuestAllDead(float timeLimit)
			{
				//タイムリミットが指定されていればタイムリミット付きのコンティニューが出る
				if (timeLimit > 0)
				{
					// Only a positive time limit opens the timed continue prompt.
					this.owner.ContinueCountDownStart(timeLimit);
				}
			}

			//多重ボス追加
			public void OnQuestRevive(int userId)
			{
				// Any revive closes the countdown and prompt.
				this.owner.ContinueCountDownStop();
				this.owner.battleContinueView.Hide();
			}

			/// <summary>
			/// Fetches the quest reward (or the tutorial reward, which also completes the
			/// tutorial), refreshes user, world and treasure box data, and yields a QuestResult as
			/// its last value, which QuestClearAnimation reads from enumerator.Current.
			/// </summary>
			private IEnumerator RequestReward(int stageId, int questId, bool isRetired)
			{
				BattleServer.Shared.Message.FeatureQuestResult feature = null;
				int job_id = 0;

				//経験値確認用
				bool subJobIsKansuto = Global.UserService.OwnUser.SubJobIsKansuto;

				// When SubJobIsKansuto is set, experience is tracked on the sub job instead of the
				// current job.
				App.Model.JobModel currentJob = subJobIsKansuto ? Global.UserService.OwnUser.SubCurrentJob : Global.UserService.OwnUser.CurrentJob;
				// Experience before the reward, used to find the starting job level.
				int startJobExp = currentJob.exp;

				BattleServer.Shared.Message.QuestReward reward;
				if (!App.Util.TutorialManager.Instance.BattleTutorialEnabled)
				{
					var questService = new App.Service.QuestService();
					yield return CoroutineWrapper.BeginCoroutine(questService.RequestReward(questId), owner);
					reward = questService.rewards;
					feature = questService.feature;
					// Outside the tutorial, the job id comes from the reward.
					job_id = questService.rewards.job_id;
				}
				else
				{
					// チュートリアル中ならチュートリアル終了
					App.Util.TutorialManager.Instance.CompleteCurrentTutorial();

					// In the tutorial, the reward is requested for the completed progress ids and
					// the user's current job id is used.
					var questService = new App.Service.TutorialService();
					var progressIds = App.Service.HttpProgress.CompletedProgressIds;
					yield return CoroutineWrapper.BeginCoroutine(questService.RequestReward(progressIds), owner);
					reward = questService.rewards;
					job_id = Global.UserService.OwnUser.job_id;
				}
				// Own user is refreshed so the job level after the reward can be read.
				yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true), owner);
				yield return CoroutineWrapper.BeginCoroutine(Global.QuestService.RequestAllWorlds(), owner);
				// Treasure boxes are refreshed only when the reward includes a chest.
				if (reward.chest_id > 0)
				{
					yield return CoroutineWrapper.BeginCoroutine(Global.TreasureboxService.RequestTreasureboxList(), owner);
				}

				Global.UserService.SetJobPushTags();

				// In closed mode a finished, not retired, quest sets the player's lobby status.
				if (this.ClientRoom.Mode == BattleServer.Shared.Model.QuestMode.closed && !isRetired)
				{
					this.ClientRoom.ChangePlayerLobbyStatus();
				}

				//クエスト終了時のレベルを取得
				currentJob = subJobIsKansuto ? Global.UserService.OwnUser.SubCurrentJob : Global.UserService.OwnUser.CurrentJob;
				// Level after the reward.
				int nextJoblevel = currentJob.level;

				//サブジョブを使用していればそのJobLevelを使用する
				App.Model.Master.JobLevel startJobLevel = BattleServer.Shared.Logic.ArrayMasterCacher<BattleServer.Shared.Logic.JobLevelCacher, App.Model.Master.JobLevel>.Instance().FindFromJobIdAndExp(currentJob.job_id, startJobExp);

				// Players from this battle who could receive friend requests are included in the
				// result.
				var requestUsers = SelectRequestUserList(this.ClientRoom.Users.Values.ToArray());
				var result = new QuestResult(stageId, questId, reward, startJobLevel.jobLevel, nextJoblevel, requestUsers, feature, job_id);

				yield return result;
			}

			/// <summary>
			/// Marks the quest ended, sends the victory chat and waits for monsters to die (or up
			/// to 3 s for actions to end), then starts the reward request in parallel with the
			/// ending animation.
			/// </summary>
			private IEnumerator QuestResult(bool isCleared, bool isRetired)
			{
				this.owner.debugProcess = DebugProcess.QuestResult;
				this.owner.isQuestEnd = true;
				this.owner.UpdateBattleMenuEnabled();

				if (isCleared)
				{
					if (owner.isBossStage)
					{
						owner.SendAutoChatMessage(App.Model.AutoTalkType.battle_defeat_boss);
					}
					else
					{
						owner.SendAutoChatMessage(App.Model.AutoTalkType.battle_win);
					}
					// モンスター削除
					yield return CoroutineWrapper.BeginCoroutine(owner.WaitForMonsterDead(null), owner);
				}
				else
				{
					// On a loss, waits for all characters' actions to end, with a 3 s limit.
					yield return CoroutineWrapper.BeginCoroutine(BattleClient.Logic.SkillModuleUtil.WaitAllCharactersActionEnd(null, 3f), owner);
				}

				// The enumerator is kept so QuestClearAnimation can read the QuestResult it yields
				// last.
				System.Collections.IEnumerator enumerator = this.RequestReward(this.ClientRoom.StageId, this.ClientRoom.QuestID, isRetired);
				UnityEngine.Coroutine coroutine = CoroutineWrapper.BeginCoroutine(enumerator, owner);

				if (isCleared)
				{
					// A last wave with an appear camera waits 4.5 s instead of 2.5 s, then 2.5 s
					// more in both cases.
					if (string.IsNullOrEmpty(owner.GetAppearMotionIdFromWave(this.ClientRoom.StageEnvironmentStatus.Waves.Length - 1)))
					{
						yield return new UnityEngine.WaitForSeconds(2.5f);
					}
					else
					{
						yield return new UnityEngine.WaitForSeconds(4.5f);
					}

					yield return new UnityEngine.WaitForSeconds(2.5f);

					SySingleton<App.Util.TickerManager>.Instance.HideTicker();

					// Waits until no dialog is open before showing the clear animation.
					while (Global.SceneManager.DialogIsActive())
					{
						// ダイアログが終わるまで待機
						yield return 0;
					}

					CoroutineWrapper.BeginCoroutine(this.QuestClearAnimation(coroutine, enumerator), owner);
				}
				else
				{
					// Losses and retirements go to the game over animation.
					CoroutineWrapper.BeginCoroutine(this.GameOverAnimation(coroutine, isRetired), owner);
				}
			}
			/// <summary>
			/// Any skill other than the local auto-attack recharges the whole command slot.
			/// </summary>
			public void OnSkillUseResult(BattleClient.Logic.BattleCharacter battleCharacter, BattleClient.Logic.BattleSkill battleSkill)
			{
				if (battleCharacter == this.ClientRoom.PlayerBattleCharacter &&
					battleCharacter.AttackSkill != battleSkill)
				{
					//オートアタック以外で使った場合はコマンドスロットを再チャージする
					RechargeCommandSlot();
				}
			}

			/// <summary>
			/// Restarts every non-null slot's recharge with the player's recharge wait and that
			/// skill's cool wait.
			/// </summary>
			private void RechargeCommandSlot()
			{
				var player = ClientRoom.PlayerBattleCharacter;

				for (int i = 0; i < player.SkillList.Count; i++)
				{
					if (player.SkillList[i] == null) { continue; }
					owner.commandSlot.Recharge(player.GetRechargeWait(), player.SkillList[i].Model.CoolWait, i);
				}
			}
			public void OnReceiveChatMessage(BattleServer.Shared.Message.ChatMessage chat)
			{
				// Chat from users without a player view is ignored.
				var player = System.Array.Find(owner.playerViews, (a) => a.userId == chat.userID);
				if (player == null) { return; }

				// メッセージ表示
				if (!string.IsNullOrEmpty(chat.message))
				{
					player.AddChatMessage(chat.message, 4f);
				}
				
				// 入力中プレイヤーアイコン表示
				player.ChatInputIconVisible(chat.isInputStart);
			}

			/// <summary>
			/// Updates the matching view after a max-parameter change: player views for group 0,
			/// monster views otherwise, matched by user id.
			/// </summary>
			public void OnMaxParamUpdate(BattleClient.Logic.BattleCharacter bc)
			{
				if (bc == null) return;

				if (bc.Model.GroupID == 0)
				{
					var playerChara = owner.playerViews.First(a => a.GetBattleCharacter() != null && a.GetBattleCharacter().Model.Param.UserID == bc.Model.Param.UserID);
					if (playerChara != null)
					{
						playerChara.UpdateCharacter(bc);
					}
				}
				else
				{
					var monsterChara = owner.monsterViews.First(a => a.GetBattleCharacter() != null && a.GetBattleCharacter().Model.Param.UserID == bc.Model.Param.UserID);
					monsterChara.UpdateMaxParams(bc);
				}
			}

			/// <summary>
			/// Copies the template under the same parent with the same transform and activates the
			/// copy, leaving the template as it is; a null template gives null.
			/// </summary>
			private GameObject CloneAndActivate(GameObject originalObject)
			{
				if (originalObject != null)
				{
					GameObject obj = GameObject.Instantiate(originalObject) as GameObject;
					obj.transform.parent =				originalObject.transform.parent;
					obj.transform.position =			originalObject.transform.position;
					obj.transform.rotation =			originalObject.transform.rotation;
					obj.transform.localScale =			originalObject.transform.localScale;
					obj.SetActive(true);
					return obj;
				}
				return null;
			}

			/// <summary>
			/// Boss banners play the boss sound, others the ready sound.
			/// </summary>
			private GameObject ShowWaveStartAnimationWithSE(GameObject originalObject, bool isBoss = false)
			{
				if (isBoss)
				{
					Sy.Util.SyAudio.PlaySystemSE("sys_wave_move_boss");
				}
				else
				{
					Sy.Util.SyAudio.PlaySystemSE("sys_ready");
				}
				return CloneAndActivate(originalObject);
			}

			/// <summary>
			/// Starts the normal BGM and wave 0's base camera, sets the banner to 1 of N with the
			/// stage's text, and shows it with the start chat 1.6 s later.
			/// </summary>
			private void QuestStartAnimation()
			{
				Sy.Util.SyAudio.PlayBGM(this.ClientRoom.StageEnvironmentStatus.NormalBGM, true);

				string baseCameraClipName = this.ClientRoom.StageEnvironmentStatus.Waves[0].camera["base"];
				owner.StartCameraAnim(baseCameraClipName, true);
				owner.battleStart.SetWaveCount(1, this.ClientRoom.StageEnvironmentStatus.Waves.Length, owner.stage.BattleTelopText);
				WaitAction(1.6f, () =>
				{
					ShowWaveStartAnimationWithSE(owner.battleStart.gameObject);
					owner.SendAutoChatMessage(App.Model.AutoTalkType.battlestart_fastwave);
				});
			}

			/// <summary>
			/// Before the last wave, timers do: 2.0 s rewards, 3.5 s transition camera and move
			/// action, 4.0 s fade out, 4.5 s GC; each checks the wave index so a timer firing after
			/// the next wave began does nothing. Arrival is sent after 5 s and loading. After the
			/// last wave only level-ups are applied.
			/// </summary>
			private void WaveResultAnimation(int waveIndex, BattleServer.Shared.Message.WaveResultMessage waveResultMessage, App.Model.JobModel jobModel)
			{
				owner.debugProcess = DebugProcess.WaveMove;

				if (waveIndex < this.ClientRoom.StageEnvironmentStatus.Waves.Length - 1)
				{
					this.WaitAction(3.5f, () =>
					{
						if (this.ClientRoom.WaveIndex != waveIndex) { return; }

						{
							Sy.Util.SyAudio.PlaySystemSE("sys_wave_move");
							owner.StartTransitionCameraAnim();
						}
						foreach (var ui in owner.playerViews)
						{
							ui.ChangeAvatarAction(App.View.Actor.ActorCommon.ActionType.BattleNextWave);
						}
					});

					this.WaitAction(4.0f, () =>
					{
						if (this.ClientRoom.WaveIndex != waveIndex) { return; }
						View.Common.CameraMask.FadeOut(0.5f);
					});
					this.WaitAction(4.5f, () =>
					{
						if (this.ClientRoom.WaveIndex != waveIndex) { return; }
						System.GC.Collect();
					});
					this.WaitAction(2f, () =>
					{
						this.ClientRoom.PartyBattleCharacters.ForEach(character =>
						{
							string userid = character.Model.Param.UserID.ToString();

							if (waveResultMessage.rewards.ContainsKey(userid))
							{
								var reward = waveResultMessage.rewards[userid];
								// Level-up and healing only apply while still on the same wave,
								// but the MP display below updates either way.
								if (this.ClientRoom.WaveIndex == waveIndex)
								{
									if (reward.level_up > 0)
									{
										character.SendEvent(null, BattleClient.Logic.Event.CharacterEvent.OnLevelUp, reward.level_up);
										owner.FindUIFromCharacter(character.Model.Param.UserID).UpdateCharacter(character);
										Sy.Util.SyAudio.PlayJingle("lv_up");
										if (character.Model.Param.UserID != Global.UserService.OwnUser.uid)
										{
											owner.SendAutoChatMessage(App.Model.AutoTalkType.battle_levelup);

										}
									}
									bool isPlayer = character == this.ClientRoom.PlayerBattleCharacter;

									// HP, MPの更新を行うのが Heal のシーケンス（または HealMP）
									if (reward.heal_hp > 0)
									{
										// Heals add to current HP, for example 120 HP and heal_hp
										// 30 sets 150.
										character.ChangeHP(character.Model.Param.Hp + reward.heal_hp, waveResultMessage.UpdateTicks);
										character.SendEvent(null, BattleClient.Logic.Event.CharacterEvent.OnHeal,
											new BattleServer.Shared.Model.BattleDamageParam(reward.heal_hp, character.Model.Param.Hp, isPlayer, isPlayer, false, BattleServer.Shared.Model.DamageCommandType.HealthHeal));
									}
									if (reward.heal_mp > 0)
									{
										character.ChangeMP(character.Model.Param.Mp + reward.heal_mp, waveResultMessage.UpdateTicks);
										character.SendEvent(null, BattleClient.Logic.Event.CharacterEvent.OnHealMP,
											new BattleServer.Shared.Model.BattleDamageParam(reward.heal_mp, character.Model.Param.Mp, isPlayer, isPlayer, false, BattleServer.Shared.Model.DamageCommandType.MagicHeal));
									}

									if (reward.heal_hp > 0 || reward.heal_mp > 0)
									{
										Sy.Util.SyAudio.PlaySystemSE("sys_wave_move_hpmp");
									}
								}

								if (character == this.ClientRoom.PlayerBattleCharacter)
								{
									owner.commandSlot.SetMP(character.Model.Param.Mp);
								}
							}
						});
					});

					// Arrival is requested only if the wave has not moved on.
					if (this.ClientRoom.WaveIndex == waveIndex)
					{
						//指定した時間後にArrivalできるようにする
						CoroutineWrapper.BeginCoroutine(this.ArrivalRequestWait(5f), owner);
						// Outside closed mode, a sync message appears if the next wave has not
						// started within 7 s.
						if (this.owner.stage.mode != BattleServer.Shared.Model.QuestMode.closed)
						{
							//もし7秒以内に来なかったらSyncメッセージを表示する
							this.WaitActionKey("SyncArrivalMessage", 7f, () =>
							{
								View.Common.Animation.Indicator.Show(View.Common.Animation.Indicator.Type.TransitionMiddle, Localization.Get("BattleWaveSyncMessage"));
							});
						}
					}
				}
				else
				{
					this.ClientRoom.PartyBattleCharacters.ForEach(character =>
					{
						string userid = character.Model.Param.UserID.ToString();

						if (waveResultMessage.rewards.ContainsKey(userid))
						{
							var reward = waveResultMessage.rewards[userid];
							if (reward.level_up > 0)
							{
								character.SendEvent(null, BattleClient.Logic.Event.CharacterEvent.OnLevelUp, reward.level_up);
								owner.FindUIFromCharacter(character.Model.Param.UserID).UpdateCharacter(character);
								Sy.Util.SyAudio.PlayJingle("lv_up");
							}
						}
					});
				}
			}

			/// <summary>
			/// Waits the given time and any pending loads before telling the room this client has
			/// arrived.
			/// </summary>
			private IEnumerator ArrivalRequestWait(float waitTime)
			{
				yield return new WaitForSeconds(waitTime);
				//ロードが終了していないと待たされる。
				yield return CoroutineWrapper.BeginCoroutine(Sy.Util.SyResources.WaitForLoadEnd(), owner);
				this.ClientRoom.Arrival();
			}

			/// <summary>
			/// Closes menus, plays poses and a victory voice, the result BGM and victory camera,
			/// then waits 2 s and for the reward coroutine before opening the result screen with
			/// the reward, user, chests and draw flag.
			/// </summary>
			private IEnumerator QuestClearAnimation(UnityEngine.Coroutine coroutine, System.Collections.IEnumerator enumerator)
			{
				owner.CloseMenuWithoutChat();
				owner.battleMenuDialog.enabledMenuButton = false;

				foreach (var ui in owner.playerViews)
				{
					if (ui.GetBattleCharacter() == null) { continue; }

					// Weakness display is turned off on every bound player actor.
					ui.GetActor().SetWeakness(false, false);
					if (!ui.GetBattleCharacter().Model.IsDead())
					{
						// Each living player strikes the pose after a random delay of up to 1 s.
						CoroutineWrapper.BeginCoroutine(ui.DelayChangeAvatarAction(UnityEngine.Random.value * 1.0f, App.View.Actor.ActorCommon.ActionType.Pose), owner);
					}
				}

				if (lastAttacker != null && !string.IsNullOrEmpty(this.lastAttacker.Model.Param.VoiceId))
				{
					View.Quest.QuestProcessViewBase UI = null;
					// Picks a voice among living party members that are not IsPlayer: the first
					// candidate is taken, each later one replaces it with 50% chance; with none,
					// the last attacker speaks.
					foreach (var character in this.ClientRoom.PartyBattleCharacters)
					{
						if (!character.IsPlayer && !character.Model.IsDead())
						{
							if (UI == null || UnityEngine.Random.value < 0.5f)
							{
								UI = owner.FindUIFromCharacter(character.Model.Param.UserID);
							}
						}
					}
					if (UI == null)
					{
						UI = owner.FindUIFromCharacter(this.lastAttacker.Model.Param.UserID);
					}
					if (UI != null)
					{
						UI.PlayCV("0090", "0370", "0410", "0510");
					}
				}

				Sy.Util.SyAudio.PlayBGM("result", true);
				owner.StartPlayerCameraAnim("omc_win_001");
				yield return new WaitForSeconds(2f);
				// Waits for the reward request, whose last yielded value is the QuestResult.
				yield return coroutine;

				QuestResult result = enumerator.Current as QuestResult;
				var callback = new System.Action<ControllerBase>(this.CallbackQuestResult);
				var user = Global.UserService.OwnUser;
				var req = ControllerRequest.Create(
					"result", result,
					"user", user,
					"callback", callback,
					"chests", owner.treasureChestListView,
                    "is_draw", owner.isRaidBossEscape
				);

				// The result screen calls CallbackQuestResult when it is done.
				owner.questResultController.Reload(req, true);
			}
			/// <summary>
			/// Hides the result screen and leaves the scene as not retired.
			/// </summary>
			private void CallbackQuestResult(ControllerBase controller)
			{
				controller.gameObject.SetActive(false);
                owner.ExitScene(false);
			}

			/// <summary>
			/// Blocks touches, plays the lose jingle, waits for the reward request, then leaves the
			/// scene.
			/// </summary>
			private IEnumerator GameOverAnimation(UnityEngine.Coroutine coroutine, bool isRetired)
			{
				View.Common.CameraMask.touchEnabled = false;
				Sy.Util.SyAudio.PlayJingle("jingle_lose");

				yield return coroutine;
				owner.ExitScene(isRetired);
			}

			/// <summary>
			/// Locks skills, then shows the boss banner with boss BGM and sets isBossStage for boss
			/// waves, or a "wave n of m" banner otherwise.
			/// </summary>
			private void WaveStartAnimation(int waveIndex)
			{
				owner.CanUseSkill = false;

				if (this.ClientRoom.StageEnvironmentStatus.Waves[waveIndex].is_boss)
				{
					Sy.Util.SyAudio.PlayBGM(this.ClientRoom.StageEnvironmentStatus.BossBGM, true);

					ShowWaveStartAnimationWithSE(owner.bossAppear, true);
					owner.isBossStage = true;	// ボスステージフラグを立てる
				}
				else
				{
					// Zero-based index 1 of 3 waves shows as 2/3.
					int waveCount = this.ClientRoom.WaveIndex + 1;
					int maxWaveCount = this.ClientRoom.StageEnvironmentStatus.Waves.Length;
					BattleServer.Shared.UnityWrap.DebugWrap.Log(string.Format("WaveCount: {0} / {1}", waveCount, maxWaveCount));
					owner.waveCount.SetWaveCount(waveCount, maxWaveCount, string.Empty);
					ShowWaveStartAnimationWithSE(owner.waveCount.gameObject);
				}
			}
		}
	}
}
