/*
 * Buttons open a two-choice confirm dialog or a one-button alert, or close the top dialog, through
 * the ConfirmDialogManager singleton, each run as a coroutine on this component.
 */
using UnityEngine;
using System.Collections;

public class ConfirmDialogManagerTest : MonoBehaviour {

	private void OnGUI()
	{
		GUILayout.BeginArea(new Rect(200, 200, 200, 200));
		if(GUILayout.Button("Show confirm dialog")) {
			ShowConfirmDialog();
		}

		if(GUILayout.Button("Show alert dialog")) {
			ShowAlertDialog();
		}

		if(GUILayout.Button("Hide top dialog")) {
			HideTopDialog();
		}
		GUILayout.EndArea();
	}

	private void ShowConfirmDialog()
	{
		StartCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog(
			"text",
			"confirm",
			"textYes",
			"textNo",
			OnSyncYes,
			OnSyncNo,
			true,
			false, 0));
	}

	private void ShowAlertDialog()
	{
		StartCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog(
			"confirm",
			"text",
			OnSyncYes,
			true,
			false
			));
	}

	private void HideTopDialog()
	{
		StartCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.CloseDialog());
	}

	/// <summary>
	/// Dialog callbacks are coroutines; these log the choice and end at once.
	/// </summary>
	private IEnumerator OnSyncYes()
	{
		Debug.Log("Yes");
		yield break;
	}

	private IEnumerator OnSyncNo()
	{
		Debug.Log("No");
		yield break;
	}

}
