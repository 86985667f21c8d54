/*
 * Mirrors this component's active state onto targetObject. OnDisable deactivates it, and OnEnable
 * reactivates it once Start has run. Start also adds targetObject, without duplicates, to the
 * reuseObjects list of any ReuseManager on this object or a parent.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Effect
{
	public class DestroyGameObject : MonoBehaviour
	{
		[FormerlySerializedAs("gameObject")]
		public GameObject targetObject;

		[HideInInspector]
		public bool	startFlg = false;

		void Start() 
		{
			ReuseManager reuse = this.gameObject.GetComponentInParent<ReuseManager>();
			
			if(reuse != null) if(!reuse.reuseObjects.Contains(targetObject)) reuse.reuseObjects.Add(targetObject);
			startFlg = true;
		}

		void OnEnable() 
		{	
			if(!startFlg) return;

			if(targetObject != null) targetObject.SetActive(true);
		}

		void OnDisable() 
		{	
			if(targetObject != null) targetObject.SetActive(false);	
		}
	}
}
