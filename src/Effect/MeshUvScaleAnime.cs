/*
 * Rescales a mesh's UVs around an animated centre. Start gets the working mesh from a
 * MeshModifiManager, shifts every UV by offset, and keeps the shifted set as the base. After
 * startTime seconds, Update maps each base UV about (centerX, centerY) by (scaleX, scaleY), with
 * the curves evaluated at ThisTime / animeTime, and writes the result back. When that passes 1,
 * Loop restarts, Stop freezes the last UVs, and Kill deactivates the object. In Kill mode Start
 * also registers the object with a parent ReuseManager.
 */
using UnityEngine;
using System;
using System.Linq;

namespace Effect
{
	public class MeshUvScaleAnime : MonoBehaviour 
	{
		public Vector2 offset = new Vector2(0, 0);
		
		public float animeTime = 1.0f;
		public AnimationCurve centerX 
			= new AnimationCurve( new Keyframe(0, 0), new Keyframe(1, 1) );
		public AnimationCurve centerY 
			= new AnimationCurve( new Keyframe(0, 0), new Keyframe(1, 1) );
		public AnimationCurve scaleX 
			= new AnimationCurve( new Keyframe(0, 0), new Keyframe(1, 1) );
		public AnimationCurve scaleY 
			= new AnimationCurve( new Keyframe(0, 0), new Keyframe(1, 1) );
		public bool sameScale = false;
		public float startTime = 0;
		public enum Mode {
			Loop,
			Stop,
			Kill
		};
		public Mode EndMode;
		
		private float ThisTime = 0;
		private float GraphTime = 0;
		private float sTime = 0;
		private Vector2[] uvs_temp;
		private Vector2[] uvs;
		private Mesh mesh;		

		private float x = 0;
		private float y = 0;
		private int i = 0;
		private int t = 0;
		private int tTemp = 0;
		
		private bool stopFlg = false;
		private bool meshDestroy = false;
		
		public MeshModifiManager meshModifiManager;

		void Start() 
		{
			if(EndMode == Mode.Kill) {
				ReuseManager reuse = this.gameObject.GetComponentInParent<ReuseManager>();
				if(reuse != null) if(!reuse.reuseObjects.Contains(this.gameObject)) reuse.reuseObjects.Add(this.gameObject);		
			}

			sTime = startTime;
			
			meshModifiManager = this.gameObject.GetComponent<MeshModifiManager>();
			if(meshModifiManager == null) meshModifiManager = this.gameObject.AddComponent<MeshModifiManager>();
			mesh              = meshModifiManager.mesh;

			// Both arrays are copies read from the mesh. The shifted copy stays fixed, so each
			// frame scales from the same base instead of compounding.
			uvs_temp          = mesh.uv;
			uvs               = mesh.uv;
			uvs_temp = Array.ConvertAll<Vector2, Vector2>(uvs_temp, uv => 
				                    new Vector2(uv.x + offset.x, uv.y + offset.y));
			uvs      = Array.ConvertAll<Vector2, Vector2>(uvs_temp, uv => uv);
			// Writing the shifted UVs at once makes the offset visible during the startTime delay.
			mesh.uv  = uvs;

			i = 0;
			// Both axes then share the one scaleX curve object.
			if(sameScale) scaleY = scaleX;
		}

		void Update() 
		{	
			if(stopFlg) return;
			
			// sTime counts the delay down once per component lifetime. OnDisable does not restore
			// it, so later activations start immediately.
			if(sTime <= 0) {
				ThisTime  += Time.deltaTime;
				GraphTime = ThisTime / animeTime;
				// The frame that passes 1 writes no UVs, and Loop resumes from 0 on the next
				// frame.
				if(GraphTime > 1.0f) {
					AnimeEndMode();
				}
				else {		
					uvs = Array.ConvertAll<Vector2, Vector2>(uvs_temp, uv => 
						                 new Vector2((uv.x - centerX.Evaluate(GraphTime)) * scaleX.Evaluate(GraphTime) + centerX.Evaluate(GraphTime), (uv.y - centerY.Evaluate(GraphTime)) * scaleY.Evaluate(GraphTime) + centerY.Evaluate(GraphTime)));
					mesh.uv  = uvs;
				}
			}
			else sTime -= Time.deltaTime;
		}

		void AnimeEndMode()
		{
			switch(EndMode) {
				case Mode.Loop: 
					ThisTime = 0;
					break;

				case Mode.Stop: 
					stopFlg = true;
					break;

				case Mode.Kill: 
					// Deactivation runs OnDisable, which clears stopFlg, so stopFlg is set again
					// afterwards; OnEnable clears it when the reuse manager enables the object again.
					this.gameObject.SetActive(false);
					stopFlg = true;
					break;
			}
		}

		void OnEnable()
		{
			stopFlg = false;
		}

		void OnDisable()
		{
			stopFlg = false;
			// The UVs are left as last written, so a re-enable resumes from them until the next
			// frame's scaling.
			ThisTime = 0;
		}
	}
}
