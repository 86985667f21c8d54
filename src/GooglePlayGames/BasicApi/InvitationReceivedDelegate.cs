using GooglePlayGames.BasicApi.Multiplayer;

namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Callback for received invitations.
    /// </summary>
    /// <param name="invitation">Contains invitation information.</param>
    /// <param name="shouldAutoAccept">Indicates whether auto-accept flag is set for this invitation.</param>
    public delegate void InvitationReceivedDelegate(Invitation invitation, bool shouldAutoAccept);    
}
