/*
 * Lists the player's own guild members who are sub-leaders, excluding the player, each with a
 * change-leader button, in a scroll view. The "noGuildList" flag is set from the row count and
 * notified before the scroll position is reset.
 */
using System.Collections;
using App.Util;
using UnityEngine;

namespace App.Controller.Guild{
    /// <summary>
    /// ギルド長譲渡ダイアログ
    /// </summary>
	public class GuildTransferDialogController : DialogController {
        /// <summary>
        /// スクロールビュー
        /// </summary>
        [SerializeField]
		App.View.Common.ScrollView listView;

        /// <summary>
        /// ローディングのコルーチン
        /// </summary>
        /// <param name="request"><see cref="DialogController.Load"/>に渡されたリクエスト</param>
		public override IEnumerator OnLoad(ControllerRequest request){
			yield return CoroutineWrapper.BeginCoroutine(base.OnLoad(request), null);


			var service = Global.GuildService;

			int guild_id = Global.UserService.OwnGuild.id;
			// ギルドメンバー取得
			yield return CoroutineWrapper.BeginCoroutine(service.RequestMemberList(guild_id), this);

			var friends = new System.Collections.Generic.List<App.View.Guild.GuildMemberLisChildViewModel>();
			// Rows need two checks: the member is not the player, and the member's cid is in the
			// guild's sub_leader_cids.
			foreach(var guildMember in service.responseGuildMemberList){
				if(guildMember.user.cid == Global.UserService.OwnUser.cid)
					continue;
				
				// Only current sub-leaders can be offered as the new leader.
				if(!Extensions.Contains(Global.UserService.OwnGuild.sub_leader_cids, guildMember.user.cid))
					continue;
				
				friends.Add(
					new App.View.Guild.GuildMemberLisChildViewModel{
						profile = guildMember.user,
						type = App.View.Guild.GuildMemberListChildViewButtonType.ChangeLeader,
						guild = Global.UserService.OwnGuild,
					}
				);
			}
			listView.UpdateView(friends, false);

			// ギルドメンバーリスト表示切り替え
			Dispatcher.Set("noGuildList", friends.Count == 0);
			yield return CoroutineWrapper.BeginCoroutine(Dispatcher.NotifyAsync(), null);

			// Runs after the notification, so the reset sees the final list.
			listView.ResetPosition();
		}
	}
}
