/*
 * Loads the player info dialog for a typed character id, which is passed under the "cid" request
 * key.
 */
using UnityEngine;
using App.Controller;
using static App.Global;
using App.Service;
using App.Util;

public class PlayerInfoDialogTest : SceneController {

    [SerializeField]
    private DialogController dialog;
    private int cid;

    void OnGUI()
    {
        cid = DebugGUILayout.IntField(cid, int.MinValue, int.MaxValue);
        if (GUILayout.Button("Load PlayerInfoDialog"))
        {
            // Zero means no id was entered: cid 0 sends the own user's cid, while 42 sends 42.
            var request = ControllerRequest.Create("cid", cid == 0 ? App.Global.UserService.OwnUser.cid : cid);
            App.Global.SceneManager.LoadDialog(dialog, request);
        }
    }
}
