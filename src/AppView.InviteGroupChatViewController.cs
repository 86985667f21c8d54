/*
 * Sets the invite button's enabled state and its label: a fixed literal when enabled, and the
 * localized ButtonLabelTextCalled text when disabled.
 */
using UnityEngine;
using App.Model.Artifact;
using Sy.Util;
using App.Util;
using App.NGUI;

using App.Model;
public class InviteGroupChatViewController : MonoBehaviour
{
    [SerializeField]
    private App.View.Common.Button.ButtonBase inviteButton;

    public void InitialzieInviteButtonStatus(bool status)
    {
        inviteButton.buttonEnabledStatus = status;
        var text = inviteButton.GetComponentInChildren<App.View.Common.TextView>();
        text.text = status ? "チャット招待": Localization.Get("ButtonLabelTextCalled");
    }
}
