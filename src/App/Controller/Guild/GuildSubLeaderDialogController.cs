/*
 * Loads the player's own guild members from the guild service and lists every member except the
 * player, each row carrying a change-sub-leader button type and the player's own guild. After the
 * list is filled, the "noGuildList" flag is set from the row count and pushed through the
 * dispatcher, and only then is the scroll position reset.
 */
using System.Collections;
using System.Collections.Generic;
using App.Util;
using UnityEngine;

namespace App.Controller.Guild{
    /// <summary>
    /// ギルド副部長詳細ダイアログ
    /// </summary>
    public class GuildSubLeaderDialogController : DialogController {
        /// <summary>
        /// スクロールビュー
        /// </summary>
        [SerializeField]
        App.View.Common.ScrollView listView;

        /// <summary>
        /// ローディング
        /// </summary>
        /// <param name="request"><see cref="DialogController.Load"/>に渡されたリクエスト</param>
        public override IEnumerator OnLoad(ControllerRequest request) {
            yield return CoroutineWrapper.BeginCoroutine(base.OnLoad(request), null);

            var service = Global.GuildService;

            // Always the player's own guild, not a guild passed in the request.
            int guild_id = Global.UserService.OwnGuild.id;
            // ギルドメンバー取得
            yield return CoroutineWrapper.BeginCoroutine(service.RequestMemberList(guild_id), this);

            var friends = new List<App.View.Guild.GuildMemberLisChildViewModel>();
            foreach (var guildMember in service.responseGuildMemberList) {
                // Rows are matched on cid, so the player's own entry never gets a row and the
                // player cannot be offered as their own sub-leader.
                if (guildMember.user.cid == Global.UserService.OwnUser.cid)
                    continue;

                friends.Add(
                    new App.View.Guild.GuildMemberLisChildViewModel {
                        profile = guildMember.user,
                        type = App.View.Guild.GuildMemberListChildViewButtonType.ChangeSubLeader,
                        guild = Global.UserService.OwnGuild,
                    }
                    );
            }
            listView.UpdateView(friends, false);

            // ギルドメンバーリスト表示切り替え
            Dispatcher.Set("noGuildList", friends.Count == 0);
            // The scroll reset waits for this notification so that it runs after the empty-list
            // binding has been applied.
            yield return CoroutineWrapper.BeginCoroutine(Dispatcher.NotifyAsync(), null);

            listView.ResetPosition();
        }
    }
}
