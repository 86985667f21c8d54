/*
 * Top dialog for one guild, which is either the player's own guild or another guild. OnLoad reads
 * "guild" from the request and fills the view through InitializeGuildStatus. It then waits for the
 * custom background on the current QuestTopPanelController. When the serialized isMyGuild flag is
 * set, it also starts the ticker, avatar and member-badge coroutines without waiting, and hides
 * the panel avatar. It then loads at most three achievements before calling the base OnLoad.
 * InitializeGuildStatus picks the button set by comparing guild ids, and is called again with
 * refreshed data after a join or a request cancel. OnUnload undoes the avatar and background
 * changes. The click handlers open the mission, shop, member, option and request dialogs.
 */
using System;
using System.Collections;
using App.Util;
using App.Controller.Quest;
using App.View.Common;
using App.View.Common.Button;
using App.Model;
using UnityEngine;

namespace App.Controller.Guild{
    /// <summary>
    /// ギルド画面ダイアログ
    /// </summary>
	public class GuildTopDialogController : DialogController {
        /// <summary>
        /// 表示できる戦功の数量
        /// </summary>
		const int ARCHIEVEMENT_NUM = 3;

        /// <summary>
        /// ギルド
        /// </summary>
		Model.Guild guild = null;

        /// <summary>
        /// アバター
        /// </summary>
        [SerializeField]
		AvatarRenderTexture avatarView;

        /// <summary>
        /// レンダーテキスト
        /// </summary>
        [SerializeField]
		GameObject renderTexture;

        /// <summary>
        /// ギルドのメンバータイプの文字列
        /// </summary>
        [SerializeField]
		TextView memberTextView;

        /// <summary>
        /// ギルドの特徴の文字列
        /// </summary>
        [SerializeField]
		TextView characterinsticTextView;

        /// <summary>
        /// 自分のギルドの場合のボタンを纏めたtweenコンポーネント
        /// </summary>
        [SerializeField]
		GameObject myGuildButtons;

        /// <summary>
        /// 他のギルドの場合のボタンを纏めたtweenコンポーネント
        /// </summary>
        [SerializeField]
		GameObject otherGuildButtons;
        
        /// <summary>
        /// ギルド申請ボタンオブジェクト
        /// </summary>
		[SerializeField]
		ButtonBase requestButton;
        /// <summary>
        /// ギルド申請ボタンのラベル
        /// </summary>
		[SerializeField]
		TextView requestLabel;
        
        /// <summary>
        /// ミッションの包みバッジ
        /// </summary>
		[SerializeField]
		UIPanel missionReadyPanel;
        /// <summary>
        /// ショップの包みバッジ
        /// </summary>
		[SerializeField]
        UIPanel shopReadyPanel;

        /// <summary>
        /// ギルドのメンバーの包みオブジェクト
        /// </summary>
		[SerializeField]
		GameObject memberBadge;

        /// <summary>
        /// ギルドのメンバーの数量を表すバッジ上のテキスト
        /// </summary>
		[SerializeField]
		TextView memberBadgeLabel;

        /// <summary>
        /// 戦功リスト
        /// </summary>
		[SerializeField]
		ScrollView achievementListview;


        /// <summary>
        /// 自分のギルドの場合は［真］、そうでない場合は［偽］
        /// </summary>
		[SerializeField]
		bool isMyGuild = true;

