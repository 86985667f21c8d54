/*
 * Writes one of two Vector4 values into the clip region of the UIPanel on this GameObject, chosen
 * by the SafeScreen height-to-width ratio measured in Awake. With OnceMode the region is set once
 * in Awake, otherwise on every Update.
 */
using UnityEngine;

namespace App.Component.Common.UI{
	[ExecuteInEditMode]
	public class ChangeSizeByAspectToPanel : MonoBehaviour {
		public enum Aspect {
			iPhone5,	//16:9
			iPhone4S	//3:2
		}
		
		public Vector4 iPhone5;
		public Vector4 iPhone4S;
		public bool OnceMode;
		UIPanel panel;
		
		private Aspect aspect_;
		
		void Awake(){
			panel = GetComponent<UIPanel>();
			aspect_ = getAspectRatio();
			if(OnceMode){
				setSize();
			}
		}
		
		void Update () {
			if(OnceMode == false){
				setSize();
			}
		}
		
		void setSize(){
			// Without a UIPanel on this GameObject, the clip region is never touched.
			if(panel == null){
				return ;	
			}
			if(aspect_ == Aspect.iPhone5){
				panel.baseClipRegion = iPhone5;
			}else if(aspect_ == Aspect.iPhone4S){
				panel.baseClipRegion = iPhone4S;
			}
		}
		
		Aspect getAspectRatio(){
			string ratio = ((float)SafeScreen.height / (float)SafeScreen.width).ToString("0.00");
			if(ratio == "1.78") return Aspect.iPhone5;
			else if(ratio == "1.50") return Aspect.iPhone4S;
			
			return Aspect.iPhone4S;
		}
	}
}
