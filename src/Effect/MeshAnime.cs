/*
 * Animates the object's local position, rotation, scale and mesh vertex colours over AnimeTime
 * seconds after a StartTime delay. Each enabled channel multiplies a base value, typed in or read
 * from the transform, by curves evaluated at normalized time. Start registers with a parent
 * ReuseManager for the kill modes and takes the meshes from a MeshAnimeManager, adding one if
 * absent. Unless StartMode is None, Start then precomputes start and end values through the Set
 * methods and applies the start pose. Update holds that pose during the delay, evaluates the
 * curves while running, and hands off to AnimeEndMode when time runs out. Disabling rewinds the
 * clock, and enabling reapplies the start values.
 */
using UnityEngine;
using System;
using System.Linq;

namespace Effect
{
	public class MeshAnime : MonoBehaviour 
	{
		public enum Mode {
			None,
			Kill,
			ParentKill,
			Loop
		};
		public enum sMode{
			StartVal,
			EndVal,
			None
		};
		public enum MaterialColor
		{
			VertexColor,
			TintColor,
			Color
		};
		
		/// <summary>
		/// When false, updateFlg stays false and Update does nothing, so only what Start applies is
		/// shown.
		/// </summary>
		public bool animation = true;
		
		public sMode StartMode;
		public Mode EndMode;
		public MaterialColor ColorType;
		
		public float StartTime = 0;
		public float AnimeTime    = 1.0f;
		public bool STLoop = false;
		
		public bool pos = false;
		public bool pos_ValInput = false;
		public AnimationCurve PosX 
			  = new AnimationCurve( new Keyframe(0, 1), new Keyframe(1, 1) );
		public AnimationCurve PosY 
			  = new AnimationCurve( new Keyframe(0, 1), new Keyframe(1, 1) );
		public AnimationCurve PosZ 
			  = new AnimationCurve( new Keyframe(0, 1), new Keyframe(1, 1) );
		public Vector3 pos_Val = new Vector3(0,0,0);
		
		public bool rot = false;
		public bool rot_ValInput = false;
		public AnimationCurve RotX 
			  = new AnimationCurve( new Keyframe(0, 1), new Keyframe(1, 1) );
		public AnimationCurve RotY 
			  = new AnimationCurve( new Keyframe(0, 1), new Keyframe(1, 1) );
		public AnimationCurve RotZ 
			  = new AnimationCurve( new Keyframe(0, 1), new Keyframe(1, 1) );
		public Vector3 rot_Val = new Vector3(0,0,0);
		
		public bool scale = false;
		public bool sameCurve = false;
		public bool scale_ValInput = false;
		public AnimationCurve ScaleX 
			  = new AnimationCurve( new Keyframe(0, 1), new Keyframe(1, 1) );
		public AnimationCurve ScaleY 
			  = new AnimationCurve( new Keyframe(0, 1), new Keyframe(1, 1) );
		public AnimationCurve ScaleZ 
			  = new AnimationCurve( new Keyframe(0, 1), new Keyframe(1, 1) );
		public Vector3 scale_Val = new Vector3(1,1,1);
		
		public bool color = false;
		public Gradient gradientColor;
		
		private Transform myTransform;
		
		/// <summary>
		/// Seconds since the last enable or start, delay included.
		/// </summary>
		private float ThisTime = 0;
		private float GraphTime = 0;
		
		private Vector3 Position;
		private Vector3 Position_0;
		private Vector3 Position_1;
		private Vector3 Rotate;
		private Vector3 Rotate_0;
		private Vector3 Rotate_1;
		private Vector3 Scale;
		private Vector3 Scale_0;
		private Vector3 Scale_1;
		
		private Mesh oriMesh;
		private Mesh mesh;
		private Color[] RGB;
		private Color[] oriRGB;
		private int i = 0;
		/// <summary>
		/// Curve position used for the start values: 0 for StartVal, 1 for EndVal. Under None it
		/// stays 0.
		/// </summary>
		private float sMode_val;
		private bool  colorFlg = false;
		private bool meshDestroy = false;
		
		private bool	firstUpdateFlg = false;
		private bool 	updateFlg = false;

		private MeshModifiManager meshModifiManager;
		private MeshAnimeManager meshAnimeManager;

		void Start() 
		{
			ReuseManager reuse = this.gameObject.GetComponentInParent<ReuseManager>();

			if(reuse != null) {
				switch(EndMode) {
					case Mode.Kill: 
						if(!reuse.reuseObjects.Contains(this.gameObject)) reuse.reuseObjects.Add(this.gameObject);		
						break;

					case Mode.ParentKill: 
						// ParentKill needs a parent transform, because the parent is the object
						// registered here and later deactivated.
						if(!reuse.reuseObjects.Contains(this.transform.parent.gameObject)) reuse.reuseObjects.Add(this.transform.parent.gameObject);		
						break;

				}	
			}

			meshAnimeManager = this.gameObject.GetComponent<MeshAnimeManager>();
			// Another MeshAnime on the same object may already have added the manager, so all of
			// them share one mesh pair.
			if(meshAnimeManager == null) meshAnimeManager = this.gameObject.AddComponent<MeshAnimeManager>();
			
			oriMesh = meshAnimeManager.oriMesh;
			mesh    = meshAnimeManager.mesh;

			updateFlg = animation;
			myTransform = this.gameObject.transform;

			// With None, the Set methods run instead on the first Update after StartTime, so the
			// base values are read from the transform at that moment and nothing is applied
			// beforehand.
			if(StartMode == sMode.None) return;
			if(StartMode == sMode.EndVal)  sMode_val = 1.0f;
			
			if(pos)      PosSet();
			if(rot)      RotSet();
			if(scale)    ScaleSet();
			if(color)    ColorSet();
		}

