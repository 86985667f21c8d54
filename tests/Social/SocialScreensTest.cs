using System;
using App;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests.Social
{
	/// <summary>
	/// The social jobs as a player runs them from Go: the tap lines of host/ on the chat, friend,
	/// guild and board screens, each result read from the screen.
	/// </summary>
	[Collection("Engine")]
	public class SocialScreensTest
	{
		static string Screen()
		{
			return global::Host.Player.Screen();
		}

		/// <summary>A tap line, then frames until the screen shows the text.</summary>
		static void Tap(string line, string shows)
		{
			Engine.RunUntil(() => !Global.SceneManager.dialogLoading && !Global.SceneManager.tabLoading, 5f);
			Assert.True(global::Host.Player.Tap(line), line);
			Assert.True(Engine.RunUntil(() => Screen().Contains(shows), 20f), "after " + line + " no " + shows + " in\n" + Screen());
		}

		/// <summary>A tap line, then frames until the screen no longer shows the text.</summary>
		static void TapGone(string line, string gone)
		{
			Engine.RunUntil(() => !Global.SceneManager.dialogLoading && !Global.SceneManager.tabLoading, 5f);
			Assert.True(global::Host.Player.Tap(line), line);
			Assert.True(Engine.RunUntil(() => !Screen().Contains(gone), 20f), "after " + line + " still " + gone + " in\n" + Screen());
		}

		/// <summary>A tap line, then frames, and still no text on the screen.</summary>
		static void TapShowsNo(string line, string none)
		{
			Engine.RunUntil(() => !Global.SceneManager.dialogLoading, 5f);
			Assert.True(global::Host.Player.Tap(line), line);
			Engine.RunUntil(() => false, 0.5f);
			Assert.DoesNotContain(none, Screen());
		}

		/// <summary>The buttons the screen shows on the row at that path (the ends of their tap lines).</summary>
		static string[] Buttons(string row)
		{
			var taps = Array.ConvertAll(Screen().Split('\n'), l => l.Trim().Split("  ")[0]);
			return Array.ConvertAll(Array.FindAll(taps, t => t.StartsWith("tap ") && t.Contains(row + "/")), t => t.Substring(t.LastIndexOf('/') + 1));
		}

		/// <summary>Go, closing the start's dialogs (all but the one named keep) until the screen shows the text.</summary>
		static void Go(string shows, string keep)
		{
			Engine.RunUntil(() => false, 0.2f);
			Assert.True(global::Host.Player.Tap("Go"));
			Assert.True(Engine.RunUntil(() =>
			{
				string screen = Screen();
				if (screen.Contains(shows)) return true;
				string close = Array.Find(screen.Split('\n'), l => l.Trim().StartsWith("tap ") && l.Trim().EndsWith("/Close") && !l.Contains(keep));
				if (close != null && !Global.SceneManager.dialogLoading) global::Host.Player.Tap(close.Trim());
				return false;
			}, 60f), "no " + shows + " in\n" + Screen());
		}

		/// <summary>A returning player's start (the data downloaded before) joins the chat after the main screen's ticker is up, and the ticker says so.</summary>
		[Fact]
		public void TheTickerTellsOfTheChatJoinedAtAReturningPlayersStart()
		{
			using (new Play.Game())
			{
				PreviewLabs.PlayerPrefs.SetBool(AppInitialize.InitialDownloadString, true);
				Go("View/Label  \"TickerMessageInitialized\"", "Ticker");
			}
		}

		[Fact]
		public void ChatSwitchesChannelByIdAndTheFeedNoticeIsAccepted()
		{
			using (var game = Play.MainScreen(data =>
			{
				((JArray)data["channels"]).Add(JObject.Parse("{'id': '7', 'name': 'Party', 'type': 'group', 'owner': 1002, 'cids': [1001, 1002]}"));
				((JArray)data["feed"]["notices"]).Add(JObject.Parse("{'id': 3, 'type': 'chat_invite', 'message': 'Come chat', 'url': 'chat?id=7', 'ins_date': '2026-01-01T00:00:00', 'sender': {'cid': 1002, 'name': 'Friend', 'job_id': 1, 'level': 2, 'is_gm': false}}"));
				// A group the player is not in yet, the first guild's invitation and the player's join request to it.
				((JArray)data["channels"]).Add(JObject.Parse("{'id': '8', 'name': 'Club', 'type': 'group', 'owner': 1002, 'cids': [1002]}"));
				((JArray)data["feed"]["notices"]).Add(JObject.Parse("{'id': 4, 'type': 'chat_invite', 'message': 'Join my club', 'url': 'chat?id=8', 'ins_date': '2026-01-01T00:00:00', 'sender': {'cid': 1002, 'name': 'Friend', 'job_id': 1, 'level': 2, 'is_gm': false}}"));
				((JArray)data["feed"]["notices"]).Insert(2, JObject.Parse("{'id': 5, 'type': 'guild_invite', 'message': 'Be first', 'url': 'guild?guild_id=1', 'ins_date': '2026-01-01T00:00:00', 'sender': {'cid': 1002, 'name': 'Friend', 'job_id': 1, 'level': 2, 'is_gm': false}}"));
				((JArray)data["feed"]["notices"]).Insert(3, JObject.Parse("{'id': 6, 'type': 'guild_requesting', 'message': 'Asked the first', 'url': 'guild?guild_id=1', 'ins_date': '2026-01-01T00:00:00', 'sender': {'cid': 1002, 'name': 'Friend', 'job_id': 1, 'level': 2, 'is_gm': false}}"));
				((JArray)data["guild_requests"]).Add(JObject.Parse("{'kind': 'invite', 'guild_id': 1, 'cid': 1001}"));
				((JArray)data["guild_requests"]).Add(JObject.Parse("{'kind': 'join', 'guild_id': 1, 'cid': 1001}"));
			}))
			{
				Tap("tap Footer/Chat", "dialog ChatDialog");
				Tap("type OpenTab/ChannelId = 123", "\"123\"");
				Tap("tap OpenTab/Change", "\"OpenChannelIdError\"");
				TapGone("tap MiniAlertDialog(Clone)/Panel/Yes", "MiniAlertDialog");
				Tap("type OpenTab/ChannelId = 5", "\"5\"");
				Tap("tap OpenTab/Change", "OpenTab/RoomName  \"5\"");

				Tap("tap Tabs/Feed", "\"Stranger wants to be friends\"");
				TapGone("tap Feeds/Grid/List00000000000/Submit", "\"Stranger wants to be friends\"");
				Assert.True(Engine.RunUntil(() => App.Util.FriendManager.IsFriend(1003), 10f));
				// The main screen's Chat button, the user read again, counts the notices still waiting: five of the six.
				Assert.True(Engine.RunUntil(() => Play.Label("Footer/Chat") == "5", 10f), Screen());
				// The feed reopened (the same notices, its rows made anew): the guild invitation is accepted, the player joins that guild;
				// the first guild's invitation is rejected and the join request to it cancelled.
				Tap("tap Tabs/Feed", "\"Join us\"");
				TapGone("tap Feeds/Grid/List00000000000/Submit", "\"Join us\"");
				TapGone("tap Feeds/Grid/List00000000000/Ignore", "\"Be first\"");
				TapGone("tap Feeds/Grid/List00000000000/Ignore", "\"Asked the first\"");
				Assert.True(Engine.RunUntil(() => Global.UserService.OwnGuild.id == 2, 10f));
				// The server counts the two notices left, the guild's three answered, as /user/get reads back.
				Play.Run(Global.UserService.RequestOwnUser(false));
				Assert.Equal(2, Global.UserService.OwnUser.arrival_counts.notices);
				// The guild's channel comes with the channel list that the join reloads.
				Assert.True(Engine.RunUntil(() => PhotonClient.ChatManager.Instance.ChatInChannelType[App.Model.Chat.ChannelType.guild].Count == 1, 10f));
				Tap("tap Tabs/Guild", "GuildTab/Name  \"Second Guild\"");
				// The feed reopened keeps none of the three.
				Tap("tap Tabs/Feed", "\"Come chat\"");
				Assert.True(Engine.RunUntil(() => !Global.SceneManager.tabLoading, 10f));
				Assert.DoesNotContain("\"Join us\"", Screen());
				Assert.DoesNotContain("\"Be first\"", Screen());
				Assert.DoesNotContain("\"Asked the first\"", Screen());
				// The group chat the player is already in: its notice's alert closes on its button and the group's tab opens.
				Tap("tap Feeds/Grid/List00000000000/Submit", "\"AlreadyJoinMessage\"");
				TapGone("tap MiniAlertDialog(Clone)/Panel/Yes", "MiniAlertDialog");
				Assert.Contains("GroupTab/Name  \"Party\"", Screen());
				// A group the player is not in: joined, its chat opens with both members, no alert.
				Tap("tap Tabs/Feed", "\"Join my club\"");
				Tap("tap Feeds/Grid/List00000000000/Submit", "GroupTab/Name  \"Club\"");
				Assert.DoesNotContain("MiniAlertDialog", Screen());
				Assert.Equal(new[] { 1002, 1001 }, Array.Find(Global.ChatService.channels, c => c.id == "8").cids);
				// Nor after a restart: the feed is empty, the Chat button counts none.
				game.Restart();
				Go("tap QuestTopPanel", "Ticker");
				Assert.True(Engine.RunUntil(() => Play.Label("Footer/Chat") == "0", 10f), Screen());
				Tap("tap Footer/Chat", "dialog ChatDialog");
				Tap("tap Tabs/Feed", "dialog ChatDialog");
				Engine.RunUntil(() => false, 1f);
				Assert.DoesNotContain("Feeds/Grid/List0", Screen());
				Tap("tap ChatDialog(Clone)/Panel/Close", "tap QuestTopPanel");
				Tap("tap Footer/Friend", "dialog FriendEntranceDialog");
				Tap("tap FriendEntranceDialog(Clone)/Panel/Friend", "FriendsTab/List/Grid/List00000000001  \"Stranger\"");
			}
		}

		[Fact]
		public void FriendsAreSearchedRequestedAcceptedAndRemoved()
		{
			// Wanderer asked too, and Rookie is blocked.
			using (Play.MainScreen(d => { d["others"][2]["friend_status"] = "waiting"; d["others"][4]["friend_status"] = "blacklistmine"; }))
			{
				Tap("tap Footer/Friend", "dialog FriendEntranceDialog");
				Tap("tap FriendEntranceDialog(Clone)/Panel/Friend", "FriendsTab/List/Grid/List00000000000  \"Friend\"");
				// The counts as the server holds them: one friend of 50, two requests to the player, none sent.
				Assert.Contains("FriendsTab/Count  \"1/50\"", Screen());
				Assert.Contains("Tabs/Pending/Unread  \"2\"\n  tap FriendDialog(Clone)/Panel/Tabs/Search\n  FriendDialog(Clone)/Panel/Tabs/Search/Unread  \"0\"", Screen());
				// Each tab's rows offer that tab's buttons only: a friend's Remove, a request's Accept and Reject.
				Assert.Equal(new[] { "Remove" }, Buttons("FriendsTab/List/Grid/List00000000000"));
				Tap("tap Tabs/Pending", "PendingTab/List/Grid/List00000000001  \"Wanderer\"");
				Assert.Equal(new[] { "Accept", "Reject" }, Buttons("PendingTab/List/Grid/List00000000001"));
				TapGone("tap PendingTab/List/Grid/List00000000001/Reject", "PendingTab/List/Grid/List00000000001");
				TapGone("tap PendingTab/List/Grid/List00000000000/Accept", "PendingTab/List/Grid/List00000000000");
				Tap("tap Tabs/Friends", "FriendsTab/List/Grid/List00000000001  \"Stranger\"");
				Tap("tap Tabs/Friends", "FriendsTab/Count  \"2/50\"");
				TapGone("tap FriendsTab/List/Grid/List00000000000/Remove", "FriendsTab/List/Grid/List00000000001");

				Tap("tap Tabs/Search", "tap FriendDialog(Clone)/Panel/SearchTab/SnsShare");
				Tap("tap SearchTab/SnsShare", "tap FriendDialog(Clone)/Panel/SearchTab/Search");
				Tap("type SearchUid = 1005", "\"1005\"");
				Tap("tap SearchTab/Search", "SearchTab/List/Grid/List00000000000  \"Newcomer\"");
				Tap("tap SearchTab/List/Grid/List00000000000/Request", "tap FriendDialog(Clone)/Panel/SearchTab/List/Grid/List00000000000/Cancel");
				Assert.True(Engine.RunUntil(() => Screen().Contains("Tabs/Search/Unread  \"1\""), 10f), Screen());
				Tap("tap SearchTab/List/Grid/List00000000000/Cancel", "tap FriendDialog(Clone)/Panel/SearchTab/List/Grid/List00000000000/Request");
				Assert.Equal(new[] { "Request" }, Buttons("SearchTab/List/Grid/List00000000000"));
				Tap("type SearchUid = Rook", "\"Rook\"");
				Tap("tap SearchTab/Search", "SearchTab/List/Grid/List00000000000  \"Rookie\"");
				Assert.Equal(new[] { "Unblock" }, Buttons("SearchTab/List/Grid/List00000000000"));
				// Unblocked, they are offered the request at the next search.
				TapShowsNo("tap SearchTab/List/Grid/List00000000000/Unblock", "MiniAlertDialog");
				Tap("tap SearchTab/Search", "tap FriendDialog(Clone)/Panel/SearchTab/List/Grid/List00000000000/Request");
				Tap("type SearchUid = Nobody", "\"Nobody\"");
				TapGone("tap SearchTab/Search", "SearchTab/List/Grid/List0");
			}
		}

		/// <summary>Requests already sent count toward the friend limit: with one friend and a limit of two, a second request is refused.</summary>
		[Fact]
		public void AFriendRequestPastTheLimitIsRefused()
		{
			using (Play.MainScreen(d => d["player"]["status"]["max_friend_num"] = 2))
			{
				Tap("tap Footer/Friend", "dialog FriendEntranceDialog");
				Tap("tap FriendEntranceDialog(Clone)/Panel/Friend", "FriendsTab/List/Grid/List00000000000  \"Friend\"");
				Tap("tap Tabs/Search", "tap FriendDialog(Clone)/Panel/SearchTab/SnsShare");
				Tap("tap SearchTab/SnsShare", "tap FriendDialog(Clone)/Panel/SearchTab/Search");
				foreach (string name in new[] { "Newcomer", "Rookie" })
				{
					Tap("type SearchUid = " + name, "\"" + name + "\"");
					Tap("tap SearchTab/Search", "SearchTab/List/Grid/List00000000000  \"" + name + "\"");
					Tap("tap SearchTab/List/Grid/List00000000000/Request", name == "Rookie" ? "FriendCanNotRequestMessage" : "SearchTab/List/Grid/List00000000000/Cancel");
				}
			}
		}

		/// <summary>A friend's info invites them to the player's group chat; the chat's group tab shows that group.</summary>
		[Fact]
		public void AFriendIsInvitedToAGroupChatAndTheGroupTabShowsIt()
		{
			using (Play.MainScreen(d => ((Newtonsoft.Json.Linq.JArray)d["channels"]).Add(Newtonsoft.Json.Linq.JObject.Parse("{'id':'7','name':'Party','type':'group','owner':1001,'cids':[1001]}"))))
			{
				Tap("tap Footer/Friend", "dialog FriendEntranceDialog");
				Tap("tap FriendEntranceDialog(Clone)/Panel/Friend", "FriendsTab/List/Grid/List00000000000  \"Friend\"");
				Tap("tap FriendsTab/List/Grid/List00000000000", "PlayerInfoDialog(Clone)/Panel/Friend  \"ButtonLabelTextFriendChat\"");
				Tap("tap PlayerInfoDialog(Clone)/Panel/InviteGroup", "SelectGroupChatDialog(Clone)/Panel/Groups/Title/Right  \"Party\"");
				Tap("tap Groups/Title", "Groups/DropList/Scroll/Grid/List00000000000");
				TapGone("tap Groups/DropList/Scroll/Grid/List00000000000", "Groups/DropList/Scroll/Grid/List00000000000");
				TapGone("tap SelectGroupChatDialog(Clone)/Panel/Invite", "SelectGroupChatDialog");
				Tap("tap PlayerInfoDialog(Clone)/Panel/InviteGroup", "SelectGroupChatDialog(Clone)/Panel/Alert  \"NoSelectableGroupChat\"");
				TapGone("tap SelectGroupChatDialog(Clone)/Panel/Close", "SelectGroupChatDialog");
				TapGone("tap PlayerInfoDialog(Clone)/Panel/Close", "PlayerInfoDialog");
				TapGone("tap FriendDialog(Clone)/Panel/Close", "FriendDialog");
				Tap("tap Footer/Chat", "dialog ChatDialog");
				Tap("tap Tabs/Group", "GroupTab/Name  \"Party\"");
			}
		}

		/// <summary>A friend's info opens the chat on the personal tab, at the channel with that friend (the second of two).</summary>
		[Fact]
		public void AFriendsInfoOpensThePersonalChatWithThem()
		{
			using (Play.MainScreen(d => d["others"][1]["friend_status"] = "friend"))
			{
				Tap("tap Footer/Friend", "dialog FriendEntranceDialog");
				Tap("tap FriendEntranceDialog(Clone)/Panel/Friend", "FriendsTab/List/Grid/List00000000001  \"Stranger\"");
				Tap("tap FriendsTab/List/Grid/List00000000001", "PlayerInfoDialog(Clone)/Panel/Friend  \"ButtonLabelTextFriendChat\"");
				Tap("tap PlayerInfoDialog(Clone)/Panel/Friend", "PersonalTab/Name  \"Stranger\"");
				Play.Closed("PlayerInfoDialog");
			}
		}

		/// <summary>A friend's status, from their info, reports them.</summary>
		[Fact]
		public void AnotherPlayerIsReportedFromTheirStatus()
		{
			using (Play.MainScreen())
			{
				Tap("tap Footer/Friend", "dialog FriendEntranceDialog");
				Tap("tap FriendEntranceDialog(Clone)/Panel/Friend", "FriendsTab/List/Grid/List00000000000  \"Friend\"");
				// Their name and level (Fighter level 3, 60 exp, in server-data.json), on their info and their status.
				Tap("tap FriendsTab/List/Grid/List00000000000", "PlayerInfoDialog(Clone)/Panel/Name  \"Friend\"");
				Assert.Contains("PlayerInfoDialog(Clone)/Panel/Level  \"3\"", Screen());
				// Their HP: the masters' Fighter level 3.
				Assert.Contains("PlayerInfoDialog(Clone)/Panel/Params/Hp  \"160\"", Screen());
				Tap("tap PlayerInfoDialog(Clone)/Panel/Status", "StatusSummaryDialog(Clone)/Panel/Name  \"Friend\"");
				Assert.Contains("StatusSummaryDialog(Clone)/Panel/Job  \"Fighter\"\n  StatusSummaryDialog(Clone)/Panel/Level  \"3\"\n  StatusSummaryDialog(Clone)/Panel/Exp  \"60\"", Screen());
				Assert.Contains("StatusSummaryDialog(Clone)/Panel/Params/Hp  \"160\"", Screen());
				Tap("tap View/Other/Report", "ReportUserDialog(Clone)/Panel/Title  \"ReportFriendDialogTitle\"");
				Tap("type ReportUserDialog(Clone)/Panel/Text = Rude words", "\"Rude words\"");
				Tap("tap ReportUserDialog(Clone)/Panel/Report", "\"FriendReported\"");
				TapGone("tap MiniAlertDialog(Clone)/Panel/Yes", "ReportUserDialog");
			}
		}

		/// <summary>A stage row's board button opens that stage's board: its post is read, an empty post is not sent,
		/// a post is added, and the other player's post is liked (its cancel shows, on the board opened again too) and unliked (its like shows again).</summary>
		[Fact]
		public void AStagesBoardIsReadPostedOnAndLiked()
		{
			using (Play.MainScreen())
			{
				Tap("tap Footer/WorldMap", "Battle/Go");
				Tap("tap StageSelectDialog(Clone)/Panel/Stages/Grid/List00000000001/BoardButton", "Posts/Grid/List00000000000/Text  \"Mind the slimes\"");
				TapShowsNo("tap BulletinBoardDialog(Clone)/Panel/Send", "Posts/Grid/List00000000001");
				Tap("type BulletinBoardDialog(Clone)/Panel/Message = Who is coming?", "\"Who is coming?\"");
				Tap("tap BulletinBoardDialog(Clone)/Panel/Send", "Posts/Grid/List00000000001");
				Assert.Contains("\"Who is coming?\"", Screen());
				Tap("tap Posts/Grid/List00000000000/Like", "Posts/Grid/List00000000000/LikeCount  \"1\"");
				TapGone("tap BulletinBoardDialog(Clone)/Panel/Close", "BulletinBoardDialog");
				Tap("tap StageSelectDialog(Clone)/Panel/Stages/Grid/List00000000001/BoardButton", "List00000000000/LikeCancel\n");
				Assert.DoesNotContain("List00000000000/Like\n", Screen());
				Tap("tap Posts/Grid/List00000000000/LikeCancel", "Posts/Grid/List00000000000/LikeCount  \"0\"");
				Assert.Contains("List00000000000/Like\n", Screen());
				Assert.DoesNotContain("List00000000000/LikeCancel\n", Screen());
			}
		}

		[Fact]
		public void HelperIsThankedFootprintsAndTheInviteCampaignAreShown()
		{
			// The day's first start shows who took the player along as helper.
			using (new Play.Game())
			{
				Go("HelperReportDialog(Clone)/Panel/List/Grid/List00000000000  \"Stranger\"", "HelperReport");
				// One helper and the exp it earned (server-data.json's footprint).
				Assert.Contains("HelperReportDialog(Clone)/Panel/Count  \"1\"\n  HelperReportDialog(Clone)/Panel/Exp  \"20\"", Screen());
				TapGone("tap HelperReportDialog(Clone)/Panel/Thanks", "HelperReportDialog");

				Tap("tap Footer/Friend", "dialog FriendEntranceDialog");
				Tap("tap FriendEntranceDialog(Clone)/Panel/FootPrint", "HelpTab/List/Grid/List00000000000  \"Friend\"");
				Assert.Contains("HelpedTab/List/Grid/List00000000000  \"Stranger\"", Screen());
				// A friend's row offers nothing, a request's its Accept, which makes them a friend.
				Assert.Empty(Buttons("HelpTab/List/Grid/List00000000000"));
				Assert.Equal(new[] { "Accept" }, Buttons("HelpedTab/List/Grid/List00000000000"));
				TapGone("tap HelpedTab/List/Grid/List00000000000/Accept", "HelpedTab/List/Grid/List00000000000/Accept");
				TapGone("tap FootPrintDialog(Clone)/Panel/Close", "FootPrintDialog");

				Tap("tap Footer/Friend", "dialog FriendEntranceDialog");
				Tap("tap FriendEntranceDialog(Clone)/Panel/Invite", "tap FriendInviteDialog(Clone)/Panel/CampaignTab/Invite");
				Tap("tap CampaignTab/Invite", "tap FriendInviteDialog(Clone)/Panel/SnsTab/Share");
				Tap("tap Tabs/Candidates", "CandidatesTab/List/Grid/List00000000000/Name  \"Friend\"");
			}
		}

		[Fact]
		public void GuildIsFoundedSetUpRenamedAndHandedOn()
		{
			using (Play.MainScreen())
			{
				Tap("tap Footer/Guild", "dialog GuildEntranceDialog");
				Tap("tap GuildEntranceDialog(Clone)/Panel/Organize", "dialog OrganizeGuildDialog");
				Tap("tap Detail/Create/Enabled", "dialog InitializeGuildInfoDialog");
				Tap("type InitializeGuildInfoDialog(Clone)/Panel/Name = Dawn", "\"Dawn\"");
				Tap("type InitializeGuildInfoDialog(Clone)/Panel/Description = We explore", "\"We explore\"");
				Tap("type InitializeGuildInfoDialog(Clone)/Panel/Slogan = Onward", "\"Onward\"");
				foreach (string combo in new[] { "Date", "Time", "Member0", "Feature0" })
				{
					Tap("tap InitializeGuildInfoDialog(Clone)/Panel/" + combo + "/Title", combo + "/DropList/Scroll/Grid/List00000000001");
					TapGone("tap " + combo + "/DropList/Scroll/Grid/List00000000001", combo + "/DropList/Scroll/Grid/List00000000001");
				}
				Tap("tap InitializeGuildInfoDialog(Clone)/Panel/Ok", "GuildRegistText");
				TapGone("tap MiniAlertDialog(Clone)/Panel/Yes", "MiniAlertDialog");

				// The leader's guild top: its name and settings changed, its achievements, its members.
				Tap("tap Footer/Guild", "dialog GuildEntranceDialog");
				Tap("tap GuildEntranceDialog(Clone)/Panel/Recommend", "GuildTopDialog(Clone)/Panel/Name  \"Dawn\"");
				Tap("tap Mine/Option", "dialog GuildOptionDialog");
				Tap("tap GuildOptionDialog(Clone)/Panel/ChangeName", "dialog GuildNameChangeDialog");
				Tap("type GuildNameChangeDialog(Clone)/Panel/Name = Dusk", "\"Dusk\"");
				Tap("tap GuildNameChangeDialog(Clone)/Panel/Ok", "GuildTopDialog(Clone)/Panel/Name  \"Dusk\"");
				Tap("tap GuildOptionDialog(Clone)/Panel/ChangeInfo", "UpdateGuildInfoDialog(Clone)/Panel/Description/Text  \"We explore\"");
				Tap("type UpdateGuildInfoDialog(Clone)/Panel/Description = We rest", "\"We rest\"");
				Tap("tap UpdateGuildInfoDialog(Clone)/Panel/Ok", "GuildUpdateSettingText");
				TapGone("tap MiniAlertDialog(Clone)/Panel/Yes", "MiniAlertDialog");
				Tap("tap GuildOptionDialog(Clone)/Panel/AchievementList", "GuildAchievementListDialog(Clone)/Panel/List/Grid/List00000000001/Title  \"Founded\"");
				TapGone("tap GuildAchievementListDialog(Clone)/Panel/Close", "GuildAchievementListDialog");
				Assert.Equal("We rest", Global.UserService.OwnGuild.description);

				// Two players asked to join: both are let in, one is made sub-leader, the other dismissed, then the lead is handed on.
				Tap("tap Mine/Members", "dialog GuildOwnMemberDialog");
				Tap("tap Tabs/Pending", "PendingTab/List/Grid/List00000000001  \"Rookie\"");
				Assert.Contains("Tabs/Pending/Unread  \"2\"", Screen());
				TapGone("tap PendingTab/List/Grid/List00000000001/Accept", "PendingTab/List/Grid/List00000000001");
				TapGone("tap PendingTab/List/Grid/List00000000000/Accept", "PendingTab/List/Grid/List00000000000");
				Tap("tap Tabs/Members", "MembersTab/List/Grid/List00000000002");
				TapGone("tap GuildOwnMemberDialog(Clone)/Panel/Close", "GuildOwnMemberDialog");
				Tap("tap GuildOptionDialog(Clone)/Panel/SubLeader", "GuildSubLeaderDialog(Clone)/Panel/List/Grid/List00000000000  \"Newcomer\"");
				Tap("tap GuildSubLeaderDialog(Clone)/Panel/List/Grid/List00000000000/ChangeSubLeader", "GuildAddSubLeaderMessage");
				TapGone("tap MiniAlertDialog(Clone)/Panel/Yes", "MiniAlertDialog");
				TapGone("tap GuildSubLeaderDialog(Clone)/Panel/Close", "GuildSubLeaderDialog");
				Tap("tap GuildOptionDialog(Clone)/Panel/Fire", "GuildFireDialog(Clone)/Panel/List/Grid/List00000000001  \"Rookie\"");
				Tap("tap GuildFireDialog(Clone)/Panel/List/Grid/List00000000001/Fire", "GuildFireMemberMessage");
				Tap("tap MiniDangerConfirmDialog(Clone)/Panel/Yes", "GuildFireMemberDoneMessage");
				TapGone("tap MiniAlertDialog(Clone)/Panel/Yes", "MiniAlertDialog");
				TapGone("tap GuildFireDialog(Clone)/Panel/Close", "GuildFireDialog");
				Tap("tap GuildOptionDialog(Clone)/Panel/Transfer", "GuildTransferDialog(Clone)/Panel/List/Grid/List00000000000  \"Newcomer\"");
				Tap("tap GuildTransferDialog(Clone)/Panel/List/Grid/List00000000000/ChangeLeader", "GuildChangeLeaderMessage");
				Tap("tap MiniDangerConfirmDialog(Clone)/Panel/Yes", "GuildChangeLeaderDoneMessage");
				Assert.Equal(1005, Global.UserService.OwnGuild.leader_cid);
				Assert.Empty(Global.UserService.OwnGuild.sub_leader_cids);
				Assert.Equal(new[] { Global.UserService.OwnUser.cid, 1005 }, Global.UserService.OwnGuild.member_cids);
			}
		}

		/// <summary>A name that finds no guild lists none; an open guild found by name is joined from its top, then left from the guild's options.</summary>
		[Fact]
		public void AnOpenGuildIsJoinedAndLeft()
		{
			using (Play.MainScreen())
			{
				Tap("tap Footer/Guild", "dialog GuildEntranceDialog");
				Tap("tap GuildEntranceDialog(Clone)/Panel/Find", "dialog SearchGuildDialog");
				Tap("tap Tabs/Name", "tap SearchGuildDialog(Clone)/Panel/NameTab/Search");
				Tap("type SearchName = Nobody", "\"Nobody\"");
				TapShowsNo("tap NameTab/Search", "NameTab/List/Grid/List0");
				Tap("type SearchName = First", "\"First\"");
				Tap("tap NameTab/Search", "NameTab/List/Grid/List00000000000  \"First Guild\"");
				Tap("tap NameTab/List/Grid/List00000000000", "GuildOtherUserTopDialog(Clone)/Panel/Name  \"First Guild\"");
				Tap("tap Other/Request", "GuildJoinedMessage");
				TapGone("tap MiniAlertDialog(Clone)/Panel/Yes", "MiniAlertDialog");
				TapGone("tap GuildOtherUserTopDialog(Clone)/Panel/Close", "GuildOtherUserTopDialog");
				TapGone("tap SearchGuildDialog(Clone)/Panel/Close", "SearchGuildDialog");
				Tap("tap Footer/Guild", "dialog GuildEntranceDialog");
				Tap("tap GuildEntranceDialog(Clone)/Panel/Recommend", "dialog GuildTopDialog");
				Tap("tap Mine/Option", "dialog GuildOptionDialog");
				Tap("tap GuildOptionDialog(Clone)/Panel/Quit", "GuildQuitTitle");
				Tap("tap ConfirmDialog(Clone)/Panel/Yes", "GuildQuitResultMessage");
				TapGone("tap MiniAlertDialog(Clone)/Panel/Yes", "GuildOptionDialog");
				Assert.True(Engine.RunUntil(() => Global.UserService.OwnGuild.id == 0, 10f));
				Tap("tap Footer/Guild", "dialog GuildEntranceDialog");
				Tap("tap GuildEntranceDialog(Clone)/Panel/Recommend", "GuildNotJoinMessage");
			}
		}

		[Fact]
		public void AnotherGuildIsFoundByNameAndAskedToJoin()
		{
			using (Play.MainScreen())
			{
				Tap("tap Footer/Guild", "dialog GuildEntranceDialog");
				Tap("tap GuildEntranceDialog(Clone)/Panel/Find", "dialog SearchGuildDialog");
				Tap("tap Tabs/Name", "tap SearchGuildDialog(Clone)/Panel/NameTab/Search");
				Tap("type SearchName = Second", "\"Second\"");
				Tap("tap NameTab/Search", "NameTab/List/Grid/List00000000000  \"Second Guild\"");
				Tap("tap NameTab/List/Grid/List00000000000", "dialog GuildOtherUserTopDialog");
				Tap("tap Other/Request", "dialog GuildRequestDialog");
				Tap("type GuildRequestDialog(Clone)/Panel/Message = Let me in", "\"Let me in\"");
				Tap("tap GuildRequestDialog(Clone)/Panel/Send", "Other/Request  \"GuildRequestCancelLabel\"");
			}
		}
	}
}
