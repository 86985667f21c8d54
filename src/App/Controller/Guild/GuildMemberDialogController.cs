/*
 * Shows the full member list of the guild passed in the request under "guild", with no action
 * buttons. SetData waits for GuildService.RequestMemberList, takes the users from
 * responseGuildMemberList, sorts them by most recent access and hands them to the scroll view.
 * Tapping a row opens PlayerInfoDialog for that user, except on the player's own row.
 */
using System.Collections;
using App.Controller.Common;
using App.View.Common;
using App.Service;
using App.View.Friend;
using App.Util;
using System.Collections.Generic;
using App.View.Guild;
using System.Linq;
using System;
using UnityEngine;

namespace App.Controller.Guild
{
    //ギルドメンバー一覧
    public class GuildMemberDialogController : DialogController
    {
        [SerializeField] private ScrollView listView;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            yield return CoroutineWrapper.BeginCoroutine(base.OnLoad(request));

            var data = request.Get<Model.Guild>("guild");
            yield return CoroutineWrapper.BeginCoroutine(SetData(data));
        }

        /// <summary>
        /// ギルドメンバーリストの更新
        /// </summary>
        /// <returns>The list view.</returns>
        /// <param name="guild">表示するギルド</param>
        public IEnumerator SetData(App.Model.Guild guild)
        {
            var service = Global.GuildService;
            yield return CoroutineWrapper.BeginCoroutine(service.RequestMemberList(guild.id), this);

            var friends = new List<GuildMemberLisChildViewModel>();
            foreach (var responseGuildMember in service.responseGuildMemberList)
            {
                friends.Add(new GuildMemberLisChildViewModel()
                    {
                        profile = responseGuildMember.user,
                        type = GuildMemberListChildViewButtonType.NoButton
                    });
            }

            var users = service.responseGuildMemberList.Select(a => a.user).ToArray();
            // The comparer compares b against a, so the order is descending by lastAccessDate. A
            // member seen an hour ago is placed above one seen yesterday.
            Array.Sort(users, (a, b) => b.lastAccessDate.CompareTo(a.lastAccessDate));

            this.listView.UpdateView(users);
            // noUserList is true only when the member response is empty, because the counted list
            // has one entry per response item.
            this.Dispatcher.Set("noUserList", friends.Count == 0);
            yield return CoroutineWrapper.BeginCoroutine(Dispatcher.NotifyAsync());
            this.listView.ResetPosition();
        }

        public IEnumerator ShowFriendConfirmDialog(GameObject obj)
        {
            var child = obj.GetComponent<FriendListChildView>();

            //自分には出さない
            if (child.GetProfile().cid == Global.UserService.OwnUser.cid)
            {
                // Ending the coroutine here makes a tap on the player's own row do nothing.
                yield break;
            }
            yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.PlayerInfoDialog, ControllerRequest.Create("cid", child.GetProfile().cid), true));
        }
    }
}
