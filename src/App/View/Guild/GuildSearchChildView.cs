/*
 * Shows one guild in a search result list and opens that guild's detail dialog when chosen.
 * UpdateWidget keeps the bound guild, and ShowGuildConfirmDialog reuses it for the id to fetch and
 * for the dialog request.
 */
using System.Collections;
using UnityEngine;
using App.Controller;
using App.Controller.Guild;
using App.Model;
using App.Util;
using App.View.Common;
using Friend = App.Model.Friend;
using SceneManager = App.Util.SceneManager;

namespace App.View.Guild
{
    public class GuildSearchChildView : ListViewBase
    {
        [SerializeField] private TextView nameTextView;
        [SerializeField] private TextView levelTextView;
        [SerializeField] private TextView memberCountTextView;
        [SerializeField] private TextView descriptionTextView;
        
        protected App.Model.Guild guild;

        public override void UpdateView() { }

        public override void UpdateWidget(ModelBase model)
        {
            if (model != null)
            {
                base.UpdateWidget(model);
            }

            // The bound model is read as a guild and kept, because ShowGuildConfirmDialog needs it
            // later.
            guild = this.model as App.Model.Guild;
            nameTextView.text = guild.name;
            levelTextView.text = string.Format(Localization.Get("GuildLevelText"), guild.level);
            memberCountTextView.text = string.Format(Localization.Get("GuildMemberCountText"), guild.member_count);
            descriptionTextView.text = guild.singleDescription;
        }
        
        /// <summary>
        /// Fetches the chosen guild from the server first. It then copies only its status onto the
        /// list's guild object and passes that object to the other-guild dialog. The status change
        /// stays on the shared list model.
        /// </summary>
        public IEnumerator ShowGuildConfirmDialog(UnityEngine.GameObject obj)
        {
            yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestOtherGuild(guild.id));

            guild.status = Global.UserService.OtherGuild.status;
            var controllerRequest = ControllerRequest.Create("guild", guild);
            yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.GuildOtherUserTopDialog, controllerRequest));
        }
    }
}
