/*
 * Renders one candidate row of the invite party member list from a Profile model. Select and
 * remove taps go to the owning InvitePartyMemberDialogController, and the buttons switch only when
 * the controller accepts the change. UpdateWidget fills the name, job name, level, comment,
 * last-login label and avatar icon. It shows the friend icon when the profile's cid appears in the
 * friend service's full friend list.
 */
namespace App.View.Quest.SelectHelper
{
    using App.Controller.Quest;
    using App.Model;
    using App.Model.Friend;
    using App.Util;
    using BattleServer.Shared.Logic;
    using System;
    using System.Runtime.CompilerServices;
    using App.View.Common;
    using UnityEngine;

    public class InvitePartyMemberListItemView : ListViewBase
    {
        [SerializeField]
        private AvatarIconView avatarIcon;
        [SerializeField]
        private GameObject selectedButton;
        [SerializeField]
        private GameObject noSelectedButton;
        [SerializeField]
        private UISprite sprMood;
        [SerializeField]
        private TextView txtPlayerName;
        [SerializeField]
        private TextView txtJob;
        [SerializeField]
        private TextView txtLv;
        [SerializeField]
        private GameObject friendIcon;
        [SerializeField]
        private TextView lastLoginTime;
        [SerializeField]
        private TextView comment;
        private Profile profile;

        public Profile GetProfile()
        {
            return this.profile;
        }

        /// <summary>
        /// The controller decides; a refused removal leaves the buttons as they are.
        /// </summary>
        public void RemoveMember()
        {
            bool accepted;
            accepted = (this.GetController() as InvitePartyMemberDialogController).RemoveMember(this.profile.cid);
            if (accepted)
            {
                this.SetButtonStatus(false);
            }
        }

        public void SelectMember()
        {
            bool accepted;
            accepted = (this.GetController() as InvitePartyMemberDialogController).SelectMember(this.profile.cid);
            if (accepted)
            {
                this.SetButtonStatus(true);
            }
        }

        /// <summary>
        /// Exactly one of the two buttons is active at any time.
        /// </summary>
        public void SetButtonStatus(bool selected)
        {
            this.selectedButton.SetActive(selected);
            this.noSelectedButton.SetActive(!selected);
        }

        public override void UpdateView()
        {
        }

        public override void UpdateWidget(ModelBase model)
        {
            Profile[] friends;
            // With a null model the base call is skipped and the row is refreshed from its current
            // model.
            if (model != null)
            {
                base.UpdateWidget(model);
            }
            this.profile = this.model as Profile;
            this.txtPlayerName.text = this.profile.name;
            // The job name is looked up in the job master by the profile's jobId.
            this.txtJob.text = MasterCacher<JobCacher, App.Model.Master.Job>.Instance().FindMasterFromID(this.profile.jobId).name;
            this.txtLv.text = this.profile.level.ToString();
            this.comment.text = this.profile.singleComment;
            this.lastLoginTime.text = UnityUtil.GetLastLoginLabel(this.profile.lastAccessDate);
            friends = Global.FriendService.responseFriendAllList.friends;
            // Friend status is matched by cid against the friend service's cached full list, not
            // read from the profile itself.
            if (Array.Find<Profile>(friends, a => a.cid == this.profile.cid) != null)
            {
                this.friendIcon.SetActive(true);
            }
            else
            {
                this.friendIcon.SetActive(false);
            }
            this.avatarIcon.UpdateWidget(this.profile.avatar);
        }
    }
}
