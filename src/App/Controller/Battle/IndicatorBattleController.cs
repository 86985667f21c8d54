/*
 * Fills the tips member views from the users of the current battle room and hides the views left
 * over.
 */
using UnityEngine;
using BattleServer.Shared.Message;
using BattleClient.Logic;

using App.Model;
using App.Service;
using App.Util;
using App.View;
using App.View.Common;
using App.View.Tips;
using App.Controller.Quest;

namespace App.Controller.Battle
{
    public class IndicatorBattleController : DialogController
    {
        [SerializeField]
        private TipsMemberListView[] memberViews; 
        public void ShowMemberList()
        {
            int i = 0;
            foreach(QuestLobbyUserStatus userStatus in BattleClient.Logic.Room.Instance.Users.Values)
            {
                // Each room user takes the next view in enumeration order, so memberViews needs at
                // least as many entries as the room has users.
                TipsMemberListView memberView = memberViews[i++];
                memberView.gameObject.SetActive(true);
                memberView.UpdateWidget(userStatus.status);
            }
            // The views after the last user are hidden; e.g. with 4 views and 2 users, views 2 and
            // 3 are turned off.
            for (; i < memberViews.Length; i++)
            {
                memberViews[i].gameObject.SetActive(false);
            }
        }
    }
}
