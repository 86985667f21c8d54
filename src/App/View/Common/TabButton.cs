/*
 * Base tab button. A click starts a coroutine in which the global SceneManager loads the assigned
 * tab controller, optionally with a request. OnClick and LoadTab are virtual so subclasses can
 * change this.
 */
using UnityEngine;
using System.Collections;

using App.Controller;
using App.Util;

namespace App.View.Common{
	public class TabButton : App.View.Common.Button.ButtonBase {
		
		[SerializeField]
		protected TabController tabController;
		
		public virtual void OnClick(){
			CoroutineWrapper.BeginCoroutine( LoadTab() );
		}
		
		public void OnClick(ControllerRequest request){
			CoroutineWrapper.BeginCoroutine( LoadTab( request ) );
		}
		
		public virtual IEnumerator LoadTab( ControllerRequest request = null ){
			// With no tabController, the coroutine ends at once and nothing loads.
			if( tabController != null ){
				yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadTab( tabController , request) );
            }
		}
		
		public virtual IEnumerator UnloadTab(ControllerRequest request = null){
			if( tabController != null ){
				// The request argument is not passed on when unloading.
				yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.UnloadTab( tabController ) );
            }
		}
    }
}
