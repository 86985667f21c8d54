/*
 * Shows the given list of users in a dialog's scroll view, and when one row is tapped makes that
 * user the room's leader and closes the dialog. OnLoad keeps the close callback from the request,
 * fills the list from its "users" entry, then waits for the dispatcher's notification.
 */
using System.Collections;
using System.Collections.Generic;
using App.Model.Users;
using App.Util;
using App.View.Quest.SelectHelper;
using BattleClient.Logic;
using UnityEngine;

namespace App.Controller.Quest
{
    /// <summary>
    /// パーティメンバー選択ダイアログ
    /// </summary>
    public class LeaderMemberDialogController : DialogController
    {
        /// <summary>
        /// メンバーI
        /// </summary>
        [SerializeField]
        private App.View.Common.ScrollView scrollView;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            this.onCloseStart = request.Get<OnCloseStart>("onCloseStart");

            var users = request.Get<List<UserStatus>>("users");
            scrollView.UpdateView(users, false, 0);

            yield return CoroutineWrapper.BeginCoroutine(dispatcher.NotifyAsync(), null);
        }

        /// <summary>
        /// 選択
        /// </summary>
        public void SelectLeader(GameObject obj)
        {
            // The tapped object is a child of the list row, so the row view is looked up on its
            // parent.
            var item = obj.transform.parent.GetComponent<LeaderMemberListItemView>();
            CoroutineWrapper.BeginCoroutine(this.LeaderChange(item.GetStatus()), null);
        }

        public IEnumerator LeaderChange(UserStatus status)
        {
            // The leader is assigned before Close so the change is made even if closing ends this
            // object.
            Room.Instance.AssignLeader(status.uid);
            Close(true);
            yield break;
        }
    }
}
