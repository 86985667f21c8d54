/*
 * Creates a copy of the assigned prefab as a child of this object, copying this object's layer and
 * local scale and placing it at a local 2D offset; returns null if no prefab is set.
 */
using UnityEngine;

namespace App.View.Battle{
	// 特定の座標にプレハブを表示させる
	public class Prefab2dSpawner : MonoBehaviour {
		[SerializeField]
		private UnityEngine.GameObject instantiateTarget;
		
		public GameObject Spawn(Vector2 offset)
		{
			if(instantiateTarget == null)
				return null;
			var g = GameObject.Instantiate(instantiateTarget) as GameObject;
			g.layer = this.gameObject.layer;
			g.transform.parent = this.transform;
			g.transform.localScale = transform.localScale;
			g.transform.localPosition = offset;
			return g;
		}

	}
}
