/*
 * A debug scene that draws an integer field and a button; pressing the button opens the serialized
 * dialog and passes the typed value as "cid" unless it is zero, in which case the request is null.
 */
using UnityEngine;
using static App.Global;
using App.Controller;
using App.Model.Master;

public class StatusSummaryDialogTest : SceneController
{
    [SerializeField] private DialogController dialog;
    int cid = 0;

    void OnGUI()
    {
        cid = DebugGUILayout.IntField(cid, int.MinValue, int.MaxValue);
        if (GUILayout.Button("Load StatusSummaryDialog")) {
            ControllerRequest request = null;
            if(cid != 0){
                request = new ControllerRequest();
                request.Set("cid", cid);
            }
            SceneManager.LoadDialog(dialog, request, true);
        }

    }
}
