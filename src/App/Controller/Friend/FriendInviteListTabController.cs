/*
 * Shows the friends the player has invited, with their count and the summed job level of the first
 * five in list order. ListUpdate requests the list only when none is cached or the cached one is
 * empty. It then fills the scroll view, the localized count and sum texts, and the empty-list
 * message.
 */
namespace App.Controller.Friend
{
    using System.Collections;
    using App.Model.Friend;
    using App.Service;
    using App.View.Common;
    using App.View.Friend;
    using Sy.Util;
    using UnityEngine;

    public class FriendInviteListTabController : TabController
    {
        /// <summary>
        /// Only the first five entries count towards the level sum; for example, levels 30, 25, 20,
        /// 10, 8 and 5 give 93.
        /// </summary>
        private const int TOPLV_COUNT = 5;

        #region Inspectorで設定するフィールド
        [SerializeField]
        private ScrollView listView = null;
        [SerializeField]
        private TextView friendCount = null;
        [SerializeField]
        private TextView topSumLv = null;
        [SerializeField]
        private GameObject noMessage = null;
        #endregion

        private InvitationService service;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            this.service = Global.InvitationService;

            // Started without waiting, so the tab finishes loading before the list arrives.
            App.Util.CoroutineWrapper.BeginCoroutine(this.ListUpdate());

            yield return 0;
        }

        public IEnumerator ListUpdate()
        {
            if (this.service.friends == null || this.service.friends.Length == 0)
            {
                yield return App.Util.CoroutineWrapper.BeginCoroutine(this.service.RequestList());
            }

            this.listView.UpdateView(this.service.friends, false, 0);

            this.friendCount.text = string.Format(Localization.Get("FriendInviteCount"), this.service.friends.Length);

            var sumLv = 0;
            for (var i = 0; i < TOPLV_COUNT && i < this.service.friends.Length; ++i)
            {
                sumLv += this.service.friends[i].jobSumLevel;
            }

            this.topSumLv.text = string.Format(Localization.Get("FriendInviteTopSumLv"), sumLv);
            this.noMessage.SetActive(this.service.friends.Length == 0);

            yield return 0;
        }
    }
}
