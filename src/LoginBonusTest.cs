/*
 * The button starts the LoadDialog coroutine. It sets up audio, requests the system sound effects,
 * waits for the login bonus list request to finish, and only then opens the serialized login bonus
 * dialog.
 */
using UnityEngine;
using System.Collections;
using Sy.Util;

public class LoginBonusTest : App.Controller.PanelController
{
  [SerializeField]
  App.Controller.User.LoginBonusController loginBonusDialog;

  private void OnGUI()
  {
    if (GUI.Button(new Rect(10, 10, 300, 30), "load loginBonusDialog"))
    {
      App.Util.CoroutineWrapper.BeginCoroutine(LoadDialog());
    }
  }

  public IEnumerator LoadDialog()
  {
    SyAudio.Create();
    // The audio object is created before the sound effect request is made.
    SySingleton<SyResourcesSlot>.Instance.SystemSe.Request("InBuild/Audio/SystemSE");

    // Excution
    yield return App.Util.CoroutineWrapper.BeginCoroutine(App.Global.LoginBonusService.RequestBonusList());

    // View
    App.Global.SceneManager.LoadDialog(loginBonusDialog);
  }
}
