/*
 * Opens the option dialog from one on-screen button and runs the load through the shared coroutine
 * wrapper.
 */
using UnityEngine;
using System.Collections;
using App;
using static App.Global;
using App.Controller.Option;

public class OptionTest : App.Controller.PanelController
{

	[SerializeField]
	private OptionDialogController optionDialog;

	void OnGUI()
	{
		if (GUI.Button(new Rect(10, 10, 300, 30), "load optionDialog"))
		{
			App.Util.CoroutineWrapper.BeginCoroutine(LoadDialog(), null);
		}
	}
	
	/// <summary>
	/// Loads the dialog right away and ends, so the coroutine finishes in its first step.
	/// </summary>
	public IEnumerator LoadDialog()
	{
		SceneManager.LoadDialog(optionDialog);
		
		yield break;
	}
}
