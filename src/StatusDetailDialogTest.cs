using UnityEngine;
using App.Controller;
using static App.Global;
using App.Util;

/// <summary>
/// Opens the status detail dialog in one of two ways: from the serialized controller, or from the
/// dialog prefab known to the scene manager. The prefab route runs through a coroutine.
/// </summary>
public class StatusDetailDialogTest : App.Controller.SceneController
{

	[SerializeField]
	private App.Controller.DialogController dialog;

	void OnGUI()
	{
		if (GUILayout.Button("Load"))
		{
			App.Global.SceneManager.LoadDialog(dialog);
		}

		if (GUILayout.Button("Load From Prefab"))
		{
			CoroutineWrapper.BeginCoroutine(App.Global.SceneManager.ShowDialog(App.Util.SceneManager.Prefabs.StatusDetailsDialog));
		}
	}
}
