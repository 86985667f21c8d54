using System;
using System.Collections;
using System.IO;
using System.Linq;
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
using static Host.Player;

namespace Game.Tests.Account
{
	/// <summary>The account jobs on the title screen, played through host/ against the stand-in server and SDK.</summary>
	[Collection("Engine")]
	public class AccountTest
	{
		/// <summary>A player issues an inherit code in the option menu's succession; on another machine the title's transfer
		/// dialog refuses a wrong password and takes the right one; closed before its success is confirmed, that machine's
		/// next start offers the reset, which signs in as the machine's own player again.</summary>
		[Fact]
		public void AnInheritCodeMovesThePlayerToAnotherMachineAndItsResetOfferIsTaken()
		{
			using (var game = Play.MainScreen())
			{
				string player = Global.bridgeSession.SessionId;
				Play.Option("Succession");
				Assert.True(Tap("type OptionSuccessionDialog(Clone)/Panel/Password = pass"));
				Assert.True(Tap("tap OptionSuccessionDialog(Clone)/Panel/Issue"));
				string code = null;
				Assert.True(Engine.RunUntil(() => (code = UnityEngine.Object.FindObjectOfType<App.Controller.Option.OptionSuccessionController>().transform.Find("Panel/Code").GetComponent<App.View.Common.TextView>().text).Length > 0, 10f));
				Assert.Contains("OptionSuccessionDialog(Clone)/Panel/Code  \"" + code + "\"", Screen());

				game.Restart(freshMachine: true);
				Title();
				Assert.True(Tap("tap TopPanel/Panel/Transfer"));
				Play.Shown("TransferDialog");
				Assert.True(Tap("type TransferDialog(Clone)/Panel/Code = " + code));
				Assert.True(Tap("type TransferDialog(Clone)/Panel/Password = wrong"));
				Assert.True(Tap("tap TransferDialog(Clone)/Panel/Ok"));
				Assert.True(Tap(Button(Localization.Get("RequestAuthorizeWithCodeError"), "Yes")));
				Assert.True(Tap("type TransferDialog(Clone)/Panel/Password = pass"));
				Assert.True(Tap("tap TransferDialog(Clone)/Panel/Ok"));
				Button(Localization.Get("RequestAuthorizeWithCodeSuccess"), "Yes");
				Assert.Equal(player, Global.bridgeSession.SessionId);

				// The host closes before the success is confirmed; the next start offers the reset.
				game.Restart();
				Title();
				Assert.True(Tap("tap TopPanel/Panel/Go"));
				Assert.True(Tap(Button(Localization.Get("AccountTransferBody"), "No")));
				Assert.True(Tap(Button(Localization.Get("DataResetDone"), "Yes")));
				Assert.NotEqual(player, Global.bridgeSession.SessionId);
				Assert.False(AuthorizationService.CanUseResetToken());

				var expired = new AuthorizationService.ResetToken { token = "t", expireDate = DateTime.Now.AddSeconds(-1) };
				PlayerPrefs.SetString("ResetToken", JsonFx.JsonWriter.Serialize(expired));
				Assert.False(AuthorizationService.CanUseResetToken());
				Assert.Equal("", AuthorizationService.GetResetToken());
			}
		}

		/// <summary>The title's support: the agreement and the contact open in the web view dialog with no exception; its cache
		/// clear empties the asset cache and asks for the first download again.</summary>
		[Fact]
		public void TheCacheIsClearedFromTheTitlesSupport()
		{
			using (new Play.Game())
			{
				Title();
				PreviewLabs.PlayerPrefs.SetBool("initialDownload", true);
				Assert.True(Tap("tap TopPanel/Panel/Support"));
				Play.Shown("SupportDialog");
				var errors = new System.Collections.Generic.List<string>();
				Application.LogCallback heard = (text, stack, type) => { if (type == LogType.Exception) errors.Add(text); };
				Application.logMessageReceived += heard;
				try
				{
					foreach (string page in new[] { "Agreement", "Contact" })
					{
						Assert.True(Tap("tap SupportDialog(Clone)/Panel/" + page));
						Play.Shown("WebViewDialog");
						Assert.True(Tap("tap WebViewDialog(Clone)/Panel/Close"));
						Play.Closed("WebViewDialog");
					}
				}
				finally
				{
					Application.logMessageReceived -= heard;
				}
				Assert.Empty(errors);
				Assert.True(Tap("tap SupportDialog(Clone)/Panel/CacheClear"));
				Play.Shown("CacheClearDialog");
				Assert.True(Tap("tap CacheClearDialog(Clone)/Panel/Ok"));
				Assert.True(Tap(Button(Localization.Get("CacheClearDone"), "Yes")));
				Play.Closed("CacheClearDialog");
				Assert.False(PreviewLabs.PlayerPrefs.GetBool("initialDownload"));
			}
		}

