/*
 * Spawns a new copy of the treasure chest prefab each time its button is pressed.
 */
using UnityEngine;

public class OpenTreasureChestTest : MonoBehaviour {
	[SerializeField]
	private GameObject prefabTreasureChest;

	void OnGUI()
	{
		if ( GUILayout.Button( "instantiate treasure chest." ) )
		{
			GameObject.Instantiate( prefabTreasureChest );
		}
	}
}
