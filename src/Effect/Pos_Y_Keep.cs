/*
 * Holds the object's world Y at y, or with rangeFlg clamps it to no higher than y and no lower
 * than y_bottom. It applies this at Start and, while updateFlg is set, in LateUpdate after the
 * frame's Update calls have moved the object. It also reapplies it on each re-enable.
 */
using UnityEngine;

namespace Effect
{
	public class Pos_Y_Keep : MonoBehaviour 
	{
		public bool rangeFlg;
		
		public float y;
		public float y_bottom;
		
		private Transform myTransform;

		private bool	startFlg = false;

		public bool 	updateFlg = true;

		void Start() 
		{
			myTransform = this.gameObject.transform;
			Pos_Y_Keep_main();
			startFlg = true;
		}

		void LateUpdate() 
		{
			if(!updateFlg) return;

			Pos_Y_Keep_main();
		}

		void Pos_Y_Keep_main()
		{
			if(myTransform == null) return;
			
			if(rangeFlg) {
				// The top bound is tested first, so the bottom bound is only enforced when the
				// object is not above y.
				if(y < myTransform.position.y)
					myTransform.position = new Vector3(myTransform.position.x, y, myTransform.position.z);
				else if(myTransform.position.y < y_bottom)
					myTransform.position = new Vector3(myTransform.position.x, y_bottom, myTransform.position.z);
			}
			else {
				myTransform.position = new Vector3(myTransform.position.x, y, myTransform.position.z);
			}
		}

		void OnEnable()
		{
			// Before Start, myTransform is unset, so the first enable skips the adjustment.
			if(!startFlg) return;

			Pos_Y_Keep_main();
		}
	}
}
