/*
 * Shows one guild member row and runs the leader, sub-leader, fire and invite actions for that
 * member. UpdateWidget stores the bound member's profile, fills the labels and shows only the
 * action buttons that fit the row's type. Every action method reads that stored profile, so
 * UpdateWidget must run before any button handler. The destructive actions first open a danger
 * dialog and pass a callback that runs the request coroutine only on confirmation. The sub-leader
 * actions swap their own two buttons after the request, while firing asks the owning fire dialog
 * to rebuild its list.
 */
using System;
using System.Collections;
using UnityEngine;
using App.Controller;
using App.Controller.Guild;
using App.Model;
using App.Util;
using App.View.Common;
using Guild = App.Model.Guild;
using BattleServer.Shared.Logic;

using Button = App.View.Common.Button;
using UnityUtil = App.Util.UnityUtil;
using SceneManager = App.Util.SceneManager;

namespace App.View.Guild
{
    using Friend = App.Model.Friend;
    public class GuildMemberListChildView : ListViewBase
    {
        [SerializeField] private AvatarIconView avatarIcon;
        [SerializeField] private UISprite sprMood;
        [SerializeField] private UISprite guildIcon;
        [SerializeField] private TextView txtPlayerName;
        [SerializeField] private TextView txtJob;
        [SerializeField] private TextView txtLv;
        [SerializeField] private TextView comment;
        [SerializeField] private TextView lastLogin;
        [SerializeField] private Button.ButtonBase changeLeaderButton;
        [SerializeField] private Button.ButtonBase changeSubLeaderButton;
        [SerializeField] private Button.ButtonBase fireSubLeaderButton;
        [SerializeField] private Button.ButtonBase fireButton;
        [SerializeField] private Button.ButtonBase acceptInviteButton;
        [SerializeField] private Button.ButtonBase ignoreInviteButton;

        /// <summary>
        /// Filled by UpdateWidget from the bound row model; every action below reads its cid and
        /// name.
        /// </summary>
        protected Friend.Profile profile;
        
        public Friend.Profile Profile
        {
            get { return profile; }
        }

        /// <summary>
        /// With a null argument the row keeps the model it was bound to earlier and redraws from
        /// it.
        /// </summary>
        public override void UpdateWidget(ModelBase model)
        {
            if (model != null)
            {
                base.UpdateWidget(model);
            }

            GuildMemberLisChildViewModel childModel = this.model as GuildMemberLisChildViewModel;
            profile = childModel.profile;
            
            txtPlayerName.text = profile.name;
            // The job label shows the master job's short name, looked up by the profile's job id.
            txtJob.text = MasterCacher<JobCacher, App.Model.Master.Job>.Instance().FindMasterFromID(profile.jobId).shortName;
            txtLv.text = profile.level.ToString();
            if(comment != null) comment.text = profile.guild_comment;
            // A member counts as online if the last access falls within the past three minutes.
            // For example, an access two minutes ago is later than now minus three minutes, so the
            // row shows "Online". An access five minutes ago gets a relative label.
            if (profile.lastAccessDate > DateTime.Now.AddMinutes(-3))
            {
                lastLogin.text = Localization.Get("Online");
            }
            else
            {
                lastLogin.text = UnityUtil.GetLastLoginLabel(profile.lastAccessDate);
            }
            avatarIcon.UpdateWidget(profile.avatar);
            
            // All six buttons are hidden first so that a reused row never keeps buttons from its
            // previous member. A row type with no case below leaves them all hidden.
            changeLeaderButton.gameObject.SetActive(false);
            changeSubLeaderButton.gameObject.SetActive(false);
            fireSubLeaderButton.gameObject.SetActive(false);
            fireButton.gameObject.SetActive(false);
            acceptInviteButton.gameObject.SetActive(false);
            ignoreInviteButton.gameObject.SetActive(false);
            switch(childModel.type)
            {
                case GuildMemberListChildViewButtonType.RequestedInvite:
                    acceptInviteButton.gameObject.SetActive(true);
                    ignoreInviteButton.gameObject.SetActive(true);
                    break;
                case GuildMemberListChildViewButtonType.ChangeLeader:
                    changeLeaderButton.gameObject.SetActive(true);
                    break;
                case GuildMemberListChildViewButtonType.ChangeSubLeader:
                    // The choice between demoting and promoting depends on whether this member's
                    // cid is already in the own guild's sub-leader list.
                    if (Global.UserService.OwnGuild.sub_leader_cids.Contains(profile.cid))
                    {
                        fireSubLeaderButton.gameObject.SetActive(true);
                    }
                    else
                    {
                        changeSubLeaderButton.gameObject.SetActive(true);
                    }
                    break;
                case GuildMemberListChildViewButtonType.FireMember:
                    fireButton.gameObject.SetActive(true);
                    break;  
            }
            // This runs last because InitializeGuildIcon compares the guild's leader and
            // sub-leaders against the profile set above.
            InitializeGuildIcon(childModel.guild);
        }
        
