/*
 * When clicked, asks the global SceneManager to open the assigned dialog, and logs an error first
 * if none is assigned.
 */
using UnityEngine;
using App.Controller;
using BattleServer.Shared.UnityWrap;

namespace App.View.Common.Button{
	public class LoadDialogButton : MonoBehaviour {

		public DialogController dialog ;
		
		private void OnClick(){
	
			if( dialog == null ){
				DebugWrap.LogError("dialog is missing.");
			}
	
			Global.SceneManager.LoadDialog(dialog);

		}
	}
}
