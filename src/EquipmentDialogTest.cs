/*
 * A single button that opens the DialogController assigned in the Inspector through the global
 * SceneManager.
 */
using UnityEngine;
using App.Controller;
using App.Util;
using BattleServer.Shared.Logic;

public class EquipmentDialogTest : SceneController
{
	[SerializeField]
	private DialogController dialog;

	private void OnGUI()
	{
		if( GUILayout.Button( "Load EquipmentDialog" ))
		{
			App.Global.SceneManager.LoadDialog( dialog );
		}	
	}
}
