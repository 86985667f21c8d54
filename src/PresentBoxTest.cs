/*
 * Opens the present box dialog from a button by starting a coroutine through the shared wrapper.
 */
using UnityEngine;
using System.Collections;
using App;
using App.Controller.Present;
using static App.Global;

public class PresentBoxTest : App.Controller.PanelController
{
	[SerializeField]
	private PresentBoxDialogController presentBoxDialogController;

	void OnGUI()
	{
		if (GUI.Button(new Rect(10, 10, 300, 30), "load presentBoxDialogController"))
		{
			App.Util.CoroutineWrapper.BeginCoroutine(LoadDialog(), null);
		}
	}
	
	/// <summary>
	/// Loads the dialog and ends in its first step without waiting for anything.
	/// </summary>
	public System.Collections.IEnumerator LoadDialog()
	{
		SceneManager.LoadDialog(presentBoxDialogController);
		
		yield break;
	}
}
