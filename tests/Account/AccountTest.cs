using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using App;
using App.Controller;
using App.Service;
using App.Service.SollevikBridge;
using BattleClient.Logic;
using BattleServer.Shared.Model;
using App.Util;
using Newtonsoft.Json.Linq;
using Sy;
using UnityEngine;
using Xunit;

namespace Game.Tests.Account
{
	/// <summary>The account jobs on the title screen, played through host/ against the stand-in server and SDK.</summary>
	[Collection("Engine")]
	public class AccountTest
	{
		[Fact]
		public void AnInheritCodeAndItsPasswordMoveThePlayerHereAndAWrongPasswordIsRefused()
		{
			Run((root, port) =>
			{
				var (player, code) = IssueCodeAndLeave("pass");
				Assert.True(global::Host.Player.Tap("ShowTransferDialog"));
				var dialog = Transfer(code, "pass");
				var success = Confirm("RequestAuthorizeWithCodeSuccess");
				Assert.Equal(player, Global.bridgeSession.SessionId);
				Tap(success, "Panel/Yes");
				Assert.True(Engine.RunUntil(() => Global.UserService.OwnUser != null && !dialog.gameObject.activeSelf, 30f));
				Assert.True(SyCert.IsLogined());
				var data = JObject.Parse(File.ReadAllText(Path.Combine(root, "stubs", "GameServer", "server-data.json")));
				Assert.Equal((string)data["player"]["status"]["nickname"], Global.UserService.OwnUser.nickname);

				// A wrong password is refused by the SDK: its error reaches the dialog, the session stays.
				Assert.True(global::Host.Player.Tap("ShowTransferDialog"));
				Transfer(code, "wrong");
				Assert.NotNull(Confirm("RequestAuthorizeWithCodeError"));
				Assert.Equal(player, Global.bridgeSession.SessionId);
			});
		}

		[Fact]
		public void AStoredResetTokenIsOfferedAtTheStartAndResetSignsBackInAndAnExpiredOneIsNot()
		{
			Run((root, port) =>
			{
				var (player, code) = IssueCodeAndLeave("pass");
				Step(AuthorizationService.RequestAuthorizeWithCode(code, "pass", null));
				Assert.True(AuthorizationService.CanUseResetToken());
				Assert.NotNull(Confirm("RequestAuthorizeWithCodeSuccess"));

				// The next start on this machine offers the account transfer; Reset signs back in.
				AppInitialize.InitializeFields();
				Assert.True(global::Host.Player.Tap("Go"));
				var offered = Confirm("AccountTransferBody");
				var signedIn = Global.bridgeSession;
				Tap(offered, "Panel/No");
				Tap(Confirm("DataResetDone"), "Panel/Yes");
				Assert.NotSame(signedIn, Global.bridgeSession);
				Assert.NotEqual(player, Global.bridgeSession.SessionId);
				Assert.False(AuthorizationService.CanUseResetToken());
				Assert.False(AppInitialize.Initialized);

				var expired = new AuthorizationService.ResetToken { token = "t", expireDate = DateTime.Now.AddSeconds(-1) };
				PlayerPrefs.SetString("ResetToken", JsonFx.JsonWriter.Serialize(expired));
				Assert.False(AuthorizationService.CanUseResetToken());
				Assert.Equal("", AuthorizationService.GetResetToken());
			});
		}

		[Fact]
		public void LoadTopPanelClearsTheStartAndTheTitleStartsAgain()
		{
			Run((root, port) =>
			{
				Assert.True(global::Host.Player.Tap("Go"));
				Assert.True(Engine.RunUntil(() => AppInitialize.Initialized, 60f));
				var title = UnityEngine.Object.FindObjectsOfType<TopPanelController>().Single();
				MainScreen();

				CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadTopPanel());
				TopPanelController again = null;
				Assert.True(Engine.RunUntil(() => (again = UnityEngine.Object.FindObjectsOfType<TopPanelController>().SingleOrDefault()) != null && again != title, 10f));
				Assert.False(AppInitialize.Initialized);
				Assert.Null(Global.bridgeSession);
				Assert.False(SyCert.IsLogined());

				Title();
				Assert.True(global::Host.Player.Tap("Go"));
				Assert.True(Engine.RunUntil(() => AppInitialize.Initialized, 60f));
				Assert.NotNull(Global.bridgeSession);
			});
		}

