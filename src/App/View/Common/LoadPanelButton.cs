/*
 * Animated button that loads a panel when its event fires. It uses the assigned PanelController if
 * there is one, and otherwise loads the panel named by panelName as a coroutine.
 */
using UnityEngine;
using App.Controller;
using App.Util;

namespace App.View.Common{
	public class LoadPanelButton : UIButtonAnimation {

		public PanelController panelController;
		public SceneManager.Panel panelName;
		
		protected override void DispatchEvent(){
            
			if( panelController != null ){
				Global.SceneManager.LoadPanel(panelController);
            }
            else {
                CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(panelName));
            }

		}
	}
}
