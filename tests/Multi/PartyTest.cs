using System;
using App;
using Newtonsoft.Json.Linq;
using Sy;
using UnityEngine;
using Xunit;
using static Host.Player;
using Room = BattleClient.Logic.Room;

namespace Game.Tests.Multi
{
	/// <summary>Two players of level 8 in one room: A is this process's host, B a host process of its own (SecondPlayer),
	/// both on the test's server, whose battle_information names it as the relay of Photon's rooms.</summary>
	[Collection("Engine")]
	public class PartyTest
	{
		/// <summary>The two players on one server: B comes to its main screen first, then A (so each has the other among its
		/// friends); A's rooms go to the relay too. Dispose ends B, the server, and the relay's settings of this process.</summary>
		sealed class Two : IDisposable
		{
			public SecondPlayer B;
			readonly Play.Game game;
			/// <summary>The exceptions A throws from its main screen on (its logged errors aside: the art and audio that don't ship),
			/// or since a test cleared them.</summary>
			public readonly System.Collections.Generic.List<string> Thrown = new System.Collections.Generic.List<string>();

			void Caught(string condition, string stackTrace, LogType type)
			{
				if (type == LogType.Exception && !condition.Contains("ErrorLogAsException")) Thrown.Add(condition + "\n" + stackTrace);
			}

			public Two()
			{
				int port = Play.FreePort();
				game = Play.MainScreen(d =>
				{
					d["player"]["status"]["jobs"][0]["jl"] = 8;
					d["player"]["status"]["jobs"][0]["jx"] = 1400;
					d["battle_information"]["port"] = port;
					d["matching_seconds"] = 5;
					// Stage 2, an open multiplayer stage, on the first world's stage list (second, after the story stage).
					((JArray)d["worlds"][0]["area_groups"][0]["areas"][0]["stages"]).Add(new JObject { ["stage_id"] = 2, ["is_challenged"] = 0, ["status"] = "newly" });
				}, port, () =>
				{
					SyPlayerPrefs.SetString("BattleServer", "relay");
					B = new SecondPlayer(port);
					B.MainScreen();
				});
				// The main screen's own loading (its avatars) ends first; a tap meanwhile loses the lobby to it.
				Engine.RunUntil(() => false, 2f);
				Application.logMessageReceived += Caught;
			}

			public void Dispose()
			{
				Application.logMessageReceived -= Caught;
				B?.Dispose();
				// A leaves the relay's room, so PUN is disconnected for the next test.
				Room.Instance.Dispose();
				Engine.RunUntil(() => PhotonNetwork.connectionStateDetailed == PeerState.Disconnected, 5f);
				// The room's messages still queued for deserializing would hold up the next test's, which queue behind them.
				var queue = typeof(App.Util.AsyncJsonSerializer).GetField("queue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
				queue.GetType().GetMethod("Clear").Invoke(queue, null);
				SyPlayerPrefs.SetString("BattleServer", null);
				PhotonNetwork.PhotonServerSettings.ServerPort = 0;
				game.Dispose();
			}
		}

		/// <summary>Until A's screen holds the text; meanwhile each button on it whose line ends so is tapped (the results' Next).</summary>
		static void Until(string text, float seconds = 30f, string tapping = null)
		{
			Assert.True(Engine.RunUntil(() =>
			{
				var screen = Screen();
				if (tapping != null && Array.Find(screen.Split('\n'), l => l.Trim().StartsWith("tap ") && l.EndsWith(tapping)) is string line) Tap(line.Trim());
				return screen.Contains(text);
			}, seconds), "A: " + text + "\n" + Screen());
		}

		static string Row(string list, string name)
		{
			foreach (var line in Screen().Split('\n'))
				if (line.Contains(list) && line.EndsWith("/Name  \"" + name + "\"")) return line.Trim().Split("  ")[0].Replace("/Name", "");
			throw new Xunit.Sdk.XunitException(name + " not in " + list + "\n" + Screen());
		}

		/// <summary>From their main screens B, then A, match by GPS near by: both lobbies show both players.</summary>
		static void MeetByGps(SecondPlayer b)
		{
			Input.location.isEnabledByUser = true;
			Input.location.lastData = new LocationInfo { latitude = 35.6f, longitude = 139.7f };
			b.Tap("tap QuestTopPanel(Clone)/Footer/MultiPlay");
			b.Until("dialog MultiPlayEntranceDialog");
			b.Tap("tap MultiPlayEntranceDialog(Clone)/Panel/GPS");
			Assert.True(Tap("tap QuestTopPanel(Clone)/Footer/MultiPlay"));
			Play.Shown("MultiPlayEntranceDialog");
			Assert.True(Tap("tap MultiPlayEntranceDialog(Clone)/Panel/GPS"));
			Until("QuestLobbyPanel(Clone)/UI/Players/Player2/Status/Name");
			b.Until("QuestLobbyPanel(Clone)/UI/Players/Player2/Status/Name");
			Assert.Equal(2, Room.Instance.Users.Count);
		}

