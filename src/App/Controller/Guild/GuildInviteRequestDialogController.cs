/*
 * Sends a guild invitation, with the typed message, to the user whose cid arrives in the request.
 * After RequestInvite finishes, any open PlayerInfoDialog has its invite button state refreshed,
 * and then this dialog closes.
 */
using System.Collections;
using App.Controller.Common;
using App.Util;
using App.View.Common;
using App.View.Guild;
using UnityEngine;

namespace App.Controller.Guild
{
    //ギルド参加メッセージ
    public class GuildInviteRequestDialogController : DialogController
    {
        [SerializeField] private TextView messageTextView;

        private int cid = 0;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            cid = request.Get<int>("cid");

            messageTextView.text = string.Empty;
            yield return 0;
        }

        public IEnumerator OnClickInviteRequestButton()
        {
            yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestInvite(cid, messageTextView.text));
            // A null result means no player info dialog is open, and the refresh is skipped.
            var dialog = Global.SceneManager.FindDialog(SceneManager.Prefabs.PlayerInfoDialog);
            if (dialog != null)
            {
                yield return CoroutineWrapper.BeginCoroutine((dialog as App.Controller.Status.PlayerInfoDialogController).InitializeInviteButtonSetting());
            }
            Close();
        }
    }
}