        /// <summary>
        /// ローディング
        /// </summary>
        /// <param name="request"><see cref="DialogController.Load"/>に渡されたリクエスト</param>
		public override IEnumerator OnLoad(ControllerRequest request){
			// This local shadows the field; the field itself is set inside InitializeGuildStatus.
			Model.Guild guild = request.Get<Model.Guild>("guild");

			// When the request has no "requestDisable" entry, the join button is not
			// force-disabled.
			InitializeGuildStatus(
				guild,
				request.Has("requestDisable")?request.Get<bool>("requestDisable"):false
                );

			// The cast requires the current panel to be a QuestTopPanelController. The load waits
			// here until the background is loaded.
			yield return CoroutineWrapper.BeginCoroutine( ((App.Controller.Quest.QuestTopPanelController)Global.SceneManager.GetCurrentPanel()).LoadCustomBG("omm000057", Localization.Get("GuildBGText"), this), null );

			// isMyGuild is set in the inspector and does not depend on the id comparison in
			// InitializeGuildStatus.
			if(isMyGuild){
                onCloseStart = request.Get<DialogController.OnCloseStart>("OnCloseStart");

                // These three coroutines run alongside the rest of OnLoad and are not awaited.
                CoroutineWrapper.BeginCoroutine(SySingleton<TickerManager>.Instance.ShowTicker(GetType()), null);
				CoroutineWrapper.BeginCoroutine(BuildAvatarRoutine(), null);
				CoroutineWrapper.BeginCoroutine(RequestMemberRoutine(), null);
				((App.Controller.Quest.QuestTopPanelController)Global.SceneManager.GetCurrentPanel()).SetActiveAvatar(false);
			}

			// ギルド戦功リスト
			yield return CoroutineWrapper.BeginCoroutine(ShowGuildAchievementListDialog(guild.id), null);

			// The base load runs last, after the achievement list has been filled.
			yield return CoroutineWrapper.BeginCoroutine(base.OnLoad(request), null);
		}

        /// <summary>
        /// ギルドメンバーリストを作るためのコルーチン
        /// </summary>
        /// <returns>コルーチン</returns>
		IEnumerator RequestMemberRoutine(){
			yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestOwnMemberList(false), null);

			// The badge count is pending plus requesting; for example, 2 pending and 1 requesting
			// shows "3", and a count of 0 hides the badge.
			var totalNotice = Global.GuildService.responseOwnGuildMemberList.pending.Length + Global.GuildService.responseOwnGuildMemberList.requesting.Length;

			memberBadge.gameObject.SetActive(totalNotice > 0);
			memberBadgeLabel.text = totalNotice.ToString();
		}

        /// <summary>
        /// ギルドアバターをレンダートキストにビルドする。
        /// </summary>
        /// <returns>コルーチン</returns>
		IEnumerator BuildAvatarRoutine(){
			// Waits 0.3 seconds, then waits for the avatar cache to finish building the player's
			// avatar before assigning it.
			yield return new WaitForSeconds(0.3f);
			yield return CoroutineWrapper.BeginCoroutine(SySingleton<App.View.Actor.AvatarCache>.Instance.WaitForBuilding(Global.UserService.OwnUser.status.uid), null);
			avatarView.SetAvatarToGuild(Global.UserService.OwnUser.status);
			// The parent collider stays disabled while the dialog is open; OnUnload enables it
			// again.
			avatarView.GetComponentInParent<BoxCollider>().enabled = false;
		}


