/*
 * Asset that holds an artifact's model prefabs together with its texture list. GetModel returns
 * the first non-null model whose name matches exactly, or null.
 */
using UnityEngine;
using System.Collections.Generic;

namespace App.View.Common
{
	public class ArtifactIntegrateObject : ScriptableObject
	{
		[SerializeField] private List<GameObject> modelList;
		[SerializeField] private ArtifactTextureListObject textureList;
		
		public GameObject GetModel(string modelName)
		{
			return this.modelList.Find(a => a != null && a.name == modelName);
		}

		public ArtifactTextureListObject GetTextureList() {
			return this.textureList;	
		}
	}
}
