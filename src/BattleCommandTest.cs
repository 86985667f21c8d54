/*
 * Each press of a debug button in the top-left corner passes the serialized
 * BattleCommandController to the scene manager's LoadDialog.
 */
using UnityEngine;
using App.Util;
using static App.Global;
using App.Controller.BattleCommand;

public class BattleCommandTest : App.Controller.PanelController
{
	[SerializeField]
	BattleCommandController battleCommandDialog = null;

	private void OnGUI()
	{
		if (GUI.Button(new Rect(10, 10, 300, 30), "load battleCommandDialog"))
		{
			App.Global.SceneManager.LoadDialog(battleCommandDialog);
		}
	}
}