		[Fact]
		public void TheTutorialBattleEntersThroughTheTutorialAndItsRewardGoesToThePlayer()
		{
			string root = Play.Root();
			Engine.Reset();
			Play.NewBattleServerObjects();
			Engine.DataPath = Path.Combine(root, "src", "Assets");
			Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "account-tutorialbattle-" + Guid.NewGuid().ToString("N"));
			int port = Play.FreePort();
			var server = GameServer.Server.Start(port);
			var room = Room.Instance;
			var (departed, waveDone, questDone) = (room.OnDepart, room.OnWaveResult, room.OnQuestResult);
			try
			{
				SyPlayerPrefs.SetString("DomainApp", "127.0.0.1:" + port);
				AppInitialize.InitializeFields();
				Global.Initialize();
				bool started = false;
				IEnumerator Start()
				{
					yield return Play.StartNetwork();
					started = true;
				}
				CoroutineWrapper.BeginCoroutine(Start());
				Assert.True(Engine.RunUntil(() => started, 30f));
				var user = Global.UserService.OwnUser;
				int orbBefore = user.privacyData.orb;

				// The first tutorial runs; its battle step switches the local battle server to tutorial mode.
				TutorialManager.Instance.TutorialStart("tutorial_001");
				Assert.Equal(1, TutorialManager.Instance.CurrentProgressId);
				TutorialManager.Instance.BattleTutorialEnabled = true;
				TutorialManager.Instance.BattleAutoAttackEnabled = false;
				var seeded = new System.Random(14);
				BattleServer.Shared.Util.Random.SetMock(new BattleServer.Shared.Util.MockRandom { NextDoubleFunc = seeded.NextDouble, NextFunc = seeded.Next });
				var tutorialService = new TutorialService();
				bool? cleared = null;
				bool rewarded = false;
				room.CanRecieveMessage = true;
				room.OnDepart += msg =>
				{
					// The tutorial's free play hands the battle to auto-attack.
					TutorialManager.Instance.BattleAutoAttackEnabled = true;
					room.SetAutoAttackEnabled(true);
					room.Arrival();
				};
				room.OnWaveResult += msg => { if (msg.WaveIndex < room.StageEnvironmentStatus.Waves.Length - 1) room.Arrival(); };
				room.OnQuestResult += isCleared =>
				{
					cleared = isCleared;
					IEnumerator Reward()
					{
						// As the quest result does in the tutorial: the tutorial completes and its progress is rewarded.
						TutorialManager.Instance.CompleteCurrentTutorial();
						yield return CoroutineWrapper.BeginCoroutine(tutorialService.RequestReward(HttpProgress.CompletedProgressIds));
						yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true));
						rewarded = true;
					}
					CoroutineWrapper.BeginCoroutine(Reward());
				};
				CoroutineWrapper.BeginCoroutine(room.Connect(user.uid, user.cid, Guid.NewGuid().ToString("N"), QuestMode.single, 1, 1, 0, null, JoinMotivation.create));
				Assert.True(Engine.RunUntil(() => rewarded, 60f));

				Assert.True(cleared);
				Assert.Equal(1, room.StageId);
				Assert.Equal(5, tutorialService.rewards.first_clear_reward.Sum(r => r.content.quantity));
				Assert.Equal(orbBefore + 5, Global.UserService.OwnUser.privacyData.orb);
				Assert.False(TutorialManager.Instance.BattleTutorialEnabled);
				Assert.Equal(0, Global.UserService.questId);
			}
			finally
			{
				BattleServer.Shared.Util.Random.SetMock(null);
				SyPlayerPrefs.SetString("DomainApp", null);
				server.Stop();
				TutorialManager.Instance.InitCurrentTutorial();
				(room.OnDepart, room.OnWaveResult, room.OnQuestResult) = (departed, waveDone, questDone);
			}
		}

		/// <summary>A player starts here and issues an inherit code; then this machine forgets that player and goes back to the title.</summary>
		static (string player, string code) IssueCodeAndLeave(string password)
		{
			Assert.True(global::Host.Player.Tap("Go"));
			MainScreen();
			string player = Global.bridgeSession.SessionId, code = null;
			Step(new InheritCodeService().RequestCreateWithPassword(password, c => code = c.Code));
			Assert.NotNull(code);
			PlayerPrefs.DeleteKey("Sollevik.PlayerId");
			PlayerPrefs.DeleteKey("Sollevik.OwnPlayerId");
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadTopPanel());
			Title();
			return (player, code);
		}

		/// <summary>Waits for the main screen to have loaded.</summary>
		static void MainScreen()
		{
			Assert.True(Engine.RunUntil(() => Global.SceneManager.GetCurrentPanel() is App.Controller.Quest.QuestTopPanelController, 60f));
			Engine.RunUntil(() => false, 2f);
		}

		/// <summary>Waits for the title to be shown with no dialog loading.</summary>
		static void Title()
		{
			Assert.True(Engine.RunUntil(() => Global.SceneManager.GetCurrentPanel() is TopPanelController panel && panel.isActiveAndEnabled && !Global.SceneManager.dialogLoading, 20f));
			Engine.RunUntil(() => false, 0.5f);
		}

		static TransferDialogController Transfer(string code, string password)
		{
			TransferDialogController dialog = null;
			Assert.True(Engine.RunUntil(() => (dialog = UnityEngine.Object.FindObjectsOfType<TransferDialogController>().FirstOrDefault(d => d.isActiveAndEnabled)) != null && !Global.SceneManager.dialogLoading, 10f));
			dialog.transform.Find("Panel/Code").GetComponent<UIInput>().value = code;
			dialog.transform.Find("Panel/Password").GetComponent<UIInput>().value = password;
			Tap(dialog, "Panel/Ok");
			return dialog;
		}

		/// <summary>The confirm dialog open with this message, once it is shown.</summary>
		static ConfirmDialogController Confirm(string message)
		{
			ConfirmDialogController dialog = null;
			Assert.True(Engine.RunUntil(() => (dialog = UnityEngine.Object.FindObjectsOfType<ConfirmDialogController>()
				.FirstOrDefault(d => d.isActiveAndEnabled && d.confirmText.text == Localization.Get(message))) != null && !Global.SceneManager.dialogLoading, 30f));
			return dialog;
		}

		static void Tap(Component dialog, string button)
		{
			dialog.transform.Find(button).gameObject.SendMessage("OnClick");
		}

		static void Step(IEnumerator routine)
		{
			bool done = false;
			CoroutineWrapper.BeginCoroutine(Then(routine, () => done = true));
			Assert.True(Engine.RunUntil(() => done, 10f));
		}

		static IEnumerator Then(IEnumerator routine, Action then)
		{
			yield return CoroutineWrapper.BeginCoroutine(routine);
			then();
		}

		/// <summary>The title as host/ loads it, against the stand-in server on a free port.</summary>
		static void Run(Action<string, int> job)
		{
			string root = Play.Root();
			Engine.Reset();
			Engine.DataPath = Path.Combine(root, "src", "Assets");
			AppInitialize.InitializeFields();
			int port = Play.FreePort();
			var server = GameServer.Server.Start(port);
			try
			{
				global::Host.Player.Start(Path.Combine(root, "src", "Assets"), Path.Combine(Path.GetTempPath(), "account-test-" + Guid.NewGuid().ToString("N")));
				SyPlayerPrefs.SetString("DomainApp", "127.0.0.1:" + port);
				Sollevik.SdkConfig.Config.Domain = "127.0.0.1:" + port;
				Title();
				job(root, port);
			}
			finally
			{
				SyPlayerPrefs.SetString("DomainApp", null);
				server.Stop();
				Engine.Reset();
				Play.NewBattleServerObjects();
				AppInitialize.InitializeFields();
			}
		}
	}
}