		[Fact]
		public void APartyInvitesAFriendWhoJoinsByTheNoticeTheLeadGoesToHimAndBackTheyFightTogetherAndMeetAgainByGpsFromHome()
		{
			using (var two = new Two())
			{
				var b = two.B;
				Assert.True(Tap("tap QuestTopPanel(Clone)/Footer/MultiPlay"));
				Play.Shown("MultiPlayEntranceDialog");
				Assert.True(Tap("tap MultiPlayEntranceDialog(Clone)/Panel/Party"));
				Until("QuestLobbyPanel(Clone)/UI/QuestTitle/Title  \"QuestLobbyLabelNotSelectedStage\"");
				Assert.True(Tap("tap InviteMenu/Open"));
				Engine.RunUntil(() => false, 1f);
				Assert.True(Tap("tap InviteMenu/Window/InviteFriend/Enabled"));
				Until("dialog InvitePartyMemberDialog(Clone)");
				Assert.True(Tap("tap " + Row("InvitePartyMemberDialog", "Player") + "/Select"));
				Assert.True(Tap("tap InvitePartyMemberDialog(Clone)/Panel/Submit"));
				Play.Closed("InvitePartyMemberDialog");

				// B finds the invitation in its feed and joins A's room by it.
				b.Tap("tap QuestTopPanel(Clone)/Footer/Chat");
				b.Until("dialog ChatDialog");
				b.Tap("tap Tabs/Feed");
				b.Until("Feeds/Grid/List00000000002/Message  \"Player 2\"");
				b.Tap("tap Feeds/Grid/List00000000002/Submit");
				b.Until("QuestLobbyPanel(Clone)/UI/Players/Player2/Status/Name  \"Player 2\"");
				Until("QuestLobbyPanel(Clone)/UI/Players/Player2/Status/Name  \"Player\"");
				Assert.True(Room.Instance.IsLeader);

				// A hands the lead to B, and B hands it back.
				Assert.True(Tap("tap QuestLobbyPanel(Clone)/UI/Buttons/LeaderChange/Enabled"));
				Play.Shown("LeaderChangeDialog");
				Assert.True(Tap("tap " + Row("LeaderChangeDialog", "Player") + "/Select"));
				Assert.True(Engine.RunUntil(() => !Room.Instance.IsLeader, 10f));
				// A, a member now, finds the lead's button off: a tap on it opens nothing.
				Assert.True(Engine.RunUntil(() => !Screen().Contains("tap QuestLobbyPanel(Clone)/UI/Buttons/LeaderChange/Enabled"), 10f), Screen());
				Assert.False(Tap("tap QuestLobbyPanel(Clone)/UI/Buttons/LeaderChange/Enabled"));
				Engine.RunUntil(() => false, 1f);
				Assert.DoesNotContain("dialog LeaderChangeDialog", Screen());
				b.Until("GotoBattle/Departure  \"QuestLobbyButtonLabelNotSelectedStage\"");
				b.Tap("tap QuestLobbyPanel(Clone)/UI/Buttons/LeaderChange/Enabled");
				b.Until("LeaderChangeDialog(Clone)/Panel/Members/Grid/List00000000000/Name  \"Player 2\"");
				b.Tap("tap LeaderChangeDialog(Clone)/Panel/Members/Grid/List00000000000/Select");
				Assert.True(Engine.RunUntil(() => Room.Instance.IsLeader, 10f));

				// A picks the open stage, B is ready, A departs: the two fight its battle, and each takes its reward.
				Assert.True(Tap("tap QuestLobbyPanel(Clone)/UI/Buttons/StageSelect/Enabled"));
				Until("tap WorldMapDialog(Clone)/Map/WorldRoot/World1/Image");
				Engine.RunUntil(() => false, 1f);
				Assert.True(Tap("tap WorldMapDialog(Clone)/Map/WorldRoot/World1/Image"));
				Until("Stages/Grid/List00000000001/Battle/Title  \"Slime Nest\"");
				Engine.RunUntil(() => false, 1f);
				Assert.True(Tap("tap StageSelectDialog(Clone)/Panel/Stages/Grid/List00000000001/Battle/Go"));
				b.Until("QuestTitle/Title  \"1-1 Slime Nest NORMAL\"");
				b.Tap("tap QuestLobbyPanel(Clone)/UI/Buttons/GotoBattle/Enabled");
				Until("Players/Player2/Button  \"ButtonLabelTextReadyToBattle\"");
				int exp = Global.UserService.OwnUser.CurrentJob.exp;
				two.Thrown.Clear();
				Assert.True(Tap("tap QuestLobbyPanel(Clone)/UI/Buttons/GotoBattle/Enabled"));
				Until("QuestProcessPanel(Clone)/HUD/Players/Sub1/Status/Name  \"Player\"", 60f);
				b.Until("QuestProcessPanel(Clone)/HUD/Players/Sub1/Status/Name  \"Player 2\"");
				Assert.Empty(two.Thrown);
				b.Tap("tap QuestProcessPanel(Clone)/HUD/Commands/AutoAttack");
				Assert.True(Tap("tap QuestProcessPanel(Clone)/HUD/Commands/AutoAttack"));
				Until("dialog Reward (QuestRewardDialogController)", 60f);
				b.Until("dialog Reward (QuestRewardDialogController)");
				// Each goes on through its results (/quest/reward) back to the room's lobby, where the two stand again.
				Until("QuestLobbyPanel(Clone)/UI/Players/Player1/Status/Name  \"Player 2\"", 60f, "/Panel/Next");
				b.Until("QuestLobbyPanel(Clone)/UI/Players/Player1/Status/Name  \"Player\"", 60f, "/Panel/Next");
				Assert.True(Global.UserService.OwnUser.CurrentJob.exp > exp);

				// Each goes home from the lobby (it leaves the room, then /quest/retire): B first, and A's lobby lists A alone, no
				// alert; then A, whose next Party is a lobby of its own.
				string room = Room.Instance.RoomID;
				b.Tap("tap QuestLobbyPanel(Clone)/UI/Buttons/BackToMyPage/Enabled");
				Assert.True(Engine.RunUntil(() => Room.Instance.Users.Count == 1, 20f), Screen());
				Engine.RunUntil(() => false, 2f);
				Until("QuestLobbyPanel(Clone)/UI/Players/Player1/Status/Name  \"Player 2\"");
				Assert.DoesNotContain("QuestAlertError", Screen());
				Assert.DoesNotContain("/Status/Name  \"Player\"", Screen());
				Assert.True(Tap("tap QuestLobbyPanel(Clone)/UI/Buttons/BackToMyPage/Enabled"));
				Until("tap QuestTopPanel(Clone)/Footer/MultiPlay", 60f);
				Engine.RunUntil(() => false, 2f);
				Assert.True(Tap("tap QuestTopPanel(Clone)/Footer/MultiPlay"));
				Play.Shown("MultiPlayEntranceDialog");
				Assert.True(Tap("tap MultiPlayEntranceDialog(Clone)/Panel/Party"));
				Until("QuestLobbyPanel(Clone)/UI/QuestTitle/Title  \"QuestLobbyLabelNotSelectedStage\"");
				Assert.True(Engine.RunUntil(() => Room.Instance.Users != null && Room.Instance.Users.Count == 1, 10f), Screen());
				Assert.NotEqual(room, Room.Instance.RoomID);
				Assert.Contains(Global.UserService.OwnUser.uid.ToString(), Room.Instance.Users.Keys);
				// Home again, the two match by GPS near by into one lobby.
				Assert.True(Tap("tap QuestLobbyPanel(Clone)/UI/Buttons/BackToMyPage/Enabled"));
				Until("tap QuestTopPanel(Clone)/Footer/MultiPlay", 60f);
				Engine.RunUntil(() => false, 2f);
				b.Until("tap QuestTopPanel(Clone)/Footer/MultiPlay");
				MeetByGps(b);
			}
		}

