/*
 * Fetches the rune list and opens the rune sell dialog for the first rune.
 */
using UnityEngine;
using System.Collections;
using App.Controller;
using App.Controller.Status;
using static App.Global;
using BattleServer.Shared.Logic;

public class RuneSellTest : App.Controller.PanelController
{

	[SerializeField]
	private RuneSellController runeSellDialog;

	void OnGUI()
	{
		if (GUI.Button(new Rect(10, 10, 300, 30), "load equipmentSellDialog"))
		{
			App.Util.CoroutineWrapper.BeginCoroutine(LoadDialog(), null);
		}
	}
	
	public IEnumerator LoadDialog()
	{
        yield return StartCoroutine(RuneService.RequestRuneList());
        // With no runes there is nothing to pass, so it logs an error and ends without opening the
        // dialog.
        if (RuneService.list.Length == 0)
        {
            UnityEngine.Debug.LogError("No Rune");
            yield break;
        }
		var request = ControllerRequest.Create("rune", RuneService.list[0]);
		SceneManager.LoadDialog(runeSellDialog, request);
	}
}
