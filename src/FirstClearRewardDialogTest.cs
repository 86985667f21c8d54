/*
 * Debug controller that shows the dialog on load and again from a Show button. It closes any open
 * copy first, replays the quest-win object, and then opens the dialog with an empty request.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using App.Model;
using App.Util;
using App.View.Quest;
using App.Controller;
using App;
using App.Service;

public class FirstClearRewardDialogTest : ControllerBase 
{
	[SerializeField]
	DialogController dialog;
    [SerializeField]
    GameObject questWin;

    public override IEnumerator OnLoad(ControllerRequest request)
    {
        CoroutineWrapper.BeginCoroutine(ShowDialog());
        yield break;
    }

    void OnGUI()
    {
        if (GUILayout.Button("Show"))
        {
            CoroutineWrapper.BeginCoroutine(ShowDialog());
        }
    }

    private IEnumerator ShowDialog()
    {
        User user = Global.UserService.OwnUser;
        ControllerRequest req = ControllerRequest.Create();

        if (dialog.gameObject.activeSelf)
        {
            Global.SceneManager.CloseDialog(dialog);
        }

        // Waits one frame at a time until the close has finished, because the dialog can stay
        // active after CloseDialog returns.
        while (dialog.gameObject.activeSelf)
        {
            yield return 0;
        }

        // Turning questWin off for 0.5 s and back on restarts it. The dialog opens 2.5 s after
        // that.
        questWin.SetActive(false);
        yield return new WaitForSeconds(0.5f);
        questWin.SetActive(true);
        yield return new WaitForSeconds(2.5f);

        Global.SceneManager.LoadDialog(dialog, req, true);
    }

}