		[Fact]
		public void AQuickMatchAloneFailsItsCancelGoesBackItsRetryMatchesTwoPlayersAskingForTheSameOpenStageIntoOneBattle()
		{
			using (var two = new Two())
			{
				var b = two.B;
				b.Tap("tap QuestTopPanel(Clone)/Footer/WorldMap");
				b.Until("Stages/Grid/List00000000001/Battle/Title  \"Slime Nest\"");
				// A asks alone, from the world's stages: its matching fails (the server's matching_seconds).
				void FailsAlone(string opener)
				{
					Assert.True(Tap(opener));
					Until("Stages/Grid/List00000000001/Battle/Title  \"Slime Nest\"");
					Engine.RunUntil(() => false, 1f);
					Assert.True(Tap("tap StageSelectDialog(Clone)/Panel/Stages/Grid/List00000000001/Battle/Go"));
					Until("dialog MatchingFailedDialog", 30f);
					Play.Shown("MatchingFailedDialog");
				}
				// The failed dialog's cancel goes back to the world map; from there, failed again, its retry matches anew while B asks.
				FailsAlone("tap QuestTopPanel(Clone)/Footer/WorldMap");
				Assert.True(Tap("tap MatchingFailedDialog(Clone)/Panel/No"));
				Play.Closed("MatchingFailedDialog");
				Until("tap WorldMapDialog(Clone)/Map/WorldRoot/World1/Image");
				Engine.RunUntil(() => false, 1f);
				FailsAlone("tap WorldMapDialog(Clone)/Map/WorldRoot/World1/Image");
				Assert.True(Tap("tap MatchingFailedDialog(Clone)/Panel/Yes"));
				Play.Closed("MatchingFailedDialog");
				b.Tap("tap StageSelectDialog(Clone)/Panel/Stages/Grid/List00000000001/Battle/Go");
				// The server pairs the two: both are in its battle, each with the other beside.
				Until("QuestProcessPanel(Clone)/HUD/Players/Sub1/Status/Name  \"Player\"", 60f);
				b.Until("QuestProcessPanel(Clone)/HUD/Players/Sub1/Status/Name  \"Player 2\"");
				Assert.True(Room.Instance.IsInQuest);
				Assert.Empty(two.Thrown);
			}
		}
	}
}
