/*
 * Spawns the prefab at cloneNumber as an active child, reset to this object's origin, rotation and
 * unit scale. An index at or past the list's end does nothing.
 */
using UnityEngine;

public class cEffectorAnimationClone : MonoBehaviour {

	public int cloneNumber = 0;
	public Object[] InstantateObjects;

	private void evInstantateFromListNumber()
	{
		if( cloneNumber >= InstantateObjects.Length ) { return; }
		GameObject obj = Instantiate(InstantateObjects[cloneNumber]) as GameObject;
		obj.SetActive(true);
		obj.transform.parent = this.transform;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localEulerAngles = Vector3.zero;
		obj.transform.localScale = Vector3.one;
	}
}
