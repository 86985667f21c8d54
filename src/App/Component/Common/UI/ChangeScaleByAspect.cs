/*
 * Sets this object's local scale to one of two inspector vectors, chosen from the SafeScreen
 * height-to-width ratio measured once in Awake and written every Update.
 */
using UnityEngine;

namespace App.Component.Common.UI{
	[ExecuteInEditMode]
	public class ChangeScaleByAspect : MonoBehaviour {
		public enum Aspect {
			iPhone5,	//16:9
			iPhone4S	//3:2
		}

		public Vector3 iPhone5;
		public Vector3 iPhone4S;
		
		private Aspect aspect_;
		
		void Awake(){
			aspect_ = getAspectRatio();
		}
	
		void Update () {
			if(aspect_ == Aspect.iPhone5){
				transform.localScale = iPhone5;
			}else if(aspect_ == Aspect.iPhone4S){
				transform.localScale = iPhone4S;
			}
		}
		
		Aspect getAspectRatio(){
			// This is a two-decimal string comparison, and unmatched ratios default to iPhone4S.
			string ratio = ((float)SafeScreen.height / (float)SafeScreen.width).ToString("0.00");
			if(ratio == "1.78") return Aspect.iPhone5;
			else if(ratio == "1.50") return Aspect.iPhone4S;

			return Aspect.iPhone4S;
		}
	}
}
