/*
 * Scrolls the main texture of a private copy of material, and every listed object's MeshRenderer
 * shares that copy. Update adds frame time, waits startTime seconds, and divides the rest by
 * animeTime to get a curve position. U and V evaluated at that position give the texture offset.
 * Past position 1, Loop wraps and restarts while None clamps to 1 and stops. Disabling rewinds the
 * clock, and OnDestroy frees the copy.
 */
using UnityEngine;

namespace Effect
{
	public class MaterialUVAnime : MonoBehaviour 
	{
		public enum Mode {
			None,
			Loop
		};
		public Mode EndMode;
		public float animeTime = 1.0f;
		public AnimationCurve U 
			  = new AnimationCurve( new Keyframe(0, 1), new Keyframe(1, 1) );
		public AnimationCurve V 
			  = new AnimationCurve( new Keyframe(0, 1), new Keyframe(1, 1) );
		public float startTime = 0;
		public GameObject[] gameObject = new GameObject[16];
		
		public Material material;
		
		private Material material_temp;
		private MeshRenderer mr;
		
		private Vector2 offset;
		private float thisTime = 0;
		private float graphTime = 0;
		private float delayTime = 0;
		private bool endFlg = false;

		void Start() 
		{
			// Without a material, or one with no _MainTex texture, the component disables itself
			// and Update never runs.
			if(material == null) {
				this.enabled = false;
				return;
			}

			if(material.GetTexture("_MainTex") == null) {
				this.enabled = false;
				return;
			}

			delayTime = startTime;
			// Offsets are set on this copy only. Listed objects without a MeshRenderer are
			// skipped.
			material_temp = Instantiate(material) as Material;
			foreach(GameObject o in gameObject) {
				if(o == null) continue;
				mr = o.GetComponent<MeshRenderer>();
				if(mr == null) continue;
				mr.sharedMaterial = material_temp;
			}
		}
		
		void Update() 
		{
			if(endFlg) return;
			
			thisTime += Time.deltaTime;
			if(thisTime < delayTime) return;
			graphTime = (thisTime - delayTime) / animeTime;
			
			if(1.0f < graphTime) {
				AnimeEndMode();
			}

			UpdateUVOffset();
		}

		void UpdateUVOffset()
		{
			offset.x = U.Evaluate(graphTime);
			offset.y = V.Evaluate(graphTime);
			material_temp.SetTextureOffset("_MainTex", offset);	
		}

		void AnimeEndMode()
		{
			switch(EndMode) 
			{
				case Mode.Loop:
					thisTime = 0;
					delayTime = 0;
					// The overshoot is kept for this frame's offset. With animeTime 1 and
					// graphTime 1.2, the offset uses 0.2, then thisTime restarts at 0 and later
					// cycles have no delay.
					graphTime -= 1;
					break;

				case Mode.None:
					graphTime = 1;
					endFlg = true;
					break;
			}
		}

		void OnDisable()
		{
			// delayTime is not restored here, so after a Loop cycle has zeroed it, re-enabling
			// starts without the startTime delay.
			thisTime = 0;
			endFlg = false;
		}

		void OnDestroy()
		{
			if(material_temp != null) {
				Destroy(material_temp);
				material_temp = null;	
			}
		}
	}
}
