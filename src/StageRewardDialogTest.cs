using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using App.Controller;
using static App.Global;
using App.Util;

/// <summary>
/// Replays the quest win effect and then opens the stage reward dialog, once on load and again from
/// the Show button.
/// </summary>
public class StageRewardDialogTest : ControllerBase {
	[SerializeField]
	private DialogController dialog;
	[SerializeField]
	private GameObject questWin;

    public override System.Collections.IEnumerator OnLoad(App.Controller.ControllerRequest request)
    {
		// Started without waiting, so OnLoad ends at once.
		App.Util.CoroutineWrapper.BeginCoroutine(ShowDialog());
        yield break;
    }

	void OnGUI()
    {
        if (GUILayout.Button("Show"))
        {
            App.Util.CoroutineWrapper.BeginCoroutine(ShowDialog());
        }
    }

	private IEnumerator ShowDialog()
	{
    	var user = UserService.OwnUser;
		var req = ControllerRequest.Create();

		// An open dialog is closed first, and the loop waits until its object is inactive before
		// the replay.
		if( this.dialog.gameObject.activeSelf)
		{
			App.Global.SceneManager.CloseDialog(this.dialog);
		}
		while( this.dialog.gameObject.activeSelf )
		{
			yield return 0;
		}

		questWin.SetActive(false);
		// Hiding the win object for 0.5 s and then showing it restarts it. The dialog opens 2.5 s
		// later, about 3 s in all.
		yield return new WaitForSeconds( 0.5f );
		questWin.SetActive(true);
		yield return new WaitForSeconds(2.5f);

		App.Global.SceneManager.LoadDialog(dialog, req);
	}
}