		void Update() 
		{
			if(!updateFlg) return;

			ThisTime += Time.deltaTime;
			// Example: StartTime 0.5, AnimeTime 2 and ThisTime 1.5 give GraphTime 0.5. During the
			// delay the value is negative, but it is only used once ThisTime reaches StartTime.
			GraphTime = (ThisTime - StartTime) / AnimeTime;
			if(ThisTime < AnimeTime + StartTime) {
				if(ThisTime >= StartTime) {
					
					// firstUpdateFlg limits the deferred capture to one run per enable;
					// ResetStatus clears it.
					if(!firstUpdateFlg) {
						if(StartMode == sMode.None) {
							if(pos)   PosSet();
							if(rot)   RotSet();
							if(scale) ScaleSet();
							if(color) ColorSet();
						}
					}
					firstUpdateFlg = true;
					
					// The curves act as multipliers, so the default curves, which are 1 at both
					// ends, hold the base value unchanged.
					if(pos)   myTransform.localPosition = new Vector3(PosX.Evaluate(GraphTime)*Position.x, 
						                                                  PosY.Evaluate(GraphTime)*Position.y, 
						                                                  PosZ.Evaluate(GraphTime)*Position.z);
					if(rot)   myTransform.localRotation = Quaternion.Euler(RotX.Evaluate(GraphTime)*Rotate.x, 
						                                                       RotY.Evaluate(GraphTime)*Rotate.y,
						                                                       RotZ.Evaluate(GraphTime)*Rotate.z);
					if(scale) myTransform.localScale    = new Vector3(ScaleX.Evaluate(GraphTime)*Scale.x, 
						                                                  ScaleY.Evaluate(GraphTime)*Scale.y, 
						                                                  ScaleZ.Evaluate(GraphTime)*Scale.z);

					if(color && oriRGB != null) {
						// Colours are rebuilt from the untouched oriRGB each frame, so the
						// gradient tint never compounds. Each channel, alpha included, is
						// multiplied component-wise.
						RGB         = Array.ConvertAll<Color, Color>(oriRGB, col => 
						                           new Color(col.r, col.g, col.b, col.a) * gradientColor.Evaluate(GraphTime));
						mesh.colors = RGB;
					}
				}
				else {
					// During the delay the start values are reapplied every frame. With StartMode
					// None nothing is touched until the delay ends.
					if(StartMode != sMode.None) {
						if(pos)   myTransform.localPosition    = Position_0;
						if(rot)   myTransform.localEulerAngles = Rotate_0;
						if(scale) myTransform.localScale       = Scale_0;
						
						if(color && oriRGB != null) {
							RGB         = Array.ConvertAll<Color, Color>(oriRGB, col => 
								                   new Color(col.r, col.g, col.b, col.a) * gradientColor.Evaluate(sMode_val));
							mesh.colors = RGB;
						}					
					}
				}
			}
			
			// The end test follows the in-range block, so on the frame time runs out no curve is
			// evaluated past 1; the end mode sets the final state instead.
			if(ThisTime >= AnimeTime + StartTime) AnimeEndMode();
		}

		void AnimeEndMode()
		{
			switch(EndMode) 
			{
				case Mode.None: 
					// None snaps to the values at curve time 1 and stops updating until OnDisable
					// restores updateFlg.
					if(pos)   myTransform.localPosition    = Position_1;
					if(rot)   myTransform.localEulerAngles = Rotate_1;
					if(scale) myTransform.localScale       = Scale_1;
					
					if(color && oriRGB != null) {
						RGB         = Array.ConvertAll<Color, Color>(oriRGB, col => 
							                   new Color(col.r, col.g, col.b, col.a) * gradientColor.Evaluate(1.0f));
						mesh.colors = RGB;
					}

					updateFlg = false;
					break;

				case Mode.Kill: 
					// Deactivation triggers OnDisable, which rewinds ThisTime and firstUpdateFlg
					// for the next activation.
					this.gameObject.SetActive(false);		
					break;

				case Mode.ParentKill:
					myTransform.parent.gameObject.SetActive(false);
					break;

				case Mode.Loop:
					if(!STLoop) {
						// Without STLoop, only the first cycle waits. Example: StartTime 1 and
						// ThisTime 3.2 give 2.2, then StartTime becomes 0.
						ThisTime  -= StartTime;
						StartTime  = 0;
					}
					// Wraps the remaining time by one cycle, StartTime (0 once cleared above) plus
					// AnimeTime: e.g. 2.3 with AnimeTime 2 becomes 0.3, and with STLoop and StartTime 1,
					// 3.3 becomes 0.3, so the next cycle waits the delay again.
					ThisTime   = ThisTime % (StartTime + AnimeTime);
					break;
			}
		}
		
