/*
 * Maps each LocationType to the GameObject on a character where effects attach. The mapping uses
 * serialized references, which ArrangeLocationObjects can fill by searching the descendants by
 * name. GetLocation builds the lookup table on its first call and reuses it afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using App.Util;

namespace App.View.Common {
	[ExecuteInEditMode]
	public class CharacterEffectLocation : MonoBehaviour {
		// 座標変形のための変数.
		[SerializeField]
		private GameObject root;

		[SerializeField]
		private GameObject headTop;

		[SerializeField]
		private GameObject headFront;

		[SerializeField]
		private GameObject spine;

		[SerializeField]
		private GameObject spineCenter;

		[SerializeField]
		private GameObject breath;

		[SerializeField]
		private GameObject shadow;

		[SerializeField]
		private GameObject scale;

		private Dictionary<LocationType, GameObject> locationTypeToObject;

		void Awake(){
		}

		void ArrangeLocationObjects() {
			// Only empty slots are searched, so references already set in the inspector are kept.
			if( root == null ) {
				root = UnityUtil.FindRecursively(this.gameObject, "effect_root");
			}

			if( spine == null ) {
				spine = UnityUtil.FindRecursively(this.gameObject, "effect_spine");
			}

			if( spineCenter == null ) {
				spineCenter = UnityUtil.FindRecursively(this.gameObject, "effect_spine_center");
			}

			if( headFront == null ) {
				headFront = UnityUtil.FindRecursively(this.gameObject, "effect_head_front");
			}

			if( headTop == null ) {
				headTop = UnityUtil.FindRecursively(this.gameObject, "effect_head_top");
			}

			if( breath == null ) {
				breath = UnityUtil.FindRecursively(this.gameObject, "effect_breath");
			}

			if( scale == null ) {
				scale = UnityUtil.FindRecursively(this.gameObject, "effect_scale");
			}

			if( shadow == null ) {
				shadow = UnityUtil.FindRecursively(this.gameObject, "shadow");
			}
		}

		private Dictionary<LocationType, GameObject> GenerateLocationTypeToObject() {
			// The table captures the field values at the moment of the first GetLocation call, and
			// later changes to the fields are not seen.
			return new Dictionary<LocationType, GameObject>() {
				{ LocationType.none, null },
				{ LocationType.effect_root, root },
				{ LocationType.effect_head_top, headTop },
				{ LocationType.effect_head_front, headFront },
				{ LocationType.effect_spine, spine },
				{ LocationType.effect_spine_center, spineCenter },
				{ LocationType.effect_breath, breath },
				{ LocationType.effect_scale, scale },
				{ LocationType.shadow, shadow },
			};
		}

		public GameObject GetLocation( LocationType type) {
			if( locationTypeToObject == null ) {
				locationTypeToObject = GenerateLocationTypeToObject();
			}
			
			// LocationType.none maps to null, and a type missing from the table makes the indexer
			// throw KeyNotFoundException.
			return locationTypeToObject[type];
		}
	}
}
