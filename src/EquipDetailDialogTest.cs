/*
 * Opens the equipment detail dialog either from the DialogController assigned in the Inspector or
 * from the EquipDetail prefab through the SceneManager.ShowDialog coroutine.
 */
using UnityEngine;
using App.Controller;
using App.Util;
using BattleServer.Shared.Logic;

public class EquipDetailDialogTest : SceneController
{
	[SerializeField]
	private DialogController dialog;

	private void OnGUI()
	{
		if( GUILayout.Button( "Load" ))
		{
			App.Global.SceneManager.LoadDialog( dialog );
		}

		if( GUILayout.Button( "Load From Prefab" ))
		{
			CoroutineWrapper.BeginCoroutine( App.Global.SceneManager.ShowDialog( App.Util.SceneManager.Prefabs.EquipDetail ) );
		}	
	}
}
