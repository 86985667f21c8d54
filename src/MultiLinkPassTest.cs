/*
 * Builds two avatars from the current user's data and sets the multi-link view's OnPass to pass
 * plasma from plasma1 to plasma2, then waits for the dispatcher notification. OnGUI draws two rows
 * of four buttons: the first row acts on plasma1 and the second on plasma2. Add and Remove use the
 * plasma type chosen in the inspector.
 */
using System.Collections;
using UnityEngine;
using App.View.Battle;
using App.Model.Master;
using App.Model;
using SyResources = Sy.Util.SyResources;

public class MultiLinkPassTest : App.Controller.ControllerBase
{
  [SerializeField]
  MultiLinkPassView multiLinkPass;
  [SerializeField]
  PlasmaView plasma1;
  [SerializeField]
  PlasmaView plasma2;
  [SerializeField]
  App.View.Common.Avatar avatar1;
  [SerializeField]
  App.View.Common.Avatar avatar2;

  [SerializeField]
  BattleServer.Shared.Model.PlasmaType birtyPlasmaType = BattleServer.Shared.Model.PlasmaType.AtkPhy;

  public override IEnumerator OnLoad(App.Controller.ControllerRequest request) 
  {
    // Both avatars are built from the same user's artifacts, avatar and current job.
    yield return avatar1.Build(App.Global.UserService.OwnUser.artifacts, App.Global.UserService.OwnUser.avatar, App.Global.UserService.OwnUser.CurrentJob.id, null, false, false);
    yield return avatar2.Build(App.Global.UserService.OwnUser.artifacts, App.Global.UserService.OwnUser.avatar, App.Global.UserService.OwnUser.CurrentJob.id, null, false, false);

    // OnPass always passes from plasma1 to plasma2, whichever side triggers it.
    multiLinkPass.OnPass = () => plasma1.Pass(plasma2);

    yield return StartCoroutine(dispatcher.NotifyAsync());
  }

  void OnGUI ()
  {
    var button = new Rect(5, 5, 80, 30);
    if (GUI.Button(button, "Add")) 
    {
      plasma1.AddSelf(birtyPlasmaType);
    }
    // Each button is shifted right by the button width, so the four buttons sit at x 5, 85, 165
    // and 245.
    button.x += button.width;
    if (GUI.Button(button, "Remove")) 
    {
      plasma1.Remove(birtyPlasmaType);
    }
    button.x += button.width;
    if (GUI.Button(button, "Pass")) 
    {
      plasma1.Pass(plasma2);
    }
    button.x += button.width;
    if (GUI.Button(button, "Pass Recv")) 
    {
      plasma1.PassOtherPlayer(plasma2);
    }
    // The second row at y 35 mirrors the first row for plasma2, with the pass target swapped to
    // plasma1.
    button = new Rect(5, 35, 80, 30);
    if (GUI.Button(button, "Add")) 
    {
      plasma2.AddSelf(birtyPlasmaType);
    }
    button.x += button.width;
    if (GUI.Button(button, "Remove")) 
    {
      plasma2.Remove(birtyPlasmaType);
    }
    button.x += button.width;
    if (GUI.Button(button, "Pass")) 
    {
      plasma2.Pass(plasma1);
    }
    button.x += button.width;
    if (GUI.Button(button, "Pass Recv")) 
    {
      plasma2.PassOtherPlayer(plasma1);
    }
  }
}
