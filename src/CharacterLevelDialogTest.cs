/*
 * Debug controller that opens a level dialog once on load and again on each Show press, passing
 * the own user and the from and to levels typed into two text fields.
 */
using App.Controller;
using static App.Global;
using App.Model;
using App.Util;
using UnityEngine;
using System;
using System.Collections;

public class CharacterLevelDialogTest : ControllerBase
{
	[SerializeField]
	DialogController dialog;

	int fromLevel = 1;
	int toLevel = 2;

	public override IEnumerator OnLoad(ControllerRequest request)
	{
		CoroutineWrapper.BeginCoroutine(this.ShowDialog());

		yield break;
	}

	private void OnGUI()
	{
		// Int32.Parse throws on text that isn't a whole number, such as an emptied field.
		fromLevel = Int32.Parse(GUILayout.TextField(fromLevel.ToString()));
		toLevel = Int32.Parse(GUILayout.TextField(toLevel.ToString()));
		if (GUILayout.Button("Show"))
		{
			CoroutineWrapper.BeginCoroutine(this.ShowDialog());
		}
	}

	private IEnumerator ShowDialog()
	{
		var user = App.Global.UserService.OwnUser;
		var req = ControllerRequest.Create(
			"user", user,
			"fromLevel", fromLevel,
			"toLevel", toLevel
		);

		// An open dialog is closed first, and the loop then waits one frame at a time until it is
		// inactive, so LoadDialog never runs on a dialog that is still active.
		if(dialog.gameObject.activeSelf)
		{
			App.Global.SceneManager.CloseDialog(dialog);
		}
		while(dialog.gameObject.activeSelf)
		{
			yield return 0;
		}
		App.Global.SceneManager.LoadDialog(dialog, req);
	}
}
