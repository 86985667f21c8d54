using System.Collections;
using App.Util;
using App.View.Common;
using UnityEngine;

namespace App.Controller.Guild
{
    /// <summary>
    /// The leader's rename (GuildOptionDialog's change-name button): the name is checked as the
    /// founding checks it, sent, and the open guild top shows it.
    /// </summary>
    public class GuildNameChangeDialogController : DialogController
    {
        [SerializeField] private TextView txtGuildName;

        public IEnumerator OnClickChangeNameButton()
        {
            string guildName = txtGuildName.text.Trim();
            if (guildName.Length == 0 || guildName.Length > 10)
            {
                yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.GuildSettingErrorDialog, ControllerRequest.Create("errorText", Localization.Get("GuildInvalidNameErrorMessage"))));
                yield break;
            }

            yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestChangeGuildName(guildName));
            var guildTopDialog = Global.SceneManager.FindDialog(SceneManager.Prefabs.GuildTopDialog) as GuildTopDialogController;
            if (guildTopDialog)
            {
                guildTopDialog.InitializeGuildStatus(Global.UserService.OwnGuild);
            }
            Close();
        }
    }
}
