/*
 * Sets up a Unity UI dialog so that it works inside the NGUI-driven scene. Start keeps the
 * component disabled while an optional icon atlas loads. It then points the Canvas at the NGUI
 * camera for its layer, runs the base start and re-enables itself. While this dialog is open, the
 * previous dialog's raycaster is set to block everything, and it is set back when the unload
 * animation completes.
 */
using System.Collections;
using UnityEngine;
using App.Util;
using UnityEngine.UI;
using App.View.Animation;
using Sy.Util;
using App.View.Common;

namespace App.Controller.Common
{
	public class UGUIDialogController:DialogController
	{
		[SerializeField] string loadAtlas;

		DialogController parent;

		public override IEnumerator Start()
		{
			// Keeps the component disabled until the atlas and camera are ready.
			enabled = false;
			if(!string.IsNullOrEmpty(loadAtlas)){
				bool isLoading=true;
				yield return IconAtlasList.LoadAtlasList(loadAtlas,(_)=>{isLoading=false;}).AsCoroutine();
				while(isLoading)yield return null;
			}
			// The Canvas renders with whichever NGUI camera draws this object's layer.
			var camera=NGUITools.FindCameraForLayer(gameObject.layer);
			var canvas=gameObject.GetComponent<Canvas>();
			canvas.worldCamera=camera;
			yield return StartCoroutine(base.Start());
			enabled=true;
		}
		public override UnityEngine.YieldInstruction Load (ControllerRequest request = null, bool pushHistory = true)
		{
			var anim=controllerAnimation as DialogAnimation;
			if(anim!=null){
				// Collapses the animated target to zero scale before the base load runs.
				anim.animationTarget.transform.localScale=Vector2.zero;
			}
			// The previous dialog is stored so its raycaster can be reset on close.
			parent=Global.SceneManager.BeforeDialog;
			if(parent != null && parent.GetComponent<GraphicRaycaster>() != null)
			{
				parent.GetComponent<GraphicRaycaster>().blockingObjects = GraphicRaycaster.BlockingObjects.All;
			}

			return base.Load(request, pushHistory);
		}
		protected override IEnumerator OnUnloadAnimationCompleted(){
			if(parent != null && parent.GetComponent<GraphicRaycaster>() != null)
			{
				// Always sets None on close, whatever the setting was before the dialog opened.
				parent.GetComponent<GraphicRaycaster>().blockingObjects = GraphicRaycaster.BlockingObjects.None;
			}
			return base.OnUnloadAnimationCompleted();
		}
	}
}
