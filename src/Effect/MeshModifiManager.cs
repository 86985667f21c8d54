/*
 * Gives the object a private mesh to modify. It prefers the MeshFilter and falls back to the
 * SkinnedMeshRenderer, keeps the current mesh as oriMesh, and assigns a clone whose name starts
 * with "EffectInstantiateMesh". The clone is marked dynamic. A mesh already carrying that prefix
 * is used as is, and only clones this component made are destroyed in OnDestroy.
 */
using UnityEngine;

namespace Effect
{
	public class MeshModifiManager : MonoBehaviour 
	{
		public Mesh oriMesh;
		public Mesh mesh;
		
		public MeshFilter meshFilter;
		public SkinnedMeshRenderer skinnedMeshRenderer;
		
		private bool meshDestroy = false;
		
		void Awake() 
		{	
			MeshInitialize();
		}
		
		void MeshInitialize()
		{
			meshFilter = gameObject.GetComponent<MeshFilter>();

			if(meshFilter != null) 
			{
				// A serialized oriMesh is put back first, so an object copied along with its clone
				// gets a fresh clone of the original.
				if(oriMesh != null) meshFilter.sharedMesh = oriMesh;
				if(meshFilter.sharedMesh.name.IndexOf("EffectInstantiateMesh") == 0) {
					mesh = meshFilter.sharedMesh;
				}
				else {	
					oriMesh = meshFilter.sharedMesh;
					mesh    = Instantiate(meshFilter.sharedMesh) as Mesh;
					// Filter clones also get a random number in the name, while skinned clones get
					// only the prefix.
					mesh.name = "EffectInstantiateMesh" + Random.value + mesh.name;
					meshDestroy = true;
				}
				meshFilter.sharedMesh = mesh;
			}
			else {
				skinnedMeshRenderer = gameObject.GetComponent<SkinnedMeshRenderer>();
				// With neither component present, mesh stays null and nothing is marked dynamic.
				if(skinnedMeshRenderer == null) return;

				if(oriMesh != null) skinnedMeshRenderer.sharedMesh = oriMesh;
				
				if(skinnedMeshRenderer.sharedMesh.name.IndexOf("EffectInstantiateMesh") == 0) {
					mesh = skinnedMeshRenderer.sharedMesh;
				}
				else {
					oriMesh   = skinnedMeshRenderer.sharedMesh;
					mesh      = Instantiate(skinnedMeshRenderer.sharedMesh) as Mesh;
					mesh.name = "EffectInstantiateMesh" + mesh.name;
					meshDestroy = true;
				}
				skinnedMeshRenderer.sharedMesh = mesh;
			}
			mesh.MarkDynamic();
		}
		
		void OnDestroy()
		{
			if(mesh != null && meshDestroy) {
				Destroy(mesh);
				mesh = null;	
			}
		}
	}
}
