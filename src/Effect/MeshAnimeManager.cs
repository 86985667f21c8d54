/*
 * Keeps the shared initial state of an object's MeshAnime components. Awake ORs their channel
 * flags, and on its first run records the local position, rotation and scale for each flagged
 * channel. For colour, it also records the original mesh's vertex colours, or white when there are
 * none, getting the meshes from a MeshModifiManager. OnDisable writes the recorded values back so
 * a reused object starts clean. When startFlg is already true at Awake, as in an Instantiate copy
 * of a recorded object, the stored values are reapplied instead of recaptured.
 */
using UnityEngine;
using System;

namespace Effect
{
	public class MeshAnimeManager : MonoBehaviour 
	{
		private MeshModifiManager meshModifiManager;
		public Mesh oriMesh;
		public Mesh mesh;

		private bool pos = false;
		private bool rot = false;
		private bool scale = false;
		private bool color = false;

		public    Transform myTransform;
		
		[HideInInspector]
		public Vector3 	posIni;
		[HideInInspector]
		public Vector3 	rotIni;	
		[HideInInspector]
		public Vector3 	scaleIni;		
		[HideInInspector]
		public Color[] 	rgbIni;

		private MeshAnime[] meshAnimes;

		[HideInInspector]
		public bool	startFlg = false;

		void Awake() 
		{
			meshAnimes = this.gameObject.GetComponents<MeshAnime>();
			foreach(MeshAnime meshAnime in meshAnimes) {
				// A channel counts as animated if any MeshAnime on the object enables it; none of
				// these flags are cleared here.
				pos   = meshAnime.pos   ? true : pos;
				rot   = meshAnime.rot   ? true : rot;
				scale = meshAnime.scale ? true : scale;
				
				color = meshAnime.color ? true : color;
			}

			myTransform = this.transform;

			if(startFlg) {
				// The copy needs its own meshes for the colour reset, because the recorded rgbIni
				// came along serialized.
				if(color) GetMesh();
				ResetStatus();
			}
			else {
				if(pos)   posIni   = myTransform.localPosition;
				if(rot)   rotIni   = myTransform.localEulerAngles;
				if(scale) scaleIni = myTransform.localScale;
				
				if(color) {
					GetMesh();
					if(oriMesh != null) {
						rgbIni = new Color[oriMesh.vertices.Length];
						// The array is sized to the vertex count and filled with white. When the
						// mesh has colours, it is replaced by a copy of them.
						if(oriMesh.colors.Length == 0) rgbIni = Array.ConvertAll<Color, Color>(rgbIni, col => Color.white);
						else                           rgbIni = Array.ConvertAll<Color, Color>(oriMesh.colors, col => col);
					}
				}
				startFlg = true;
			}
		}

		void GetMesh()
		{
			meshModifiManager = this.gameObject.GetComponent<MeshModifiManager>();
			if(meshModifiManager == null) meshModifiManager = this.gameObject.AddComponent<MeshModifiManager>();
			oriMesh = meshModifiManager.oriMesh;
			mesh    = meshModifiManager.mesh;
		}

		void ResetStatus()
		{
			if(pos)   myTransform.localPosition    = posIni;
			if(rot)   myTransform.localEulerAngles = rotIni;
			if(scale) myTransform.localScale       = scaleIni;
			
			// Colour is only restored when a working mesh exists; rgbIni stays null if oriMesh was
			// missing at Awake.
			if(color && mesh != null) mesh.colors = rgbIni;
		}

		void OnDisable()
		{
			if(startFlg) ResetStatus();
		}
	}
}