        /// <summary>
        /// ギルドを初期化する
        /// </summary>
        /// <param name="guild">ギルド</param>
        /// <param name="requestDisable">リクエストを無効にするかどうか<c>true</c>else<c>false</c></param>
		public void InitializeGuildStatus(Model.Guild guild, bool requestDisable = false){
			// Stored so that later handlers (member, option, request and achievement buttons, and
			// joinGuild) act on this guild.
			this.guild = guild;

			if(this.guild.id == Global.UserService.OwnGuild.id){ 
				myGuildButtons   .SetActive(true);
				otherGuildButtons.SetActive(false);
				// guild_active_num is only pushed for the player's own guild.
				dispatcher.Set("guild_active_num", Global.UserService.OwnUser.arrival_counts.guildActiveNum);
			}else{
				myGuildButtons   .SetActive(false);
				otherGuildButtons.SetActive(true);

				// Every condition must hold: the guild is below its member cap, the status is
				// open, request or other_request, the player has no guild (OwnGuild.id is 0), and
				// the caller did not disable requests. A guild with 30 of 30 members stays
				// disabled whatever its status.
				requestButton.buttonEnabled = this.guild.max_member_count > this.guild.member_count && (this.guild.status == "open" || this.guild.status == "request" || this.guild.status == "other_request") && Global.UserService.OwnGuild.id == 0 && !requestDisable;
				// join_condition 2 shows the join label. Otherwise, status "request" shows the
				// cancel label, and any other status shows the request label.
				requestLabel.text = guild.join_condition == 2 ? Localization.Get("GuildJoinLabel") : guild.status == "request" ? Localization.Get("GuildRequestCancelLabel") : Localization.Get("GuildRequestLabel");
			}

			dispatcher.Set("guild", guild);

			// Each member-type id is looked up in GuildInformation.member, localized and joined
			// with newlines; the final newline is trimmed off.
			var member = string.Empty;
            if (guild.member_type != null)
            {
                foreach (var a in guild.member_type)
                    member += Localization.Get(GuildInformation.member[a]) + "\n";
            }
			memberTextView.text = member.TrimEnd('\n');

			var characterinstic = string.Empty;
            if (guild.characteristic != null)
            {
                foreach (var a in guild.characteristic)
                    characterinstic += Localization.Get(GuildInformation.feature[a]) + "\n";
            }
			characterinsticTextView.text = characterinstic;

			// The notification is started and not awaited, since this method is not a coroutine.
			CoroutineWrapper.BeginCoroutine(dispatcher.NotifyAsync(), null);
		}

        /// <summary>
        /// アンロードする
        /// 
        /// BoxColliderを有効にする。
        /// 
        /// アバターを表示する。
        /// </summary>
        /// <returns>コルーチン</returns>
		public override IEnumerator OnUnload () {
			// Runs only if the avatar view is still assigned, so the collider disabled in
			// BuildAvatarRoutine is turned back on.
			if(avatarView != null)
				avatarView.GetComponentInParent<BoxCollider>().enabled = true;
			// The avatar and background are restored only when the current panel is a
			// QuestTopPanelController.
			if(Global.SceneManager.GetCurrentPanel() != null && Global.SceneManager.GetCurrentPanel() is QuestTopPanelController){
				((App.Controller.Quest.QuestTopPanelController)Global.SceneManager.GetCurrentPanel()).SetActiveAvatar(true);
				((App.Controller.Quest.QuestTopPanelController)Global.SceneManager.GetCurrentPanel()).HideCustomBG(this);
			}

			yield return CoroutineWrapper.BeginCoroutine(base.OnUnload(), null);
		}