        /// <summary>
        /// The transfer runs only when the player confirms the danger dialog. The lambda hands the
        /// ChangeLeader coroutine to the dialog to start.
        /// </summary>
        public void ChangeLeaderButton()
        {
            ConfirmDialogManager dialogManager = ConfirmDialogManager.Instance;
            IEnumerator dialogCoroutine = dialogManager.ShowDangerDialog("GuildChangeLeaderTitle",
                string.Format(Localization.Get("GuildChangeLeaderMessage"), profile.name),
                "yes", "no", () => ChangeLeader());
            CoroutineWrapper.BeginCoroutine(dialogCoroutine);
        }

        /// <summary>
        /// Shows a rank badge only for the leader or a sub-leader. A null guild or an ordinary
        /// member hides the icon, and the leader check wins if a cid is in both places.
        /// </summary>
        public void InitializeGuildIcon(App.Model.Guild guild)
        {
            if (guild == null)
            {
                guildIcon.gameObject.SetActive(false);
                return;
            }
            else
            {
                guildIcon.gameObject.SetActive(true);
            }

            if (guild.leader_cid == profile.cid)
            {
                guildIcon.spriteName = "guild_002";
            }
            else if (guild.sub_leader_cids.Contains(profile.cid))
            {
                guildIcon.spriteName = "guild_004";
            }
            else
            {
                guildIcon.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// After the transfer the guild is fetched again, and only then are the option dialog's
        /// buttons refreshed and the transfer dialog closed. The done message comes after the
        /// dialogs have changed.
        /// </summary>
        private IEnumerator ChangeLeader()
        {
            yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestTransferGuild(profile.cid));
            yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestGetGuild());
            var optionDialog = Global.SceneManager.FindDialog(SceneManager.Prefabs.GuildOptionDialog) as GuildOptionDialogController;
            optionDialog.InitializeButtonStatus();
            Global.SceneManager.CloseDialog(SceneManager.Prefabs.GuildTransferDialog);
            ConfirmDialogManager dialogManager = ConfirmDialogManager.Instance;
            yield return CoroutineWrapper.BeginCoroutine(dialogManager.ShowDialog("GuildChangeLeaderDoneMessage", "ok"));
        }

        public void AddSubLeaderButton()
        {
            CoroutineWrapper.BeginCoroutine(AddSubLeader());
        }
        
        /// <summary>
        /// After the request and message, the row swaps its own buttons so it offers demotion next.
        /// It does not re-read the guild's sub-leader list to do this.
        /// </summary>
        private IEnumerator AddSubLeader()
        {
            ConfirmDialogManager dialogManager = ConfirmDialogManager.Instance;
            yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestChangeSubLeader(profile.cid, 1));
            yield return CoroutineWrapper.BeginCoroutine(dialogManager.ShowDialog(string.Format(Localization.Get("GuildAddSubLeaderMessage"), profile.name), "ok"));
            
            changeSubLeaderButton.gameObject.SetActive(false);
            fireSubLeaderButton.gameObject.SetActive(true);
        }

        public void FireSubLeaderButton()
        {
            CoroutineWrapper.BeginCoroutine(FireSubLeader());
        }

        /// <summary>
        /// This mirrors AddSubLeader. After the request and message, the row switches back to
        /// offering promotion.
        /// </summary>
        private IEnumerator FireSubLeader()
        {
            ConfirmDialogManager dialogManager = ConfirmDialogManager.Instance;
            yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestChangeSubLeader(profile.cid, 2));
            yield return CoroutineWrapper.BeginCoroutine(dialogManager.ShowDialog(string.Format(Localization.Get("GuildFireSubLeaderMessage"), profile.name), "ok"));
            changeSubLeaderButton.gameObject.SetActive(true);
            fireSubLeaderButton.gameObject.SetActive(false);
        }

        public void FireButton()
        {
            ConfirmDialogManager dialogManager = ConfirmDialogManager.Instance;
            IEnumerator dialogCoroutine = dialogManager.ShowDangerDialog("GuildFireMemberTitle",
                string.Format(Localization.Get("GuildFireMemberMessage"), profile.name),
                "yes", "no", () => FireMember());
            CoroutineWrapper.BeginCoroutine(dialogCoroutine);
        }

        /// <summary>
        /// Once the request and message finish, the list is rebuilt only when this row belongs to a
        /// GuildFireDialogController. Any other owner leaves the list as it is.
        /// </summary>
        private IEnumerator FireMember()
        {
            yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestFireGuildMember(profile.cid));
            ConfirmDialogManager dialogManager = ConfirmDialogManager.Instance;
            yield return CoroutineWrapper.BeginCoroutine(dialogManager.ShowDialog(string.Format(Localization.Get("GuildFireMemberDoneMessage"), profile.name), "ok"));
            GuildFireDialogController controller = GetController() as GuildFireDialogController;
            if (controller != null)
            {
                yield return controller.UpdateListView();
            }
            yield return null;
        }
        
        /// <summary>
        /// Tapping your own row, or any row while the chat dialog is open, does nothing. Any other
        /// row opens the player info dialog for that member's cid.
        /// </summary>
        public IEnumerator OnClickMemberListItem()
        {
            if (profile.cid == Global.UserService.OwnUser.cid || Global.SceneManager.DialogIsActive(SceneManager.Prefabs.ChatDialog))
            {
                yield break;
            }

            yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.PlayerInfoDialog, ControllerRequest.Create("cid", Profile.cid)));
        }
    }
}
