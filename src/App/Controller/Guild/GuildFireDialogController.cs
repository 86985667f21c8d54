/*
 * Fetches the member list of the player's own guild and shows each member who can be expelled as a
 * row with a fire button. OnLoad runs the base dialog load first and then UpdateListView.
 * UpdateListView waits for GuildService.RequestMemberList, reads the service's
 * responseGuildMemberList, filters it, fills the scroll view and sets the noGuildList flag. It
 * then notifies bindings before resetting the scroll position.
 */
using System.Collections;
using System.Collections.Generic;
using App.Controller.Common;
using App.View.Common;
using App.View.Guild;
using App.Service;
using App.Util;
using UnityEngine;

namespace App.Controller.Guild
{
    //ギルド追放
    public class GuildFireDialogController : App.Controller.DialogController
    {
        [SerializeField] private ScrollView listView;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            yield return CoroutineWrapper.BeginCoroutine(base.OnLoad(request));
            //リスト更新
            yield return UpdateListView();
        }

        /// <summary>
        /// ギルドメンバーリストの更新
        /// </summary>
        /// <returns>The list view.</returns>
        public IEnumerator UpdateListView()
        {
            var service = Global.GuildService;
            var guildId = Global.UserService.OwnGuild.id;
            yield return CoroutineWrapper.BeginCoroutine(service.RequestMemberList(guildId), this);

            // The player and the guild leader are skipped. A guild made of just those two
            // therefore yields an empty list and sets noGuildList to true.
            var friends = new List<GuildMemberLisChildViewModel>();
            foreach (var responseGuildMember in service.responseGuildMemberList)
            {
                if (responseGuildMember.user.cid == Global.UserService.OwnUser.cid)
                {
                    //自分自身を除く
                    continue;
                }
                if (responseGuildMember.user.cid == Global.UserService.OwnGuild.leader_cid)
                {
                    //ギルド長を除く
                    continue;
                }
                friends.Add(new GuildMemberLisChildViewModel()
                    {
                        profile = responseGuildMember.user,
                        type = GuildMemberListChildViewButtonType.FireMember,
                        guild = Global.UserService.OwnGuild
                    });
            }

            this.listView.UpdateView(friends);
            // ResetPosition runs only after the asynchronous notify has finished, so the scroll
            // position is reset against the rebuilt list.
            this.Dispatcher.Set("noGuildList", friends.Count == 0);
            yield return CoroutineWrapper.BeginCoroutine(Dispatcher.NotifyAsync());
            this.listView.ResetPosition();
        }
    }
}
