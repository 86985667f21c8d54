/*
 * Sets this object's local position to one of two inspector vectors. The vector is picked once in
 * Awake from the SafeScreen height-to-width ratio. Update writes it every frame unless RunOnOnce
 * applies it a single time.
 */
using UnityEngine;

namespace App.Component.Common.UI{
	[ExecuteInEditMode]
	public class ChangePositionByAspect : MonoBehaviour {
		public enum Aspect {
			iPhone5,	//16:9
			iPhone4S	//3:2
		}

		public Vector3 iPhone5;
		public Vector3 iPhone4S;
		
		public bool RunOnOnce;
		
		private Aspect aspect_;
		
		void Awake(){
			aspect_ = getAspectRatio();
			if(RunOnOnce){
				// With RunOnOnce the position is applied once here and the component removes
				// itself in Awake.
				Update();
				Destroy(this);
			}
		}
	
		void Update () {
			if(aspect_ == Aspect.iPhone5){
				transform.localPosition = iPhone5;
			}else if(aspect_ == Aspect.iPhone4S){
				transform.localPosition = iPhone4S;
			}
		}
		
		Aspect getAspectRatio(){
			// The ratio is rounded to two decimals: height 1920 and width 1080 give 1.777…,
			// formatted "1.78". Any ratio other than the two listed falls back to iPhone4S.
			string ratio = ((float)SafeScreen.height / (float)SafeScreen.width).ToString("0.00");
			if(ratio == "1.78") return Aspect.iPhone5;
			else if(ratio == "1.50") return Aspect.iPhone4S;

			return Aspect.iPhone4S;
		}
	}
}
