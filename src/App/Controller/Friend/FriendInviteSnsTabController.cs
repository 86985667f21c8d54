/*
 * Handles the SNS invitation tab. On load it publishes the player's own status to the dispatcher,
 * and its actions share an invite message or copy the player's cid to the clipboard.
 */
namespace App.Controller.Friend
{
    using System.Collections;

    /// <summary>
    /// 友達紹介SNS招待タブ
    /// </summary>
    public class FriendInviteSnsTabController : TabController
    {
        public override IEnumerator OnLoad(ControllerRequest request)
        {
            this.dispatcher.Set("user", Global.UserService.OwnUser.status);
            this.dispatcher.Notify();

            yield return 0;
        }

        public IEnumerator InviteSnsFriend()
        {
            yield return App.Util.CoroutineWrapper.BeginCoroutine(Global.InvitationService.RequestInvite());

            // Literal backslash-n pairs in the server message become newlines, then {0} receives
            // the invite url and {1} the store url.
            string invite_message = string.Format(Global.InvitationService.snsInvite.message.Replace(@"\n", "\n"),
                Global.InvitationService.snsInvite.url,
                Global.InvitationService.snsInvite.store_url);
            SocialConnector.SocialConnector.Share(invite_message, string.Empty);

            yield return 0;
        }

        public void CopyUid()
        {
            Sy.Util.SyUtil.TextToClipBoard(Global.UserService.OwnUser.cid.ToString());
        }
    }
}
