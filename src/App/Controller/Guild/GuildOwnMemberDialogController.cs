/*
 * Opens the player's own guild panel with tabs. OnLoad stores the close callback from the request
 * and refreshes the guild member list. It then hides the tab at index 1 for members who are
 * neither leader nor sub-leader, selects the first tab without its sound effect and plays a
 * balloon sound. ProfileEqualityComparere treats two profiles as equal when their cid values
 * match.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Controller.Common;
using App.NGUI;
using App.Service;
using App.View.Common;
using App.View.Friend;
using App.View.Guild;
using App.Util;
using UnityEngine;
using App.Model.Friend;
using App.Model;
using Sy.Util;

namespace App.Controller.Guild
{
    //自分のギルド関連ダイアログ
    public class GuildOwnMemberDialogController : DialogController
    {
        [SerializeField] private App.View.Common.TabManager tabManager;
        [SerializeField] private GuildOwnMemberTabController GuileOwnMemberTab;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            onCloseStart = request.Get<OnCloseStart>("closeEvent");
            yield return CoroutineWrapper.BeginCoroutine(Global.UpdateGuildMemberList(false));
            // タブの設定
            List<int> addTabSkipIndexList = null;
            var isLeader = Global.UserService.OwnGuild.leader_cid == Global.UserService.OwnUser.cid;
            var isSubLeader = Global.UserService.OwnGuild.sub_leader_cids.Contains(Global.UserService.OwnUser.cid);
            if (!isLeader && !isSubLeader)
            {
                // Ordinary members have tab index 1 skipped. For a leader or sub-leader the skip
                // list stays null and every tab is built.
                addTabSkipIndexList = new List<int>() { 1 };
            }
            var tabButtons = tabManager.GetTabs(addTabSkipIndexList, true);
            var tabChangeButton = tabButtons[0].GetComponent<App.View.Common.Button.TabChangeButton>();
            // The first tab is selected silently, so the only sound on opening is the balloon
            // sound played next.
            tabChangeButton.OnClickWithoutSE();

            SyAudio.PlaySE("sys_balloon");
        }

        public void ClickBackButton()
        {
            Global.SceneManager.CloseDialog(this);
        }
    }

    public class ProfileEqualityComparere : IEqualityComparer<Profile>
    {
        /// <summary>
        /// Only cid is compared and hashed. Except in the member tab therefore matches profiles
        /// from different responses by cid, even when their other fields differ.
        /// </summary>
        public bool Equals(Profile a, Profile b)
        {
            return a.cid == b.cid;
        }

        public int GetHashCode(Profile profile)
        {
            return profile.cid.GetHashCode();
        }
    }
}