		/// <summary>A new player (the server still lists the character-making step) taps through the tutorial's guide,
		/// picks a gender and a face, is refused an empty name and one with a space (each alert closing on its button), names the character and lands on the main screen.</summary>
		[Fact]
		public void ANewPlayerMakesACharacter()
		{
			using (new Play.Game(data => data["player"]["progress_ids"] = new Newtonsoft.Json.Linq.JArray("1")))
			{
				Title();
				Assert.True(Tap("tap TopPanel/Panel/Go"));
				Assert.True(Engine.RunUntil(() => Screen().Contains("tap CharaMakeTopPanel(Clone)/GenderTab/Male")
					|| (Screen().Contains("tap TutorialManager/TutorialMessageWindow(Clone)") && Tap("tap TutorialManager/TutorialMessageWindow(Clone)") && false), 30f));
				Assert.True(Tap("tap CharaMakeTopPanel(Clone)/GenderTab/Female"));
				Assert.True(Engine.RunUntil(() => Screen().Contains("tap CharaMakeTopPanel(Clone)/FaceTab/Submit"), 10f));
				Assert.True(Tap("tap FaceTab/List/Grid/List00000000000"));
				Assert.True(Tap("tap CharaMakeTopPanel(Clone)/FaceTab/Submit"));
				Assert.True(Engine.RunUntil(() => Screen().Contains("tap CharaMakeTopPanel(Clone)/ConfirmTab/Submit"), 10f));
				Assert.True(Tap("tap CharaMakeTopPanel(Clone)/ConfirmTab/Submit"));
				Assert.True(Tap(Button(Localization.Get("NicknameEmptyError"), "Yes")));
				Assert.True(Engine.RunUntil(() => !Screen().Contains("MiniAlertDialog"), 10f));
				Assert.True(Tap("type CharaMakeTopPanel(Clone)/ConfirmTab/Name = Mir elda"));
				Assert.True(Tap("tap CharaMakeTopPanel(Clone)/ConfirmTab/Submit"));
				Assert.True(Tap(Button(Localization.Get(App.Model.User.NICKNAME_HASSPACE_ERROR), "Yes")));
				Assert.True(Engine.RunUntil(() => !Screen().Contains("MiniAlertDialog"), 10f));
				Assert.True(Tap("type CharaMakeTopPanel(Clone)/ConfirmTab/Name = Hero"));
				Assert.True(Tap("tap CharaMakeTopPanel(Clone)/ConfirmTab/Submit"));
				Play.Shown("CharaMakeConfirmDialog");
				Assert.True(Tap("tap CharaMakeConfirmDialog(Clone)/Panel/Ok"));
				Assert.True(Tap(Button(Localization.Get("BattleEffectCutConfirmMessage"), "Yes")));
				Assert.True(Engine.RunUntil(() => Global.SceneManager.GetCurrentPanel() is App.Controller.Quest.QuestTopPanelController, 30f));
				Assert.Equal("Hero", Global.UserService.OwnUser.nickname);
				Assert.True(TutorialManager.Instance.IsCharaMaked);
			}
		}

		/// <summary>The tap line of the button of the dialog on the screen whose message this is, once it is shown.</summary>
		static string Button(string message, string button)
		{
			string line = null;
			Assert.True(Engine.RunUntil(() =>
			{
				if (Global.SceneManager.dialogLoading) return false;
				var lines = Screen().Split('\n');
				int at = Array.FindIndex(lines, l => l.EndsWith("/Panel/Message  \"" + message + "\""));
				if (at < 0) return false;
				string dialog = lines[at].Trim().Split('/')[0];
				line = "tap " + dialog + "/Panel/" + button;
				return true;
			}, 30f));
			return line;
		}

		[Fact]
		public void LoadTopPanelClearsTheStartAndTheTitleStartsAgain()
		{
			using (Play.MainScreen())
			{
				CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadTopPanel());
				Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectsOfType<TopPanelController>().Any(), 10f));
				Assert.False(AppInitialize.Initialized);
				Assert.Null(Global.bridgeSession);
				Assert.False(SyCert.IsLogined());

				Title();
				Assert.True(Tap("tap TopPanel/Panel/Go"));
				Assert.True(Engine.RunUntil(() => AppInitialize.Initialized, 60f));
				Assert.NotNull(Global.bridgeSession);
			}
		}

		/// <summary>Waits for the title to be shown with no dialog loading.</summary>
		static void Title()
		{
			Assert.True(Engine.RunUntil(() => Global.SceneManager.GetCurrentPanel() is TopPanelController panel && panel.isActiveAndEnabled && !Global.SceneManager.dialogLoading, 20f));
			Engine.RunUntil(() => false, 0.5f);
		}
	}
}
