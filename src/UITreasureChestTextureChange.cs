/*
 * Spawns a chosen prefab as a child at this object's origin. It then gives the objects named lower
 * and upper the normal or gold chest texture, according to chestType.
 */
using UnityEngine;

public class UITreasureChestTextureChange : MonoBehaviour
{
	public enum ChestType
	{
		Normal, Gold
	}
	public ChestType chestType;

	public Object[] InstantateObjects;

	public Texture NormalChest;
	public Texture GoldChest;
	
	private void evChestInstantateFromList( int aObjectIndex )
	{
		// An index at or past the array length returns before anything is spawned or retextured.
		if( aObjectIndex >= InstantateObjects.Length ) { return; }
		GameObject obj = Instantiate(InstantateObjects[aObjectIndex]) as GameObject;
		obj.transform.parent = this.transform;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localEulerAngles = Vector3.zero;
		obj.transform.localScale = Vector3.one;

		CestTypeChange();
	}

	public void CestTypeChange()
	{
		// GameObject.Find searches the whole scene by name. It can return any active object named
		// lower or upper, not only one inside this hierarchy.
		GameObject lower = GameObject.Find("lower");
		GameObject upper = GameObject.Find("upper");

		switch( chestType )
		{
		case ChestType.Normal:
			lower.GetComponent<Renderer>().material.mainTexture = NormalChest;
			upper.GetComponent<Renderer>().material.mainTexture = NormalChest;
			break;
		case ChestType.Gold:
			lower.GetComponent<Renderer>().material.mainTexture = GoldChest;
			upper.GetComponent<Renderer>().material.mainTexture = GoldChest;
			break;
		}
	}
}
