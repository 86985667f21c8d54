/*
 * Runs app startup as static coroutines. Setting does one-time SDK and service setup and installs
 * the shared HTTP response handler. Initialize then starts InitializeRoutine, which authorizes the
 * device, gets the terms agreed, prepares the asset bundle lists, and runs the asset and network
 * loaders side by side. The loaders report through static flags and progress fields, which the
 * routine polls every frame to drive the loading indicator. The network loader waits for
 * MasterAssetService before it fetches master data. Because all state is static, InitializeFields
 * must run before a fresh start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using App.Controller;
using App.Controller.IndicatorDownload;
using App.View.Common.Animation;
using Sy;
using Sy.Util;
using App.Service;
using App.Model;
using App.Model.MasterAssets;
using App.Util;
using App.View.Scenario;
using SRDebugger;
using App.View.Common;
using App.Service.SollevikBridge;
using BattleServer.Shared.UnityWrap;
using Sollevik;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

namespace App
{
	/// <summary>
	/// Static only; every field below lives for the whole process and is shared by every coroutine
	/// in this class.
	/// </summary>
	public class AppInitialize
	{
		/// <summary>
		/// PlayerPrefs key that is set to true once a first full start finishes. While it is unset,
		/// the routine takes the initial-download path, which adds table downloads, the friend and
		/// chat requests, and a wait for the download animation.
		/// </summary>
		public const string InitialDownloadString = "initialDownload";

		/// <summary>
		/// Initialize starts the routine only from None. Processing makes repeat calls return null.
		/// Complete is the only state in which Initialized reads true.
		/// </summary>
		private enum InitializeStatus
		{
			None,
			Processing,
			Complete
		}

		/// <summary>
		/// Divisor for SendWWW.Instance.progress in the indicator formula. For example, a progress
		/// of 10 adds 0.5 * 10 / 25 = 0.2.
		/// </summary>
		private const int NetworkCountMax = 25;

		/// <summary>
		/// Passed to the error dialog only for errors other than 401 and timeout.
		/// CoroutineHttpResponseSequence clears it at the end of every response, so it covers only
		/// the next handled response.
		/// </summary>
		public static Func<IEnumerator> OnErrorButton = null;

		private static bool _initializedSetting = false;
		/// <summary>
		/// True while InitializeRoutine runs. A second instance of the routine polls it and ends
		/// instead of repeating the work.
		/// </summary>
		private static bool _isInitializeRoutine = false;
		/// <summary>
		/// Completion flags of the two loaders. The progress loop in InitializeRoutine exits only
		/// when both are true.
		/// </summary>
		private static bool _initializeAssetsBundleStatus = false;
		private static bool _initializeNetworkStatus = false;
		/// <summary>
		/// Grows by 0.04 per step of InitializeNetworkEnumrator and is weighted 0.5 in the
		/// indicator progress.
		/// </summary>
		private static float _initializeNetworkProgress = 0;
		private static bool _isInitialDownload = false;
		/// <summary>
		/// Seconds measured with realtimeSinceStartup; they are used only in the timing reports.
		/// </summary>
		private static float _initializeNetworkDuration = 0;
		private static float _initializeAssetDuration = 0;
		private static InitializeStatus initializeStatus = InitializeStatus.None;

		/// <summary>
		/// InitializeFields does not clear this flag, so platform.Init runs at most once per
		/// process even when Setting runs again after a reset.
		/// </summary>
		private static bool _initializeSollevikSDK = false;

		/// <summary>
		/// Resets static state for a fresh start. Setting is marked as not done, and the session,
		/// certificate and progress are cleared.
		/// </summary>
		public static void InitializeFields()
		{
			// A null session makes CheckBridgeSession authorize the device again when it is next
			// needed.
			Global.bridgeSession = null;
			SyCert.InitializeFields();

			// Returning to None lets a later Initialize call start InitializeRoutine again.
			initializeStatus = InitializeStatus.None;
			_initializedSetting = false;
			_isInitializeRoutine = false;
			_initializeAssetsBundleStatus = false;
			_initializeNetworkStatus = false;
			_isInitialDownload = false;
			_initializeNetworkDuration = 0;
			_initializeAssetDuration = 0;

			TutorialManager.Instance.InitCurrentTutorial();
			HttpProgress.InitProgressIds();
			AssetService.DownloadProgress = 0f;
			AssetService.TableDownloadProgress = 0f;

			_initializeNetworkProgress = 0;

			CameraMask.isTutorial = false;
			CameraMask.touchEnabled = true;
			
			// Resets MasterAssetService, whose Initialized flag the network loader waits on.
			MasterAssetService.Reset();
		}

		public static bool Initialized
		{
			get { return initializeStatus == InitializeStatus.Complete; }
			// Setting false returns to None so initialization can run again. Setting true marks
			// Complete without running the routine.
			set { initializeStatus = value ? InitializeStatus.Complete : InitializeStatus.None; }
		}

		/// <summary>
		/// Runs once per start. Later calls return immediately until InitializeFields.
		/// </summary>
		public static IEnumerator Setting()
		{
			if (!_initializedSetting)
			{
				// The flag is set before the first yield, so a second call made while
				// SyInitialize.Initialize is still running returns at once instead of waiting for
				// it.
				_initializedSetting = true;
				// Httpリクエスト共通部分
				HttpClient.CoroutineCommonResponseSequence = CoroutineHttpResponseSequence;

				// SyInitialize
				SyAudio.Create();
				yield return SyInitialize.Initialize();

				SySingleton<AppErrorHandler>.GetInstance();
				SySingleton<AppSleepHandler>.GetInstance();

				// Cloud
				SyICloudManager.Initialize();

				var platform = Sollevik.Service.GetService<IPlatform>();
				// Guarded by its own flag, so a repeat Setting after InitializeFields skips
				// platform.Init.
				if (!_initializeSollevikSDK)
				{
					DebugWrap.Log("platform.Init called");
					platform.Init();
					_initializeSollevikSDK = true;
				}

				SyResources.InitializeService();
			}
		}

		public static YieldInstruction Initialize()
		{
			// Returns null when the routine is running or done, so a caller yielding on it resumes
			// next frame and does not wait for completion.
			if (initializeStatus != InitializeStatus.None)
			{
				return null;
			}

			initializeStatus = InitializeStatus.Processing;

			// Global.Initialize runs synchronously before the routine, so its state exists before
			// the first yield.
			Global.Initialize();

			return CoroutineWrapper.BeginCoroutine(InitializeRoutine());
		}

		/// <summary>
		/// Neither starter resets the completion flags. InitializeRoutine clears them before it
		/// calls these.
		/// </summary>
		public static YieldInstruction InitializeAssetsBundle()
		{
			return CoroutineWrapper.BeginCoroutine(InitializeAssetBundleEnumrator());
		}

		public static YieldInstruction InitializeNetwork()
		{
			return CoroutineWrapper.BeginCoroutine(InitializeNetworkEnumrator());
		}

		/// <summary>
		/// Loads client assets in strict sequence. It waits for the cache, downloads tables only on
		/// a first download with real bundles, then loads the common bundle, master assets, icon
		/// atlases, the skill object list, the language dictionary and the scenario view. Each step
		/// is yielded before the next starts. At the end it sets _initializeAssetsBundleStatus and
		/// records its total duration.
		/// </summary>
		private static IEnumerator InitializeAssetBundleEnumrator()
		{
			float dlWaitCache = 0;
			float dlLoadTable = 0;
			float dlLoadCommon = 0;
			float dlMasterAsset = 0;
			float dlArtifact = 0;
			float dlItem = 0;
			float dlSkill = 0;
			float dlStage = 0;
			float dlSkillObject = 0;
			float dlTotal = 0;
			var startTime = UnityEngine.Time.realtimeSinceStartup;
			var dlStartTime = UnityEngine.Time.realtimeSinceStartup;
			yield return SySingleton<SyResources>.Instance.WaitCacheing();
			dlWaitCache = UnityEngine.Time.realtimeSinceStartup - dlStartTime;

			// Tables are downloaded only on a first start with real bundles. With the emulator, or
			// on later starts, this step is skipped and dlLoadTable stays 0.
			if (_isInitialDownload && SyResources.UseAssetBundle)
			{
				dlStartTime = UnityEngine.Time.realtimeSinceStartup;
				yield return SySingleton<SyResources>.Instance.DownloadTables(StringTable.GetLoading());
				dlLoadTable = UnityEngine.Time.realtimeSinceStartup - dlStartTime;
			}

			dlStartTime = UnityEngine.Time.realtimeSinceStartup;
			yield return SySingleton<SyResources>.Instance.DownloadCommon();
			dlLoadCommon = UnityEngine.Time.realtimeSinceStartup - dlStartTime;

			dlStartTime = UnityEngine.Time.realtimeSinceStartup;
			// InitializeNetworkEnumrator polls MasterAssetService.Initialized, so the network
			// loader is held until this step finishes.
			yield return CoroutineWrapper.BeginCoroutine(MasterAssetService.Initialize());
			dlMasterAsset = UnityEngine.Time.realtimeSinceStartup - dlStartTime;

			dlStartTime = UnityEngine.Time.realtimeSinceStartup;

			// Each atlas list is delivered through a callback that stores it on the matching
			// model.
			yield return CoroutineWrapper.BeginCoroutine(IconAtlasList.LoadAtlasList(Model.Master.Artifact.iconAtlasListPath, a => Model.Master.Artifact.SetAtlasList(a)));

			var dlEndTime = UnityEngine.Time.realtimeSinceStartup;
			dlMasterAsset = dlEndTime - dlStartTime;
			dlStartTime = dlEndTime;
			// A single atlas list is shared: the item list is set on both Item and Rune.
			yield return CoroutineWrapper.BeginCoroutine(IconAtlasList.LoadAtlasList(Model.Master.Item.iconAtlasListPath, a =>
			{
				Model.Master.Item.SetAtlasList(a);
				Model.Master.Rune.SetAtlasList(a);
			}));
			dlEndTime = UnityEngine.Time.realtimeSinceStartup;
			dlMasterAsset = dlEndTime - dlStartTime;
			dlStartTime = dlEndTime;

			yield return CoroutineWrapper.BeginCoroutine(IconAtlasList.LoadAtlasList(Model.Avatar.iconAtlasListPath, a => Model.Avatar.SetAtlasList(a)));
			dlEndTime = UnityEngine.Time.realtimeSinceStartup;
			dlMasterAsset = dlEndTime - dlStartTime;
			dlStartTime = dlEndTime;

			yield return CoroutineWrapper.BeginCoroutine(IconAtlasList.LoadAtlasList(Model.Master.Skill.iconAtlasListPath, a => Model.Master.Skill.SetAtlasList(a)));
			dlEndTime = UnityEngine.Time.realtimeSinceStartup;
			dlMasterAsset = dlEndTime - dlStartTime;
			dlStartTime = dlEndTime;

			yield return CoroutineWrapper.BeginCoroutine(IconAtlasList.LoadAtlasList(Model.Master.Stage.iconAtlasListPath, a => Model.Master.Stage.SetAtlasList(a)));
			dlEndTime = UnityEngine.Time.realtimeSinceStartup;
			dlMasterAsset = dlEndTime - dlStartTime;
			dlStartTime = dlEndTime;

			// The callback receives an instantiated copy of the loaded asset, or null if the `as`
			// cast fails.
			yield return CoroutineWrapper.BeginCoroutine(LoadSkillObjectList(Model.Master.Skill.skillObjectListPath, list => SkillObjectList.SetList(list)));
			dlEndTime = UnityEngine.Time.realtimeSinceStartup;
			dlMasterAsset = dlEndTime - dlStartTime;
			dlStartTime = dlEndTime;

			yield return CoroutineWrapper.BeginCoroutine(LoadLanguageDictionaryAsset(Localization.masterLanguageDirectoryPath, d => Localization.Add(d)));
			dlMasterAsset = UnityEngine.Time.realtimeSinceStartup - dlStartTime;

			dlEndTime = UnityEngine.Time.realtimeSinceStartup;
			dlMasterAsset = UnityEngine.Time.realtimeSinceStartup - dlStartTime;
			dlStartTime = dlEndTime;

            // Creates the scenario view only if Global.ScenarioManager is still null.
            yield return CoroutineWrapper.BeginCoroutine(LoadScenarioView());
            dlMasterAsset = UnityEngine.Time.realtimeSinceStartup - dlStartTime;

			// Set only after every load above has been yielded, which lets the progress loop in
			// InitializeRoutine stop waiting on assets.
			_initializeAssetsBundleStatus = true;

			_initializeAssetDuration = UnityEngine.Time.realtimeSinceStartup - startTime;
			dlTotal = _initializeAssetDuration;

			// Builds a timing summary, prefixed with user info from SRDebugger, and posts it
			// through SRDebugger.SlackUtil.
			string dlStr =
				SRDebugger.UserInfomation.BuildUserInfo() + "\n" +
				"InitializeAssetBundleEnumrator Total : " + dlTotal + "\n" +
				"WaitCache : " + dlWaitCache + "\n" +
				"DownLoadTable : " + dlLoadTable + "\n" +
				"DownLoadCommon : " + dlLoadCommon + "\n" +
				"MasterAssetService : " + dlMasterAsset + "\n" +
				"ArtifactIcon : " + dlArtifact + "\n" +
				"ItemIcom : " + dlItem + "\n" +
				"SkillIcon : " + dlSkill + "\n" +
				"StageIcon : " + dlStage + "\n" +
				"SkillObject : " + dlSkillObject;

			// スラックへ送信
			SRDebugger.SlackUtil.Get("YOUR_SLACK_BOT_TOKEN", null).PostMessage(dlStr, "#assetbundle");
		}

		/// <summary>
		/// Fetches server data once the device session exists. It certifies if needed, sets the
		/// master API version, waits for master assets, and runs every master request in turn. It
		/// then fills the shared master caches, loads the user and worlds, sets up push, retires
		/// any open quest, and configures the battle server endpoint. Progress grows by 0.04 for
		/// each of the N master paths plus five fixed steps. For example, 20 paths give (20 + 5) *
		/// 0.04 = 1.0.
		/// </summary>
		private static IEnumerator InitializeNetworkEnumrator()
		{
			var delta = 0.04f;
			var startTime = UnityEngine.Time.realtimeSinceStartup;
			// Uses Global.bridgeSession.SessionId, which is set by the device authorization that
			// InitializeRoutine does first.
			if (!SyCert.IsLogined())
			{
				yield return CoroutineWrapper.BeginCoroutine(Cert(Global.bridgeSession.SessionId));
			}

			_initializeNetworkProgress += delta;

			_initializeNetworkProgress += delta;

			// The API version is set before any master request below is sent.
			HttpClient.SetClientMasterApiVersion(HttpClient.GetNextClientMasterApiVersion());

			_initializeNetworkProgress += delta;

			// Polls each frame until the asset loader's MasterAssetService step has finished.
			while (!MasterAssetService.Initialized)
			{
				yield return new WaitForEndOfFrame();
			}

			// Select is lazy, so each method is resolved and run one at a time. Progress moves
			// after each request completes.
			foreach (var method in MasterService.AllUrlPath.Select(path => Global.MasterService.GetMethodFromPath(path)))
			{
				yield return CoroutineWrapper.BeginCoroutine(method());
				_initializeNetworkProgress += delta;
			}

			// Each cache gets a dictionary keyed by the listed field, or the raw array for
			// ArrayMasterCacher. ToDictionary throws on a duplicate key, which ends this coroutine
			// with _initializeNetworkStatus still false.
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.TutorialCacher, Model.Master.Tutorial>.Instance().Reset(Global.MasterService.tutorials.ToDictionary(t => t.progress_id));
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.TipsCacher, Model.Master.Tips>.Instance().Reset(Global.MasterService.tips.ToDictionary(t => t.id));
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.ChestCacher, Model.Master.Chest>.Instance().Reset(Global.MasterService.chests.ToDictionary(c => c.id));
			// The config cached here is read by InitializeRoutine for the asset cache settings.
			BattleServer.Shared.Logic.SingleMasterCacher<BattleServer.Shared.Logic.ConfigCacher, Model.Master.ClientConfig>.Instance().Reset(Global.MasterService.config);
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.JobCacher, Model.Master.Job>.Instance().Reset(Global.MasterService.jobs.ToDictionary(j => j.id));
			BattleServer.Shared.Logic.ArrayMasterCacher<BattleServer.Shared.Logic.JobLevelCacher, Model.Master.JobLevel>.Instance().Reset(Global.MasterService.jobLevels);
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.ItemCacher, Model.Master.Item>.Instance().Reset(Global.MasterService.items.ToDictionary(i => i.id));
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.ItemBundleCacher, Model.Master.ItemBundle>.Instance().Reset(Global.MasterService.itemBundles.ToDictionary(i => i.id));
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.ArtifactCacher, Model.Master.Artifact>.Instance().Reset(Global.MasterService.artifacts.ToDictionary(a => a.id));
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.ArtifactLevelCacher, Model.Master.ArtifactLevel>.Instance().Reset(Global.MasterService.artifactLevels.ToDictionary(l => l.level));
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.ArtifactRarityCacher, Model.Master.ArtifactRarity>.Instance().Reset(Global.MasterService.artifactRarities.ToDictionary(ar => ar.rarity));
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.ArtifactSeriesCacher, Model.Master.ArtifactSeries>.Instance().Reset(Global.MasterService.artifactSeries.ToDictionary(a => a.id));
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.ArtifactColorantsCacher, Model.Master.ArtifactColorants>.Instance().Reset(Global.MasterService.artifactColorants.ToDictionary(ac => ac.id));
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.ArtifactAnimaCacher, Model.Master.ArtifactAnima>.Instance().Reset(Global.MasterService.artifactAnima.ToDictionary(an => an.artifact_id));
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.SkillCacher, Model.Master.Skill>.Instance().Reset(Global.MasterService.skills.ToDictionary(s => s.id));
			BattleServer.Shared.Logic.ArrayMasterCacher<BattleServer.Shared.Logic.SkillTreeCacher, Model.Master.SkillTree>.Instance().Reset(Global.MasterService.skillTrees);
			BattleServer.Shared.Logic.ArrayMasterCacher<BattleServer.Shared.Logic.SkillTreeTypeCacher, Model.Master.SkillTreeType>.Instance().Reset(Global.MasterService.skillTreeTypes);
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.MonsterCacher, Model.Master.MonsterBase>.Instance().Reset(Global.MasterService.monsters, Global.MasterService.monsterLevels);
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.NpcCacher, Model.Master.NpcBase>.Instance().Reset(Global.MasterService.npcs, Global.MasterService.npcLevels);
			BattleServer.Shared.Logic.ArrayMasterCacher<BattleServer.Shared.Logic.AvatarColorCacher, Model.Master.AvatarColor>.Instance().Reset(Global.MasterService.avatarColors);
			BattleServer.Shared.Logic.ArrayMasterCacher<BattleServer.Shared.Logic.AvatarPartsCacher, Model.Master.AvatarParts>.Instance().Reset(Global.MasterService.avatarParts);
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.AvatarNpcCacher, Model.Master.AvatarNpc>.Instance().Reset(Global.MasterService.avatarNpcs.ToDictionary(an => an.id));
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.AvatarSetCacher, Model.Master.AvatarSet>.Instance().Reset(Global.MasterService.avatarSets.ToDictionary(s => s.id));
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.PoseCacher, Model.Master.Pose>.Instance().Reset(Global.MasterService.poses.ToDictionary(j => j.id));
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.WorldCacher, Model.Master.World>.Instance().Reset(Global.MasterService.worlds.ToDictionary(w => w.id));
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.AreaCacher, Model.Master.Area>.Instance().Reset(Global.MasterService.areas.ToDictionary(a => a.id));
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.StageCacher, Model.Master.Stage>.Instance().Reset(Global.MasterService.stages.ToDictionary(s => s.id));
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.RuneCacher, Model.Master.Rune>.Instance().Reset(Global.MasterService.runes.ToDictionary(r => r.id));
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.LandscapeCacher, Model.Master.Landscape>.Instance().Reset(Global.MasterService.landscapes.ToDictionary(l => l.id));
			BattleServer.Shared.Logic.ArrayMasterCacher<BattleServer.Shared.Logic.ExpansionCacher, Model.Master.ExpansionCost>.Instance().Reset(Global.MasterService.expansionCosts);
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.WeeklyQuestCacher, Model.Master.WeeklyQuest>.Instance().Reset(Global.MasterService.weekly.ToDictionary(w => w.id));

			// High frame rate is on unless the IsFrameRateCut preference reads true.
			App.Util.UnityUtil.ChangeHighFpsMode(!PlayerPrefs.GetBool("IsFrameRateCut"));

			// The own user is loaded before questId is read below.
			yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser());

			yield return CoroutineWrapper.BeginCoroutine(Global.QuestService.RequestAllWorlds());

			// growthbeat
			yield return CoroutineWrapper.BeginCoroutine(SySingleton<GrowthbeatManager>.GetInstance().RequestDeviceTokenAndPermission(true));
			SySingleton<GrowthbeatManager>.GetInstance().SetBasicTags();
			Global.UserService.SetFixedPushTags();
			Global.UserService.SetPushTags();
			SySingleton<GrowthbeatManager>.GetInstance().TrackEvent(PushEvent.Boot);

			// Clears any pending local notification of the APRecovery type.
			LocalNotificationManager.GetInstance().ClearLocalNotification(LocalNotificationManager.Type.APRecovery);

			_initializeNetworkProgress += delta;

			var questId = Global.UserService.questId;

			// A nonzero questId means the user is still recorded in a quest. The quest is left and
			// its reward claimed before the job push tags are refreshed.
			if (questId != 0)
			{
				yield return CoroutineWrapper.BeginCoroutine(RetireQuest(questId));
				Global.UserService.SetJobPushTags();
			}

			_initializeNetworkProgress += delta;
			// Init runs before Domain and Port are set from the service config.
			BattleServerConnectionHandler.Init();
			BattleServerConnectionHandler.Domain = SySingleton<SyResources>.Instance.GetService().DomainBattleServer;
			BattleServerConnectionHandler.Port = SySingleton<SyResources>.Instance.GetService().PortBattleServer;

			_initializeNetworkDuration = UnityEngine.Time.realtimeSinceStartup - startTime;
			// Duration is recorded before the status flag, so the timing report always sees the
			// final network duration.
			_initializeNetworkStatus = true;
		}

		/// <summary>
		/// Main startup sequence. It authorizes the device, handles an account-transfer reset, gets
		/// the terms agreed, prepares the bundle lists, and shows the indicator. It then runs both
		/// loaders in parallel, feeding their progress to the indicator. Afterwards it applies
		/// cache settings, does first-download extras, saves the uid, and marks Complete.
		/// </summary>
		private static IEnumerator InitializeRoutine()
		{
			// A concurrent instance waits one frame at a time until the running one finishes, then
			// ends without doing anything.
			if (_isInitializeRoutine)
			{
				while (_isInitializeRoutine)
				{
					yield return 0;
				}
				yield break;
			}

			DebugWrap.Log("Start AppInitialize");

			// The screen is kept awake while loading. Each exit, and the terms dialog, puts it
			// back to SystemSetting.
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			var startTime = UnityEngine.Time.realtimeSinceStartup;
			_isInitializeRoutine = true;

			yield return CoroutineWrapper.BeginCoroutine (AuthorizationService.RequestAutorizeWithDevice());
			// When a reset token can be used, the account-transfer dialog is shown with Reset and
			// ResetCancel as its callbacks, and this run is abandoned. Status goes back to None so
			// Initialize can start it again.
			if (AuthorizationService.CanUseResetToken())
			{
				yield return CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog("AccountTransferTitle", "AccountTransferBody", "AccountTransferButton", "Reset", ResetCancel, Reset, false, false, 0));
				_isInitializeRoutine = false;
				initializeStatus = InitializeStatus.None;
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
				yield break;
			}

			var term = new TermService();

			DebugWrap.Log("Start RequestStatus");
			yield return CoroutineWrapper.BeginCoroutine(term.RequestStatus());
			DebugWrap.Log("Finish RequestStatus");

			if (!term.agree)
			{
				// onOk sets confirming to !term.agree after RequestAgree, so the wait ends only
				// once the agree request leaves term.agree true. onCancel opens the policy page
				// and leaves the dialog open.
				var confirming = true;

				Screen.sleepTimeout = SleepTimeout.SystemSetting;

				// The terms dialog stays open while the policy page is read (No), and until the agreement is taken (Yes).
				yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.ConfirmDialog, Controller.ControllerRequest.Create(
					"TitleText", "TermsTitle",
					"ConfirmText", "TermsBody",
					"YesButtonText", "TermsAgreeButton",
					"NoButtonText", "TermsPolicyButton",
					"onOk", (Func<IEnumerator>)(() => OnClickTermAgree(term, () => confirming = !term.agree)),
					"onCancel", (Func<IEnumerator>)ShowWebviewPolicy,
					"CloseDialog", false)));
				while (confirming)
				{
					yield return null;
				}
				// CloseDialog was passed as false, so the dialog must be closed here after
				// agreement.
				Global.SceneManager.FindDialog(SceneManager.Prefabs.ConfirmDialog).Close();

				Screen.sleepTimeout = SleepTimeout.NeverSleep;
			}

			// Waits until the asset service reports ready before any download starts.
			yield return SySingleton<SyResources>.Instance.InitializeAssetsBundleLists(true);
			while (!SySingleton<SyResources>.Instance.GetService().IsReadyAssetService())
			{
				yield return null;
			}
			// Without asset bundles, the emulator is read in their place.
			if (!SyResources.UseAssetBundle)
			{
				AssetBundleEmulator.Read();
			}
			// A missing or false InitialDownloadString preference means this is a first download.
			_isInitialDownload = !PlayerPrefs.GetBool(InitialDownloadString);

			Indicator.Preload();
			Indicator.Show(
				_isInitialDownload ? Indicator.Type.InitialDataDownload : Indicator.Type.Toryo,
				string.Empty,
				true);
			// On a first download, the flow waits until the indicator's confirmation window is no
			// longer visible, then shows the indicator again.
			if (_isInitialDownload)
			{
				while (Indicator.GetLoadingAnimation(Indicator.Type.InitialDataDownload).confirmWindowVisible)
				{
					yield return 0;
				}
			}

			Indicator.Show(
				_isInitialDownload ? Indicator.Type.InitialDataDownload : Indicator.Type.Toryo,
				string.Empty,
				true);

			// Both flags are cleared before the two loaders start, so stale true values from an
			// earlier run cannot end the wait early.
			_initializeAssetsBundleStatus = false;
			_initializeNetworkStatus = false;
			InitializeNetwork();
			InitializeAssetsBundle();

			// Runs at least once per frame until both loaders finish. For example, on a later
			// start with DownloadProgress 1, network progress 0.4 and SendWWW progress 5, the
			// value is 0.5 * 1 + 0.5 * 0.4 + 0.5 * 5 / 25 = 0.8.
			do
			{
				// On a first download, common and table downloads split 0.5 equally. Otherwise the
				// common download takes the full 0.5 and tables weigh 0.
				var scaleCommon = _isInitialDownload ? 0.25f : 0.5f;
				var scaleTable = _isInitialDownload ? 0.25f : 0;
				IndicatorAnimation.progress = scaleCommon * AssetService.DownloadProgress + scaleTable * AssetService.TableDownloadProgress+ 0.5f * _initializeNetworkProgress + 0.5f * (SendWWW.Instance.progress / NetworkCountMax);
				yield return 0;
			} while (!_initializeAssetsBundleStatus || !_initializeNetworkStatus);

			// Builds a timing report with one line per cache entry. Each line gives the entry's
			// share of the asset duration: a LoadingTime of 2 against 8 seconds prints 25.0%.
			var endtTime = UnityEngine.Time.realtimeSinceStartup - startTime;
			var max = Mathf.Max(_initializeAssetDuration, _initializeNetworkDuration);
			var str = max.ToString("0.0");
			str += " Assets:" + _initializeAssetDuration.ToString("0.0") + " : " + AssetService.DownloadProgress.ToString("0.0");
			str += " AssetsTable:" + _initializeAssetDuration.ToString("0.0") + " : " + AssetService.TableDownloadProgress.ToString("0.0");
			str += " Network:" + _initializeNetworkDuration.ToString("0.0") + " : " + _initializeNetworkProgress.ToString("0.0");
			str += " Total:" + endtTime.ToString("0.0") + "\n";
			str = SySingleton<SyResources>.Instance.GetCacheList().Aggregate(str, (current, c) => current + (c.path + ":" + c.LoadingTime.ToString("0.0") + "(" + (100 * (c.LoadingTime / _initializeAssetDuration)).ToString("0.0") + "%) Files:" + c.GetObjectArray().Length + " \n"));
			SRDebugger.ChatWorkUtil.PostMessage("[code]AppInitialize : " + str + "[/code]", "YOUR_CHATWORK_ROOM_ID");

			// Relies on the ConfigCacher filled by the network loader. A missing cacheConfig falls
			// back to a default CacheConfig.
			var cacheConfig = BattleServer.Shared.Logic.SingleMasterCacher<BattleServer.Shared.Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.cacheConfig;
			if (cacheConfig == null)
			{
				cacheConfig = new App.Model.Master.CacheConfig();
			}
			UnityEngine.Caching.compressionEnabled = cacheConfig.complessEnabled;
			UnityEngine.Caching.expirationDelay = cacheConfig.expirationDelay;
			UnityEngine.Caching.maximumAvailableDiskSpace = (long)cacheConfig.maximumAvailableDiskSpace;

			var log = "Caching.maximumAvailableDiskSpace:" + UnityEngine.Caching.maximumAvailableDiskSpace + "\n";
			log += "Caching.expirationDelay:" + UnityEngine.Caching.expirationDelay + "\n";
			log += "Caching.spaceFree:" + UnityEngine.Caching.spaceFree + "\n";
			log += "Caching.spaceOccupied:" + UnityEngine.Caching.spaceOccupied + "\n";
			log += "Caching.compressionEnabled:" + UnityEngine.Caching.compressionEnabled + "\n";
			log += "Caching.expirationDelay:" + UnityEngine.Caching.expirationDelay + "\n";
			DebugWrap.LogInfo(log);

			// Progress is forced to 1, then memory is collected around the unload of unused
			// assets.
			IndicatorAnimation.progress = 1;
			System.GC.Collect();
			yield return Resources.UnloadUnusedAssets();
			System.GC.Collect();

			// The first-download flag is saved before the friend, chat and phrase requests.
			// Phrases are requested only if none are loaded yet.
			if (_isInitialDownload)
			{
				PlayerPrefs.SetBool(InitialDownloadString, true);
				yield return CoroutineWrapper.BeginCoroutine(Global.FriendService.RequestFriendAllList(true));
				yield return CoroutineWrapper.BeginCoroutine(Global.ChatService.RequestChatList(true));
				Global.SubscribeChannels();
				if (Global.PhraseService.phrases == null) yield return CoroutineWrapper.BeginCoroutine(Global.PhraseService.RequestPhraseList());
			}

			// 最終世界開放時に解禁されるTipsの取得
			BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.TipsCacher, App.Model.Master.Tips>.Instance().SetShuffleStorage(App.Model.Quest.World.lastWorldId);

			// The uid is saved and flushed to storage before the indicator hides.
			PlayerPrefs.SetInt("uid", Global.UserService.OwnUser.uid);
			PlayerPrefs.Flush();

			// On a first download, the indicator stays up until its download controller reports
			// IsEnd.
			if (_isInitialDownload)
			{
				var ic = Indicator.GetLoadingAnimation(Indicator.Type.InitialDataDownload).GetComponentInChildren<IndicatorDownloadController>();
				while (!ic.IsEnd)
				{
					yield return 0;
				}
			}
			Indicator.Hide(_isInitialDownload ? Indicator.Type.InitialDataDownload : Indicator.Type.Toryo, true);
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			// Complete is set last, so Initialized stays false until the indicator is hidden.
			initializeStatus = InitializeStatus.Complete;
		}

		/// <summary>
		/// Leaves the room, claims the reward, then reloads the own user, each request waiting for
		/// the one before.
		/// </summary>
		private static IEnumerator RetireQuest(int questId)
		{
			DebugWrap.LogWarning("RetireQuest questId:" + questId);
			var service = new QuestService();
			yield return CoroutineWrapper.BeginCoroutine(service.RequestLeaveRoom(questId));
			yield return CoroutineWrapper.BeginCoroutine(service.RequestReward(questId));
			yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true));
		}

		/// <summary>
		/// Requests the account reset and closes the transfer dialog. It then shows a done dialog
		/// whose button callback clears processing and returns an empty enumerator. Finally it
		/// re-enables every UIButtonAnimation on the current panel.
		/// </summary>
		private static IEnumerator Reset()
		{
			yield return CoroutineWrapper.BeginCoroutine(AuthorizationService.RequestReset());
			yield return SySingleton<ConfirmDialogManager>.Instance.CloseDialog(null);
			var processing = true;
			yield return CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog("DataResetDone", "ok", () => { processing = false; return Enumerable.Empty<object>().GetEnumerator(); }, true));
			while (processing)
			{
				yield return null;
			}

			var buttons = Global.SceneManager.GetCurrentPanel().GetComponentsInChildren<UIButtonAnimation>();
			foreach (var button in buttons)
			{
				button.enabled = true;
			}
		}

		/// <summary>
		/// Clears the reset token and calls Initialize again. It then loads QuestTopPanel if the
		/// character is made, otherwise CharaMakeTopPanel.
		/// </summary>
		private static IEnumerator ResetCancel()
		{
			AuthorizationService.ClearResetToken();
			yield return Initialize();
			var panel = (TutorialManager.Instance.IsCharaMaked) ? SceneManager.Panel.QuestTopPanel : SceneManager.Panel.CharaMakeTopPanel;
			yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(panel, null));
		}

		/// <summary>
		/// Instantiates the object named "skillobjectlist" from the loaded handle. The `as` cast
		/// gives null if the type differs, and the callback receives that null.
		/// </summary>
		private static IEnumerator LoadSkillObjectList(string path, Action<SkillObjectList> callback)
		{
			yield return CoroutineWrapper.BeginCoroutine(SyResources.Load(path, false,
				handle =>
				{
				var l = GameObject.Instantiate(handle.GetObject("skillobjectlist", true)) as SkillObjectList;
				callback(l);
				}));
		}

		/// <summary>
		/// Loads the language file whose name is Localization.languageFileName in lower case, then
		/// passes an instantiated copy, or null, to the callback.
		/// </summary>
		private static IEnumerator LoadLanguageDictionaryAsset(string path, Action<LanguageDictionaryAsset> callback)
		{
			yield return CoroutineWrapper.BeginCoroutine(SyResources.Load(path, false,
				handle =>
				{
				var t = GameObject.Instantiate(handle.GetObject(Localization.languageFileName.ToLower(), true)) as LanguageDictionaryAsset;
				callback(t);
				}));
		}

		/// <summary>
		/// Requests a certificate for the session and stores the returned session id and OAuth
		/// token pair in SyCert. Used by startup, CheckBridgeSession and the 401 handler.
		/// </summary>
		public static IEnumerator Cert(string sessionId)
		{
			var service = new CertService();
			yield return CoroutineWrapper.BeginCoroutine(service.RequestCert(sessionId));
			SyCert.SetCertInfo(service.SessionId, service.OAuthToken, service.OAuthTokenSecret);
		}

		/// <summary>
		/// Makes sure a session and certificate exist before the policy page is opened in the web
		/// view dialog.
		/// </summary>
		private static IEnumerator ShowWebviewPolicy()
		{
			yield return CoroutineWrapper.BeginCoroutine(CheckBridgeSession());
			yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.WebViewDialog, Controller.ControllerRequest.Create("url", "law/policy"), true));
		}

		/// <summary>
		/// Authorizes the device only when no session exists, and certifies only when SyCert is not
		/// logged in.
		/// </summary>
		private static IEnumerator CheckBridgeSession()
		{
			if (Global.bridgeSession == null)
			{
				yield return CoroutineWrapper.BeginCoroutine(AuthorizationService.RequestAutorizeWithDevice());
			}
			if (!SyCert.IsLogined())
			{
				yield return CoroutineWrapper.BeginCoroutine(Cert(Global.bridgeSession.SessionId));
			}
		}

		/// <summary>
		/// The callback runs only after RequestAgree finishes, so it can read the updated
		/// term.agree.
		/// </summary>
		private static IEnumerator OnClickTermAgree(TermService term, Action callback)
		{
			yield return CoroutineWrapper.BeginCoroutine(term.RequestAgree());
			callback();
		}

        /// <summary>
        /// Creates the scenario view once, unparented and kept across scene loads. When one already
        /// exists, this finishes at once.
        /// </summary>
        private static IEnumerator LoadScenarioView()
        {
            if (Global.ScenarioManager == null)
            {
                var res = GameObject.Instantiate(Resources.Load("Prefabs/ScnarioView")) as GameObject;
                res.transform.parent = null;
                GameObject.DontDestroyOnLoad(res);
                Global.ScenarioManager = res.GetComponent<ScenarioScriptView>();
            }

            yield break;
        }

        /// <summary>
        /// Shared post-processing for every HTTP response. On error it branches on status: 401
        /// re-authorizes, re-certifies and retries; a timeout shows the error dialog and then
        /// refreshes the orb balance; anything else shows the error dialog with OnErrorButton. On
        /// success, the meta flags are checked in order, and only the first match is handled:
        /// maintenance, upgrade, suspend, master hash mismatch, close.
        /// </summary>
        private static IEnumerator CoroutineHttpResponseSequence(BattleServer.Shared.Logic.HttpResponse response, HttpRequestParameter request, Func<App.Service.HttpRequestParameter, IEnumerator> delegateRetry)
		{
			if (response.isError)
			{
				if (response.header.StatusCode == BattleServer.Shared.Logic.HttpStatusCode.Unauthorized)
				{
					// Session and certificate are cleared so the new device authorization and Cert
					// start from nothing. The loop waits until a session appears before it
					// certifies.
					Global.bridgeSession = null;
					SyCert.InitializeFields();
					yield return CoroutineWrapper.BeginCoroutine(AuthorizationService.RequestAutorizeWithDevice());
					while (Global.bridgeSession == null)
					{
						yield return 0;
					}
					yield return CoroutineWrapper.BeginCoroutine(Cert(Global.bridgeSession.SessionId));
					request.ChangeUri(request.uri);
					// The original request is retried through the caller's delegate once the new
					// certificate is stored.
					yield return CoroutineWrapper.BeginCoroutine(delegateRetry(request));
				}
				else if (response.header.StatusCode == BattleServer.Shared.Logic.HttpStatusCode.RequestTimeout)
				{
					DebugWrap.LogWarning(response);
					yield return CoroutineWrapper.BeginCoroutine(SySingleton<HttpStatusDialogManager>.GetInstance().ShowErrorDialog(response, request, delegateRetry));
					yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOrbBalance());
				}
				else
				{
					DebugWrap.LogWarning(response);
					yield return CoroutineWrapper.BeginCoroutine(SySingleton<HttpStatusDialogManager>.GetInstance().ShowErrorDialog(response, request, delegateRetry, OnErrorButton));
				}
			}
			else
			{
				if (response.meta != null && response.meta.maintenance)
				{
					DebugWrap.Log("maintenance");
					// maintenance対応ページに遷移
					yield return CoroutineWrapper.BeginCoroutine(SySingleton<HttpStatusDialogManager>.GetInstance().ShowMaintenanceDialog(response, request, delegateRetry));
				}
				else if (response.meta != null && response.meta.require_upgrade)
				{
					DebugWrap.Log("require_upgrade");
					yield return CoroutineWrapper.BeginCoroutine(SySingleton<HttpStatusDialogManager>.GetInstance().ShowVersionUpDialog(response));
				}
				else if (response.meta != null && response.meta.suspend)
				{
					DebugWrap.Log("suspend");
					// 不正利用を検知
					yield return CoroutineWrapper.BeginCoroutine(SySingleton<HttpStatusDialogManager>.GetInstance().ShowSuspendDialog(response, request, delegateRetry));
				}
				else if (response.meta != null && response.meta.master_hash != null && response.meta.master_hash != SySingleton<SyResources>.Instance.GetService().GetHashWithAssetBundleName("master").ToString())
				{
					DebugWrap.Log("update master");
					yield return CoroutineWrapper.BeginCoroutine(SySingleton<HttpStatusDialogManager>.GetInstance().ShowUpdateMasterDialog(response, request));
				}
				else if (response.meta != null && response.meta.close)
				{
					DebugWrap.Log("close");
					// The session is ensured before the close dialog is shown.
					yield return CoroutineWrapper.BeginCoroutine(CheckBridgeSession());
					yield return CoroutineWrapper.BeginCoroutine(SySingleton<HttpStatusDialogManager>.GetInstance().ShowCloseDialog());
				}
			}
			// Reached on every path, so OnErrorButton applies to one response at most.
			OnErrorButton = null;
		}

		private static void ClearMasterCaches(string[] paths)
		{
			// Delegates to HttpClient.ClearAllCache.
			HttpClient.ClearAllCache();
		}
	}
}