		void PosSet()
		{
			// Base values are captured once per call. Position_0 is the pose at sMode_val, and
			// Position_1 is the pose at curve time 1, used by the None end mode.
			if(pos_ValInput) Position = pos_Val;
			else             Position = myTransform.localPosition;
			
			Position_0 = new Vector3(PosX.Evaluate(sMode_val)*Position.x, 
				                         PosY.Evaluate(sMode_val)*Position.y, 
				                         PosZ.Evaluate(sMode_val)*Position.z);
			Position_1 = new Vector3(PosX.Evaluate(1.0f)*Position.x, 
				                         PosY.Evaluate(1.0f)*Position.y, 
				                         PosZ.Evaluate(1.0f)*Position.z);
			
			if(StartMode != sMode.None) myTransform.localPosition = Position_0;
		}
		
		void RotSet()
		{
			// localEulerAngles reports each angle in the 0 to 360 range, so a captured base uses
			// that range before the curves scale it.
			if(rot_ValInput) Rotate = rot_Val;
			else             Rotate = new Vector3(myTransform.localEulerAngles.x, 
				                                  myTransform.localEulerAngles.y, 
				                                  myTransform.localEulerAngles.z);

			Rotate_0 = new Vector3(RotX.Evaluate(sMode_val)*Rotate.x, 
				                       RotY.Evaluate(sMode_val)*Rotate.y,
				                       RotZ.Evaluate(sMode_val)*Rotate.z);
			Rotate_1 = new Vector3(RotX.Evaluate(1.0f)*Rotate.x, 
				                       RotY.Evaluate(1.0f)*Rotate.y, 
				                       RotZ.Evaluate(1.0f)*Rotate.z);
			
			if(StartMode != sMode.None) myTransform.localEulerAngles  = Rotate_0;
		}
		
		void ScaleSet()
		{
			if(scale_ValInput) Scale = scale_Val;
			else               Scale = myTransform.localScale;
			
			// All three fields then refer to the one ScaleX curve object, and this holds from the
			// first ScaleSet call onward.
			if(sameCurve)      ScaleZ = ScaleY = ScaleX;

			Scale_0  = new Vector3(ScaleX.Evaluate(sMode_val)*Scale.x, 
				                       ScaleY.Evaluate(sMode_val)*Scale.y, 
				                       ScaleZ.Evaluate(sMode_val)*Scale.z);
			Scale_1  = new Vector3(ScaleX.Evaluate(1.0f)*Scale.x, 
				                       ScaleY.Evaluate(1.0f)*Scale.y, 
				                       ScaleZ.Evaluate(1.0f)*Scale.z);
			
			if(StartMode != sMode.None) myTransform.localScale  = Scale_0;
		}
		
		void ColorSet()
		{
			colorFlg = true;

			// The array is sized to the original mesh's vertex count, and each entry becomes white
			// when the working mesh has no colours. Otherwise oriRGB is a copy of the working
			// mesh's current colours, with their length.
			oriRGB = new Color[oriMesh.vertices.Length];
			if(mesh.colors.Length == 0) oriRGB = Array.ConvertAll<Color, Color>(oriRGB, col => Color.white);
			else  						oriRGB = Array.ConvertAll<Color, Color>(mesh.colors, col => col);
			
			RGB = new Color[oriRGB.Length];
			
			RGB         = Array.ConvertAll<Color, Color>(oriRGB, col => 
			                      new Color(col.r, col.g, col.b, col.a) * gradientColor.Evaluate(sMode_val));
			mesh.colors = RGB;
		}

		void OnEnable()
		{
			// The manager is only assigned in Start, so the first enable, which comes before
			// Start, skips this.
			if(meshAnimeManager == null) return;

			// Re-enabling applies the values computed by the last Set call for each enabled
			// channel, whatever the StartMode.
			if(pos)   myTransform.localPosition     = Position_0;
			if(rot)   myTransform.localEulerAngles  = Rotate_0;
			if(scale) myTransform.localScale        = Scale_0;
			
			if(color && oriRGB != null) {
				RGB         = Array.ConvertAll<Color, Color>(oriRGB, col => 
					                   new Color(col.r, col.g, col.b, col.a) * gradientColor.Evaluate(sMode_val));
				mesh.colors = RGB;
			}
		}

		void OnDisable()
		{
			ResetStatus();
		}

		void ResetStatus()
		{
			// Restoring updateFlg from animation lets a finished None animation play again after a
			// disable and enable.
			updateFlg = animation;
		
			ThisTime = 0;
			firstUpdateFlg = false;
		}
	}
}
