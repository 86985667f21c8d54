/*
 * Handles the guild entrance dialog's buttons, routing the user by guild state: no guild (id 0), a
 * guild still in "init" status, or an established guild. Each path closes this dialog before
 * opening the next one. The recommend path also stores avatarParent and passes ExecuteBuildAvatar
 * as the guild top dialog's close callback, so the inherited avatar rebuild runs when that dialog
 * starts closing.
 */
namespace App.Controller.Quest
{
    using System.Collections;
    using App.Util;
    using App.View.Actor;
    using UnityEngine;

    public class GuildEntranceDialogController : EntranceDialogController
    {
        public IEnumerator RecommendGuildButtonClick()
        {
            // The guild is fetched again first, so the id and status checks below use the server's
            // current answer.
            yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestGetGuild(), null);
            if (Global.UserService.OwnGuild.id == 0)
            {
                // The message is started without waiting for it, and the dialog closes straight
                // away.
                CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog("GuildNotJoinMessage", "ok", null, true, false), null);
                this.Close();
                yield break;
            }
            this.Close();
            if (Global.UserService.OwnGuild.status != "init")
            {
                ControllerRequest request = new ControllerRequest();
                // The avatar's current parent is remembered so BuildAvatar can create a new avatar
                // there once the guild top dialog begins to close.
                this.avatarParent = SySingleton<App.View.Actor.AvatarCache>.Instance.GetAvatar(Global.UserService.OwnUser.uid).transform.parent;
                request.Set("OnCloseStart", new DialogController.OnCloseStart(this.ExecuteBuildAvatar));
                request.Set("guild", Global.UserService.OwnGuild);
                yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.GuildTopDialog, request, true), null);
            }
            else
            {
                this.Close();
                yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.InitializeGuildInfoDialog, null, true), null);
            }
        }

        public void FindGuildButtonClick()
        {
            this.Close();
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.SearchGuildDialog, null, true), null);
        }

        public IEnumerator OrganizingGuildButtonClick()
        {
            // An established guild blocks organizing and keeps this dialog open with a message. A
            // guild still in init goes on to finishing its info instead of creating another guild.
            if (Global.UserService.OwnGuild.id != 0)
            {
                if (Global.UserService.OwnGuild.status != "init")
                {
                    yield return CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog("GuildAlreadyJoinMessage", "ok", null, true, false), null);
                    yield break;
                }
                this.Close();
                yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.InitializeGuildInfoDialog, null, true), null);
                yield break;
            }
            // With no guild, the creation conditions are requested before the organize dialog
            // opens.
            yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestCreateCondition(), null);
            this.Close();
            yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.OrganizeGuildDialog, null, true), null);
        }

        public IEnumerator GuildChatButtonClick()
        {
            if (Global.UserService.OwnGuild.id == 0)
            {
                CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog("GuildNotJoinMessage", "ok", null, true, false), null);
                yield break;
            }
            this.Close();
            // Guild chat is the chat dialog opened on the group channel with isGuild set.
            App.Model.Chat.ChannelType type = App.Model.Chat.ChannelType.group;
            ControllerRequest request = ControllerRequest.Create(new object[] { "channel", type });
            request.Set("isGuild", true);
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.ChatDialog, request, true), null);
        }
    }
}
