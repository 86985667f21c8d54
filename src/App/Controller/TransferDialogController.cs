/*
 * Transfers an account to this device using a transfer code and password. SuccessionAccount locks
 * the close button, stores the code in sentCode and sends the authorization request with
 * OnCloseSuccessfulMsgBox as its continuation. That continuation clears the reset token and
 * certifies the session if needed. It reloads the user, logs the code once a user exists, and
 * closes. When the request flagged is_closed, it then shows the close dialog.
 */
namespace App.Controller
{
  using Service.SollevikBridge;
  using View;
  using View.Common;
  using Util;
  using UnityEngine;
  using System.Collections;

  public class TransferDialogController : DialogController
  {

    [SerializeField]
    private UIInput codeField;

    [SerializeField]
    private UIInput passwordField;

    private string sentCode;

    public override IEnumerator OnLoad(ControllerRequest request)
    {
      // When true, the close dialog is shown after a successful transfer.
      isClosed = request.Get<bool>("is_closed");
      yield return 0;
    }

    public void SuccessionAccount()
    {
      if (!closeDialogButton.buttonEnabled) return;
      closeDialogButton.buttonEnabled = false;
      // The code is saved in sentCode as it is sent, so the event log records the code actually
      // used.
      AuthorizationService.RequestAuthorizeWithCode(sentCode = codeField.value, passwordField.value, OnCloseSuccessfulMsgBox).BeginCoroutine();
    }

    public IEnumerator OnCloseSuccessfulMsgBox()
    {
      AuthorizationService.ClearResetToken();
      // Certifies with the bridge session id only when no login exists yet.
      if (!Sy.SyCert.IsLogined())
      {
        yield return AppInitialize.Cert(Global.bridgeSession.SessionId).AsCoroutine(this);
      }
      yield return Global.UserService.RequestOwnUser().AsCoroutine(this);
      if (Global.UserService.OwnUser != null)
      {
        // Logged only when the user reloaded successfully.
        BattleServer.Shared.Util.ActLog.AddEvent("transfer_code::regist",
          new System.Collections.Generic.Dictionary<string, string>()
          {
            { "transfer_code", sentCode },
          }
        );
      }
      Close();
      if (isClosed)
      {
        yield return SySingleton<HttpStatusDialogManager>.GetInstance().ShowCloseDialog().AsCoroutine();
      }
    }

    public void Close(bool forceClose)
    {
      if (closeDialogButton != null)
      {
        // A locked button stops the close unless forceClose is set; either way the button stays
        // locked afterwards.
        if (!closeDialogButton.buttonEnabled && !forceClose) return;
        closeDialogButton.buttonEnabled = false;
      }

      if (onCloseStart != null)
      {
        // The handler runs before the scene manager closes the dialog.
        onCloseStart();
      }

      Global.SceneManager.CloseDialog(this);
    }
  }
}