        /// <summary>
        /// ギルドミッションボタンをクリックする。
        /// ギルドミッション画面を指定してミッション手紙画面を表示する。
        /// </summary>
		public void OnClickMissionButton () {
			// The "openGuildMission" flag tells the mission letter dialog which screen to open.
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.MissionLetterDialog, ControllerRequest.Create("openGuildMission", true)), null);
		}

        /// <summary>
        /// ギルドショップボタンをクリックする。
        /// ギルドショップの商品リスト画面を表示する。
        /// </summary>
		public void OnClickShopButton () {
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(App.Util.SceneManager.Prefabs.ShopDialog, ControllerRequest.Create("showGuild", true)), null);
		}

        /// <summary>
        /// ギルド全戦功リストのボタンをクリックする。
        /// </summary>
		public void OnClickAchievementListButton () {
			// Fetches the list again from the service for the guild stored by
			// InitializeGuildStatus.
			CoroutineWrapper.BeginCoroutine(ShowGuildAchievementListDialog(guild.id), null);
		}

        /// <summary>
        /// ギルドメンバー一覧を表示する。
        /// コルーチンを返す。
        /// </summary>
        /// <returns>コルーチン</returns>
		public IEnumerator showGuildMemberDialog () {
			// The player's own guild opens GuildOwnMemberDialog; any other guild opens
			// GuildMemberDialog.
			yield return CoroutineWrapper.BeginCoroutine(
				Global.SceneManager.ShowDialog(
					(guild.id == Global.UserService.OwnGuild.id)?Util.SceneManager.Prefabs.GuildOwnMemberDialog:Util.SceneManager.Prefabs.GuildMemberDialog,
					ControllerRequest.Create("guild", this.guild)
				),
				null
			);
		}

        /// <summary>
        /// ギルド設定ダイアログを表示する。
        /// </summary>
        /// <returns>コルーチン</returns>
		public IEnumerator showGuildOptionDialog () {
			yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.GuildOptionDialog, ControllerRequest.Create("id", this.guild.id)), null);
		}

        /// <summary>
        /// ギルドに参加のコルーチン
        /// </summary>
        /// <returns>コルーチン</returns>
		IEnumerator joinGuild(){
			// Joins, shows a confirmation with the guild name, fetches this guild again, and
			// rebuilds the view from UserService.OtherGuild so the buttons reflect the new state.
			// It then updates the channel list.
			yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestJoin(guild.id), null);

			yield return CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(string.Format(Localization.Get("GuildJoinedMessage"), guild.name), "ok", null, true, false), null);

			yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestOtherGuild(guild.id), null);
			InitializeGuildStatus(Global.UserService.OtherGuild);

			yield return CoroutineWrapper.BeginCoroutine(Global.UpdateChannelList(true), null);
		} 

        /// <summary>
        /// ギルド申請ダイアログを表示する。
        /// </summary>
        /// <returns>コルーチン</returns>
		public IEnumerator showGuildRequestDialog () {
			// join_condition 1 works through requests. Status "request" cancels the pending
			// request and refreshes the view. "other_request" shows an overlap error without
			// waiting. Any other status opens the request dialog with the guild id.
			if(guild.join_condition == 1){
				if(guild.status == "request"){
					yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestJoinRequestCancel(guild.id), null);

					yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestOtherGuild(guild.id), null);
					InitializeGuildStatus(Global.UserService.OtherGuild);
				}else if(guild.status == "other_request"){
					CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(Localization.Get("GuildRequestOverlapError"), "Close", null, true, false), null);
				}else{
					yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.GuildRequestDialog, ControllerRequest.Create("id", guild.id)), null);
				}
            }else{
				// Every other join condition joins directly, except while the current feature's
				// sub_type is "maze".
				Model.Master.Feature feature = Global.FeatureService.CurrentFeature;
				if (feature != null && feature.sub_type == "maze") {
					string title   = Localization.Get("GuildEventRequestCautionTitle");
					string message = string.Format(Localization.Get("GuildEventRequestCaution"), feature.title);
					// The caution text is formatted with the current feature's title, and this
					// dialog is awaited.
					yield return CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(title, message, "ok", "Cancel", () => joinGuild(), null, true, false), this);
				}else{
					// Started without waiting, tied to this controller.
					CoroutineWrapper.BeginCoroutine(joinGuild(), this);
				}
			}
        }

        /// <summary>
        /// 指定したギルドの戦功を表示するギルドの直近の戦功
        /// のコルーチン
        /// </summary>
        /// <param name="guildId">ギルドID</param>
        /// <returns>コルーチン</returns>
		IEnumerator ShowGuildAchievementListDialog(int guildId){
			// The service's array is fetched first. Array.Resize gives the local variable a new,
			// shorter array; for example, 5 achievements leave the first 3.
			yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestGuildAchievementList(guildId), null);
			var archievements = Global.GuildService.achievements;
			if(archievements.Length > ARCHIEVEMENT_NUM)
				Array.Resize(ref archievements, ARCHIEVEMENT_NUM);
			achievementListview.UpdateView(archievements, false);
			achievementListview.ResetPosition();
		}
	}
}
